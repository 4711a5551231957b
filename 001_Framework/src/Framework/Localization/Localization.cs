using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;

namespace Framework.Localization
{
	public class Localization
	{
		public static string STRING_SPLITTER_CODE = "/-s/";
		public static string INSERT_STRING_CODE = "/%s";

		public static UnityEvent onLanguageChanged = new UnityEvent();

		private static Language _currentLanguage = Language.EN;
		/// <summary>
		/// Depends on _currentLanguage being declared and initialised above it.
		/// </summary>
		private static string   _currentLanguageString = LanguageUtils.ToString(_currentLanguage);

		private static XmlDocument _xmlDoc = null;
		private static Dictionary<string, Dictionary<string, string>> _strings = new Dictionary<string, Dictionary<string, string>>();
		private static List<string> _languages = new List<string>();

		public static Language CurrentLanguage
		{
			get { return _currentLanguage; }
			set {
				// Listeners fire only on an actual change. Setting the same language does nothing.
				if (_currentLanguage != value)
				{
					_currentLanguage = value;
					_currentLanguageString = LanguageUtils.ToString(_currentLanguage);
					onLanguageChanged.Invoke();
				}
			}
		}

		public static bool HasLanguage(Language lang)
		{
			string locale = LanguageUtils.ToString(lang);
			return HasLanguage(locale);
		}

		public static bool HasLanguage(string lang)
		{
			return _languages.IndexOf(lang) != -1;
		}

		public static List<string> Languages
		{
			get { return _languages; }
		}

		public static void SetLanguageFromLocale(string locale)
		{
			// Only the part before the first underscore is used, e.g. "ru_RU" gives "ru".
			string[] parts = locale.Split('_');
			string key = parts[0];
			// Android reports Ukrainian by its ISO code "uk"; the sheets and Language call it "ua".
			if (key == "uk")
			{
				key = "ua";
			}

			if (!HasLanguage(key))
			{
				// Only "ua" and "be" fall back to "ru" when their column is missing. Any other
				// missing language leaves the current language unchanged.
				if (key == "ua" || key == "be")
				{
					key = "ru";
					if (HasLanguage(key))
					{
						CurrentLanguage = LanguageUtils.FromString(key);
					}
				}
			}
			else
			{
				CurrentLanguage = LanguageUtils.FromString(key);
			}
		}

		public static void LoadLocalizationsFromResource(string resourcePath)
		{
			// Loads once: after a successful load, later calls are ignored, even with a different path.
			if (_xmlDoc != null)
			{
				return;
			}

			TextAsset textAsset = (TextAsset)Resources.Load(resourcePath);

			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, external entities and DTDs in the file are not fetched.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(textAsset.text);

			_strings = FillDictionary(xmlDoc, _languages);
			_xmlDoc = xmlDoc;
		}

		public class LocalizationIdEntry
		{
			public string id;
			public string category;
		}

		/// <summary>
		/// The first sighting stores 0, so a value above 0 means the lowercased id appears in more
		/// than one row across all worksheets.
		/// </summary>
		private static Dictionary<string, int> GetIdsOccursCount(XlsParser xls)
		{
			Dictionary<string, int> occursIds = new Dictionary<string, int>();
			
			var worksheets = xls.worksheets;

			foreach (var worksheet in worksheets)
			{
				var rows = worksheet.rows;

				// skip where only column titles
				if (rows.Count <= 1)
				{
					continue;
				}

				// The id is read from the first column titled "id", as FillDictionary does.
				int idColumn = rows[0].FindIndex(name => name.ToLower() == "id");
				for (int i = 1; i < rows.Count; i++)
				{
					var row = rows[i];

					if (idColumn != -1 && row.Count > idColumn)
					{
						string id = row[idColumn];
						id = id.ToLower();
						if (occursIds.ContainsKey(id))
						{
							occursIds[id] += 1;
						}
						else
						{
							occursIds.Add(id, 0);
						}
					}
				}
			}
			return occursIds;
		}

