/*
 * Fills a text component with a string fetched from a text loader and refreshes it whenever the
 * loader reports an update. Setup uses a TextWrapper if there is one and otherwise a TextMesh with
 * its MeshRenderer. TextUpdated applies the loader's current font, fetches the configured key
 * through the fetcher selected by _textFile, and rescales the transform for the current language.
 * RealString reads and writes whichever text component Setup found.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Text/Config text")]
public class ConfigText : MonoBehaviour
{
	/// <summary>
	/// A per-language scale multiplier, applied to the scale captured in Awake one component at a
	/// time.
	/// </summary>
	[System.Serializable]
	public class LangSpecial
	{
		public string langCode;
		public Vector3 scale = Vector3.one;
	}

	[SerializeField]
	private TextLoader _textLoader;

	[SerializeField]
	private string _configString;

	[SerializeField]
	private int _textFile;

	[SerializeField]
	private LangSpecial[] _langSpecials;

	/// <summary>
	/// Language scales multiply this value rather than the current scale, so repeated updates don't
	/// compound.
	/// </summary>
	private Vector3 baseScale;
	private TextWrapper textWrapper;
	private TextMesh textMesh;
	private MeshRenderer textRenderer;

	void Awake ()
	{
		baseScale = transform.localScale;

		if (_textLoader != null)
		{
			Setup();
		}
	}

	void OnDestroy ()
	{
		if (_textLoader != null)
		{
			_textLoader.OnUpdated -= TextUpdated;
		}
	}

	private void ApplySpecial (LangSpecial special)
	{
		if (special != null)
		{
			// Example: a base scale of (2,1,1) with a special scale of (1.5,1,1) gives (3,1,1).
			Vector3 scale = baseScale;
			scale.x *= special.scale.x;
			scale.y *= special.scale.y;
			scale.z *= special.scale.z;
			transform.localScale = scale;
		}
		else
		{
			transform.localScale = baseScale;
		}
	}

	private void Setup ()
	{
		if (textWrapper == null)
		{
			textWrapper = GetComponent<TextWrapper>();
		}

		if (textWrapper == null)
		{
			if (textMesh == null)
			{
				textMesh = GetComponent<TextMesh>();
				if (textMesh == null)
				{
					// Returning here skips subscribing, so this component never receives loader
					// updates.
					Debug.LogWarning("Config text " + name + " has no TextMesh");
					return;
				}
			}
			textRenderer = GetComponent<MeshRenderer>();
		}
		_textLoader.OnUpdated += TextUpdated;
		TextUpdated();
	}

	private void TextUpdated ()
	{
		if (_textLoader != null)
		{
			TextFetcher fetcher = _textLoader.GetFetcher(_textFile);

			if (textWrapper != null)
			{
				textWrapper.Font = _textLoader.CurrentFont;
			}
			else
			{
				textMesh.font = _textLoader.CurrentFont;
				textRenderer.sharedMaterial = _textLoader.CurrentFont.material;
			}

			// A null or empty key clears the text instead of fetching.
			if (string.IsNullOrEmpty(_configString))
			{
				RealString = string.Empty;
			}
			else
			{
				RealString = fetcher.Fetch(_configString);
			}

			// If no entry matches the current language, ApplySpecial(null) restores the base
			// scale; with no entries at all, the scale is left untouched.
			if (_langSpecials != null && _langSpecials.Length > 0)
			{
				var lang = _textLoader.CurrentLanguage;
				LangSpecial special = null;
				foreach (var l in _langSpecials)
				{
					if (l.langCode == lang)
					{
						special = l;
						break;
					}
				}
				ApplySpecial(special);
			}
		}
	}

	public string String
	{
		get
		{
			return _configString;
		}
		set
		{
			_configString = value;
			// Setting the key refreshes the displayed text straight away.
			TextUpdated();
		}
	}

	public string RealString
	{
		get
		{
			if (textWrapper != null)
			{
				return textWrapper.String;
			}
			else
			{
				return textMesh.text;
			}
		}

		set
		{
			if (textWrapper != null)
			{
				textWrapper.String = value;
			}
			else
			{
				textMesh.text = value;
			}
		}
	}

	/// <summary>
	/// Fetches str with optional values and bypasses _configString, so the next loader update
	/// replaces the result with the configured key.
	/// </summary>
	public void SetString (string str, Dictionary<string, object> values = null)
	{
		if (_textLoader != null)
		{
			TextFetcher fetcher = _textLoader.GetFetcher(_textFile);
			RealString = fetcher.Fetch(str, values);
		}
	}
}
