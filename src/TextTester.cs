/*
 * Applies _newLang through CurrentLanguage when the inspector flag is ticked, then clears the
 * flag.
 */
using UnityEngine;

public class TextTester : MonoBehaviour {
    [SerializeField] TextLoader _textLoader;
    [SerializeField] string _newLang;
    [SerializeField] bool _updateLang;

    void Update() {
        if (_updateLang) {
            _updateLang = false;
            _textLoader.CurrentLanguage = _newLang;
        }
    }
}
