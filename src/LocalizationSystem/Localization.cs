/*
 * Loads translated strings from an XML resource for each language and writes them into UI text.
 * The static Ids and Values lists are parallel, so Values[i] is the text for Ids[i], and every
 * component shares them. Get fills them from "locales/strings-<lang>" whenever they are empty.
 * Reload empties them, so the next Get reads the file for the current Lang again.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LocalizationSystem{
    public class Localization : MonoBehaviour
    {
	    public string Key;

	    public static readonly List<string> Ids = new List<string>();

	    private static readonly List<string> Values = new List<string>();
	    private static string _lang = string.Empty;

	    /// <summary>
	    /// Defaults from the device language on first read, and any unlisted language falls back to
	    /// "en"; setting it to null or empty makes the next read use the device language again.
	    /// </summary>
	    public static string Lang
	    {
		    get
		    {
			    if (string.IsNullOrEmpty(_lang))
			    {
				    switch (Application.systemLanguage)
				    {
					    case SystemLanguage.English:
						    _lang = "en";
						    break;
					    case SystemLanguage.French:
						    _lang = "fr";
						    break;
					    case SystemLanguage.Spanish:
						    _lang = "es";
						    break;
					    case SystemLanguage.Italian:
						    _lang = "it";
						    break;
					    case SystemLanguage.German:
						    _lang = "de";
						    break;
					    case SystemLanguage.Russian:
						    _lang = "ru";
						    break;
					    case SystemLanguage.Portuguese:
						    _lang = "pt";
						    break;
					    default:
						    _lang = "en";
						    break;
				    }
			    }
			    return _lang;
		    }
		    set
		    {
			    _lang = value;
		    }
	    }

	    [UsedImplicitly]
	    private void Start()
	    {
		    UpdateString();
	    }

	    public void UpdateString()
	    {
		    var button = gameObject.GetComponent<Button>();

		    var t = gameObject.GetComponent<Text>();

		    if (t != null)
		    {
			    t.text = Get(Key).Trim(new [] {'"'});
		    }
		    else
		    {
			    if (button != null)
			    {
				    button.transform.GetChild(0).GetComponent<Text>().text = Get(Key);
			    }
		    }
	    }

	    private static void LoadLocalization(string lang)
	    {
		    var fileName = "locales/strings-" + lang;

		    var textAsset = (TextAsset)Resources.Load(fileName, typeof(TextAsset));

		    var doc = new XmlDocument();
		    doc.LoadXml(textAsset.text);

		    // LastChild is taken as the resources element, so that element must be the document's
		    // final top-level node.
		    var resources = doc.LastChild;

		    Ids.Clear();
		    Values.Clear();

		    foreach (XmlNode xnode in resources.ChildNodes)
		    {
			    string tagName = xnode.LocalName;

			    switch (tagName)
			    {
				    case "string":
				    {
					    // Only "string" elements are read, and each must carry a name attribute.
					    Ids.Add(xnode.Attributes["name"].Value);
					    var txt = xnode.InnerText;
					    //специальная обработка символа \n чтобы вырезать и заменить на символ перехода в новую строку  
					    var ntxt = string.Empty;
					    for (var i = 0; i < txt.Length; i++)
					    {
						    // A backslash followed by n becomes a real newline, so the four
						    // characters a, backslash, n, b become a, newline, b; a lone trailing
						    // backslash is kept.
						    if (txt[i] == '\\' && (i + 1) < txt.Length && txt[i + 1] == 'n')
						    {
							    ntxt += '\n';
							    i++;
						    }
						    else ntxt += txt[i];
					    }
					    Values.Add(ntxt);
					    break;
				    }
			    }
		    }
	    }

	    public static string GetLoc(string id)
	    {
		    for (int i = 0; i < Ids.Count; i++)
		    {
			    if (Ids[i] == id) return Values[i];
		    }
		    // An unknown id comes back unchanged, so a missing entry shows its key.
		    return id;
	    }

	    public static string Get(string key)
	    {
		    // Keys are trimmed and lowercased before lookup, so ids in the file must be lowercase
		    // to match.
		    key = key.Trim().ToLower();
		    if (Ids.Count == 0)
		    {
			    LoadLocalization(Lang);
		    }
		    return GetLoc(key);
	    }

	    public static void Reload()
	    {
		    Ids.Clear();
		    Values.Clear();
	    }
    }
}
