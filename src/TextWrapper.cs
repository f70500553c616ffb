/*
 * Wraps a string onto lines in a TextMesh, in the editor as well as in play mode. SetupWrap
 * measures the rendered width through the MeshRenderer's bounds while adding one character at a
 * time, breaking at the last space or tab when a line would pass the limit. Setting String or Font
 * runs it again when the value changes.
 */
using UnityEngine;

[AddComponentMenu("Text/Text wrapper")]
[ExecuteInEditMode]
public class TextWrapper : MonoBehaviour {
    [SerializeField] float _lineWidth;
    [SerializeField] string _string;

    TextMesh textMesh;
    MeshRenderer textRenderer;
    string oldText;
    float oldWidth;

    void Awake() {
        SetupWrap();
    }

    void OnDestroy() {
        oldText = null;
        textMesh = null;
    }

    public string String {
        get {
            return _string;
        }
        set {
            if (value != _string) {
                _string = value;
                SetupWrap();
            }
        }
    }

    public Font Font {
        get {
            if (textMesh == null) {
                textMesh = GetComponent<TextMesh>();
            }
            return textMesh.font;
        }
        set {
            if (textMesh == null) {
                textMesh = GetComponent<TextMesh>();
            }

            if (textRenderer == null) {
                textRenderer = GetComponent<MeshRenderer>();
            }

            Font oldFont = textMesh.font;
            textMesh.font = value;
            // The renderer's material is switched together with the font.
            textRenderer.sharedMaterial = value.material;

            if (oldFont != Font) {
                SetupWrap();
            }
        }
    }

    void SetupWrap() {
        if (textMesh == null) {
            textMesh = GetComponent<TextMesh>();
        }

        if (textRenderer == null) {
            textRenderer = GetComponent<MeshRenderer>();
        }

        const float textMeshScaleFactor = 1;
        string newString = _string;
        // The limit is in world units: characterSize 0.1, _lineWidth 20 and x scale 1 give 2.
        float lineWidthNormalMax = textMesh.characterSize * textMeshScaleFactor * _lineWidth * transform.lossyScale.x;

        textMesh.text = newString;

        Bounds newBounds = textRenderer.bounds;
        if (newBounds.size.x > lineWidthNormalMax) {
            string line = string.Empty;
            string lastWord = null;
            string postWord = string.Empty;
            for (int i = 0; i < newString.Length; ++i) {
                char c = newString[i];
                if (c == '\n') {
                    lastWord = null;
                    postWord = string.Empty;
                }
                else if ((c == ' ') || (c == '\t')) {
                    // lastWord holds the text before this space, so a later overflow breaks the
                    // line there and carries the partial word, postWord, onto the new line.
                    lastWord = line;
                    postWord = string.Empty;
                }
                else {
                    postWord += c;
                }

                textMesh.text = line + c;

                bool isBigger = textRenderer.bounds.size.x > lineWidthNormalMax;
                if (isBigger) {
                    if (!string.IsNullOrEmpty(lastWord)) {
                        // If the overflowing character was itself the space, postWord is empty and
                        // the space is dropped at the break.
                        line = lastWord + "\n" + postWord;
                    }
                    else {
                        // With no space to break at, the line breaks just before the character
                        // that overflowed.
                        line = line + '\n' + c;
                    }
                    lastWord = null;
                    postWord = string.Empty;
                }
                else {
                    line += c;
                }
            }

            textMesh.text = line;
        }
        else {
            textMesh.text = newString;
        }

        oldText = _string;
        oldWidth = _lineWidth;
    }

}
