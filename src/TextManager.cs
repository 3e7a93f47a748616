/*
 * Loads localized texts from CSV tables and serves them by key through static accessors.
 * Initialize loads the generic table from Resources and LoadDictionary adds tables through the
 * game database; both merge into one key map. For each key only the column group of the system
 * locale is kept, so a lookup indexes that locale's texts by sub-index. When the singleton
 * instance is missing or the key is null, the accessors return the key in the editor and an empty
 * string in builds.
 */
using System.Collections.Generic;
using UnityEngine;
using BC_Json;
using System;

/// <summary>
/// A Localized Texts Manager
/// </summary>
public class TextManager : Singleton<TextManager> {

	/// <summary>
    /// Get the localized text for a key at the given sub index
	/// </summary>
	/// <param name="key">Key.</param>
    public static string GetSubText(string key, int subIndex) {
        // The sub-index picks one of the locale's columns and must be below the entry's column
        // count, or the array access throws.
        if (Singleton<TextManager>.Instance!=null && key!=null) {
            return Singleton<TextManager>.Instance.InternalGetString(key, subIndex);
        }
        if (UnityEngine.Application.isEditor) {
            return key;
        }
        return string.Empty;
    }

	/// <summary>
	/// Gets the text for a key using default system locale
	/// </summary>
	/// <param name="key">Key.</param>
	public static string GetText(string key) {
		if (Singleton<TextManager>.Instance!=null && key!=null) {
			return Singleton<TextManager>.Instance.InternalGetString(key, 0);
		}
        if (UnityEngine.Application.isEditor) {
            return key;
        }
		return string.Empty;
	}

	/// <summary>
	/// Gets the text for a key using default system locale with params for {0},{1},{2} substitutions
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="stringParams">String parameters.</param>
	public static string GetFormattedText(string key, params object[] stringParams) {
		if (Singleton<TextManager>.Instance!=null && key!=null) {
			return Singleton<TextManager>.Instance.InternalGetFormatted(key, 0, stringParams);
		}
        if (UnityEngine.Application.isEditor) {
            return key;
        }
    	return string.Empty;
    }

	// ------------------------------------------------------------------------//

	private Dictionary<string, TextDictHolder.Entry> localizedTexts;
	private string	systemLanguage;

	//--------------------------------------------------------------------------//
	public TextManager() {
		localizedTexts = new Dictionary<string, TextDictHolder.Entry>(1024);
		// The locale is read once here, so every table parsed later uses this language.
		systemLanguage = LocaleSettings.GetCurrentLocale();
	}
	
	//--------------------------------------------------------------------------//

	public void Clear() {
	}

	public void Initialize() {
		TextAsset ta = Resources.Load<TextAsset>("Texts/LOC_Generic");
		ParseDict(ta.text);
	}

	/// <summary>
	/// Raw access to load additional dictionaries
	/// </summary>
	/// <param name="dictName">Dictionary name.</param>
	public void LoadDictionary(string dictName) {
        string data = Singleton<GameDatabase>.Instance.LoadText(dictName);
        // A dictionary that cannot be loaded is skipped without error.
        if (data==null) {
            return;
        }        
		ParseDict(data);
	}

	//--------------------------------------------------------------------------//
	
	//--------------------------------------------------------------------------//
	private void ParseDict(string data) {
        CsvHelper.CsvStreamReader parser = new CsvHelper.CsvStreamReader(data);
		
		parser.ReadHeaders();

		int langIdx = 0;
		int specialFields = 0;
		int systemLocaleIdx = -1;
		// Columns whose header starts with ID, Note, Status or Category are counted as special;
		// each other non-empty header starts a language, and its position among languages is
		// compared with the system locale.
		for(int i=0;i<parser.Headers.Count;++i) {
			if (parser.Headers[i].StartsWith("ID")
				|| parser.Headers[i].StartsWith("Note")
				|| parser.Headers[i].StartsWith("Status")
				|| parser.Headers[i].StartsWith("Category")) {
				++specialFields;
				continue;
			} 
			if (parser.Headers[i].Length>0) {
				// Check Locale name
				if (parser.Headers[i] == systemLanguage) {
					systemLocaleIdx = langIdx;
				}
				++langIdx;
			}
		}

		// If no header matches the locale, the first language is used.
		if (systemLocaleIdx<0) {
			systemLocaleIdx = 0;
		}

		// Empty headers after a language belong to it. Headers ID, Note, en, "", "", it, "", ""
		// give 2 special fields and 2 languages, so numLocs is (8-2)/2 = 3 columns per language.
		int numLocs = (parser.Headers.Count - specialFields)/langIdx;
		while(parser.ReadRecord() == true) {
			// The key is the first field, so the ID column must come first.
			string key = parser.Fields[0];
			if (key.Length==0) {
				continue;
			}
			TextDictHolder.Entry th = null;
			// A key seen in an earlier table reuses its entry, and the new row overwrites its
			// texts.
			if (!localizedTexts.TryGetValue(key, out th)) {
	            th = new TextDictHolder.Entry(numLocs);
				th.key = key;
				localizedTexts.Add(key, th);
			}

			// Assumes special columns precede the language columns. In the example above, Italian
			// gives 2 + 1*3 = 5, so fields 5, 6 and 7 become sub-indices 0 to 2.
			int stride = specialFields + systemLocaleIdx * numLocs;
			th.key = key;
			for(int idx=0;idx<numLocs;++idx) {
				try {
					// A missing field, such as on a short row, is logged and that slot keeps its
					// previous value.
					th.texts[idx] = parser.Fields[stride + idx];
				} catch(Exception ex) {
					Debug.LogException(ex);
					continue;
				}
			}
		}
	}

	//--------------------------------------------------------------------------//
	private string InternalGetFormatted(string key, int subIndex, params object[] stringParams) {
		TextDictHolder.Entry th = null;
		if (localizedTexts.TryGetValue(key, out th)) {
            try {
			    // If the format string and arguments do not match, the error is logged and the
			    // unformatted text is returned.
			    return string.Format(th.texts[subIndex], stringParams);
            } catch (FormatException) {
                DbgUtil.Error(string.Format("Cannot format string {0} subIndex {1}\nFormat: {2}\nParameters: {3}", key, subIndex, th.texts[subIndex], stringParams));
                return th.texts[subIndex];
            }
		} else {
			DbgUtil.Error("Cannot format text. key " + key + " not found");
			// An unknown key yields a visible "__UNDEF__" marker followed by the key instead of
			// failing.
			return string.Format("__UNDEF__{0}", key);
		}
	}

	private string InternalGetString(string key, int subIndex) {
		TextDictHolder.Entry th = null;
		if (localizedTexts.TryGetValue(key, out th)) {
			// Unlike the formatted path, a sub-index out of range here is not caught.
			return th.texts[subIndex];			
		} else {
			DbgUtil.Error("[TextManager] Cannot find " + key);
			return string.Format("__UNDEF__ {0}", key);
		}
	}
}