		public static Dictionary<string, Dictionary<string, string>> FillDictionary(XmlDocument xml, List<string> outLanguages, List<LocalizationIdEntry> idEntries = null)
		{
			var newDict = new Dictionary<string, Dictionary<string, string>>();
			XlsParser xls = new XlsParser();
			xls.Parse(xml);

			// get ids and occur counts
			var idsOccurCount = GetIdsOccursCount(xls);

			var worksheets = xls.worksheets;

			foreach (var worksheet in worksheets)
			{
				var rows = worksheet.rows;
				var duplicates = new HashSet<string>();
				var locations = new List<string>();

				// fill locations and check data
				// An empty worksheet has no title row.
				var colNames = rows.Count > 0 ? rows[0] : new List<string>();
				foreach (var name in colNames)
				{
					var location = name.ToLower();
					locations.Add(location);
					if (location != "id")
					{
						if (!newDict.ContainsKey(location))
						{
							newDict[location] = new Dictionary<string, string>();
						}
						if (!outLanguages.Contains(location))
						{
							outLanguages.Add(location);
						}
					}
				}

				// skip where only column titles
				if (rows.Count <= 1)
				{
					continue;
				}

                for (int i = 1, iL = rows.Count; i < iL; i++)
				{
					var row = rows[i];

					string currentId = null;
					int indexOfId = -1;
					// Takes the first cell whose column is titled "id". Only cells present in the
					// row are scanned, so a row shorter than the id column throws.
					for (int j = 0; j < row.Count; j++)
					{
						string cell = row[j];

						// if location is ID, save it
						if (locations[j] == "id")
						{
							currentId = cell;
							indexOfId = j;
							break;
						}
					}

					// check that current row has 'ID'
					if (indexOfId == -1)
					{
						throw new Exception("Couldn't find column 'ID' in worksheet '" + worksheet.name + "'");
					}

					LocalizationIdEntry idEntry = new LocalizationIdEntry();
					idEntry.id = currentId.ToLower();
					idEntry.category = worksheet.name;
					
					int occurs = 0;
					if (idsOccurCount.TryGetValue(idEntry.id, out occurs))
					{
						// if occured more than once, then update ids with category
						if(occurs > 0)
						{
							// Ids used in several sheets get the sheet name appended, e.g. "play"
							// in sheet "Menu" becomes "play_menu", lowercased as GetString looks it up.
							idEntry.id = idEntry.id + '_' + idEntry.category.ToLower();
						}
					}
					
					if(idEntries != null)
					{
						idEntries.Add(idEntry);
					}

					// create empty strings for every language at once if not have that entry
					foreach (var language in outLanguages)
					{
						Dictionary<string, string> dict;
						if (!newDict.TryGetValue(language, out dict))
						{
							dict = new Dictionary<string, string>();
							newDict[language] = dict;
						}

						// Every language gets every id, so a blank or missing cell yields an empty
						// string rather than not-found.
						if (!dict.ContainsKey(idEntry.id))
						{
							dict[idEntry.id] = string.Empty;
						}
					}

					// check duplicates
					if (duplicates.Contains(idEntry.id))
					{
						throw new Exception("Found duplicated string \"" + idEntry.id + "\" in \"" + worksheet.name + "\"!");
					}
					duplicates.Add(idEntry.id);

					// apply values
					for (int j = 0; j < row.Count; j++)
					{
						if (j == indexOfId)
							continue;

						string cell = row[j];
						if (cell == null)
						{
							throw new Exception("something wrong");
						}

						string location = locations[j];
						// A row with more cells than the header row throws here, because locations
						// has no entry for that column.
						newDict[location][idEntry.id] = cell;
					}
				}
			}

			return newDict;
		}

		/// <summary>
		/// Each argument replaces the next "/%s" in order. Example: "Score /%s of /%s" with (3, 10)
		/// gives "Score 3 of 10". Extra markers stay in the text. Extra arguments are appended at
		/// the end with no separator.
		/// </summary>
		public static string GetString(string stringId, params object[] args)
		{
			stringId = stringId.ToLower();

			Dictionary<string, string> dict;
			string stringFormat;
			if (_strings.TryGetValue(_currentLanguageString, out dict) && dict.TryGetValue(stringId, out stringFormat))
			{
				// check for insert string items
				if (args.Length > 0)
				{
					// try to format
					int counter = 0;
					string formattedString = string.Empty;

					int idx = 0;
					int lastIdx = 0;

					foreach (object arg in args)
					{
						idx = stringFormat.IndexOf(INSERT_STRING_CODE, lastIdx);

						// sub string not found, so stop
						if (idx == -1)
						{
							break;
						}

						formattedString += stringFormat.Substring(lastIdx, idx - lastIdx) + arg.ToString();
						lastIdx = idx + INSERT_STRING_CODE.Length;
						counter++;
					}

					// copy the rest of the characters
					formattedString += stringFormat.Substring(lastIdx, stringFormat.Length - lastIdx);

					// add the rest of the arguments if needed
					for (int i = counter; i < args.Length; i++)
					{
						formattedString += args[i];
					}

					return formattedString;
				}

				// no need to format
				return stringFormat;
			}

			// The returned placeholder shows the lowercased id.
			Debug.LogWarning("[Localization]: String id '" + stringId + "' is not found");
			// not found
			return "!!" + stringId + "!!";
		}

		public static string[] GetSplittedStrings(string stringId)
		{
			stringId = stringId.ToLower();

			Dictionary<string, string> dict;
			string stringFormat;
			if (_strings.TryGetValue(_currentLanguageString, out dict) && dict.TryGetValue(stringId, out stringFormat))
			{
				// Empty pieces are dropped, so "a/-s//-s/b" gives { "a", "b" }.
				return stringFormat.Split(new string[] { STRING_SPLITTER_CODE }, StringSplitOptions.RemoveEmptyEntries);
			}

			Debug.LogWarning("[Localization]: String id '" + stringId + "' is not found");
			// not found
			return new string[] { "!!" + stringId + "!!" };
		}
	}
}
