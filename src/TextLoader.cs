/*
 * Keeps per-language sets of text tables and hands out one TextFetcher per configured text file.
 * For each file, Load builds the name file + '_' + language code, resolves it to a TextAsset
 * listed for that language or else to a .txt file of that name on disk, and picks the language's
 * font or the default one. Fetchers are created lazily by GetFetcher or CurrentFont and rebuilt
 * whenever CurrentLanguage changes to a different code, after which OnUpdated fires.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextLoader : ScriptableObject {
    [System.Serializable]
    public class LangDef {
        public string name, code;
        public TextAsset[] textAssets;
        public Font langFont;
        public Texture2D flagTex;
        public bool isBeta;

        public SystemLanguage[] defForLangs;
    }

    public delegate void OnUpdateFunc();

    public event OnUpdateFunc OnUpdated;

    [SerializeField] string currentLang = "zh-CN";
    [SerializeField] string[] _textFiles;
    [SerializeField] LangDef[] _languages;
    [SerializeField] Font _defaultFont;

    Font currentFont;
    List<TextFetcher> fetchers;

    LangDef GetLangDef(string langCode) {
        foreach (LangDef def in _languages) {
            if (def.code == langCode) {
                return def;
            }
        }
        return null;
    }

    /// <summary>
    /// The code must match an entry in _languages, otherwise def is null and reading its assets
    /// throws. Each fetcher keeps its file's index in textFiles, so a reload replaces entries in
    /// place and GetFetcher indices stay valid.
    /// </summary>
    void Load(string currentLang, string[] textFiles) {
        if (fetchers == null) {
            fetchers = new List<TextFetcher>();
        }

        LangDef def = GetLangDef(currentLang);

        int i = 0;
        foreach (string filename in textFiles) {

            bool loadedAsset = false;
            string assetName = filename + "_" + currentLang;
            foreach (TextAsset asset in def.textAssets) {
                if (asset.name == assetName) {
                    if (fetchers.Count <= i) {
                        fetchers.Add(new TextFetcher(asset.bytes, asset.name));
                    }
                    else {
                        fetchers[i] = new TextFetcher(asset.bytes, asset.name);
                    }
                    loadedAsset = true;
                    break;
                }
            }

            if (!loadedAsset) {
                // For code 'fr' and file 'menu', a missing asset 'menu_fr' leads to opening
                // 'menu_fr.txt' through a FileStream.
                string newFilename = assetName + ".txt";
                if (fetchers.Count <= i) {
                    fetchers.Add(new TextFetcher(newFilename));
                }
                else {
                    fetchers[i] = new TextFetcher(newFilename);
                }
            }

            ++i;
        }

        this.currentLang = currentLang;

        currentFont = _defaultFont;
        if (def.langFont != null) {
            currentFont = def.langFont;
        }
    }

    public string CurrentLanguage {
        get {
            return currentLang;
        }
        set {
            string oldLang = currentLang;
            currentLang = value;
            // Text is reloaded only if it was loaded before; otherwise the next GetFetcher or
            // CurrentFont call loads the new language.
            if (oldLang != currentLang) {
                if (fetchers != null) {
                    Load(currentLang, _textFiles);
                }

                if (OnUpdated != null) {
                    OnUpdated();
                }
            }
        }
    }

    static bool IsLangValid(LangDef lang) {
        if (lang.isBeta) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Steps forward from the current language, wrapping to the start, to the first non-beta entry:
    /// with en, fr (beta), de and current en, it returns de. An unknown current code is returned
    /// unchanged.
    /// </summary>
    public string NextLanguage {
        get {
            string nextLang = currentLang;
            for (int i = 0; i < _languages.Length; ++i) {
                LangDef lang = _languages[i];
                if (lang.code == currentLang) {
                    int d = i + 1;
                    for (; d != i; ++d) {
                        if (d >= _languages.Length) {
                            d = 0;
                        }
                        if (IsLangValid(_languages[d])) {
                            break;
                        }
                    }
                    return _languages[d].code;
                }
            }
            return nextLang;
        }
    }

	public Font CurrentFont {
		get {
            // Outside play mode the default font is returned without loading any text.
            if (!Application.isPlaying) {
                return _defaultFont;
            }

            if (currentFont == null) {
                Load(currentLang, _textFiles);
            }

            return currentFont;
		}
	}

    public Texture2D CurrentFlag {
        get {
            LangDef ld = GetLangDef(currentLang);
            if (ld != null) {
                return ld.flagTex;
            }
            return null;
        }
    }

    public string GetDefaultLang(SystemLanguage forLanguage) {
        foreach (LangDef def in _languages) {
            foreach (SystemLanguage lang in def.defForLangs) {
                if (lang == forLanguage) {
                    return def.code;
                }
            }
        }
        // With no match the first language is the fallback, so _languages must not be empty.
        return _languages[0].code;
    }

    public TextFetcher GetFetcher(int index) {
        if (fetchers == null) {
            Load(currentLang, _textFiles);
        }
        return fetchers[index];
    }

}
