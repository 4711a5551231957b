/*
 * Replaces the text of this object's TextMeshProUGUI, or of every one beneath it, with the
 * localized string whose id is the text found there first. It does this again whenever
 * Localization raises onLanguageChanged while enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Framework.Localization
{
	using TMPro;

	[RequireComponent(typeof(TextMeshProUGUI))]
	public class TMPUGUILocalizator : MonoBehaviour
	{
		public bool localizeChildren = true;
		/// <summary>
		/// Remembers each label's original id, because after the first pass its text holds the
		/// translation, not the id.
		/// </summary>
		private Dictionary<TextMeshProUGUI, string> _originalIds;

		private void Awake()
		{
			// Awake runs before OnEnable, so the dictionary exists before OnEnable first
			// localizes.
			_originalIds = new Dictionary<TextMeshProUGUI, string>();
			LocalizeText();
		}

		private void OnEnable()
		{
			Localization.onLanguageChanged.AddListener(LocalizeText);
			// Catches up on a language change made while disabled.
			LocalizeText();
		}

		private void OnDisable()
		{
			Localization.onLanguageChanged.RemoveListener(LocalizeText);
		}

		public void LocalizeText()
		{
			TextMeshProUGUI[] texts = null;

			if (localizeChildren)
			{
				texts = GetComponentsInChildren<TextMeshProUGUI>();
			}
			else
			{
				texts = GetComponents<TextMeshProUGUI>();
			}

			LocalizeTexts(texts);
		}

		private void LocalizeTexts(TextMeshProUGUI[] texts)
		{
			foreach (var lblText in texts)
			{
				string id;
				if (!_originalIds.TryGetValue(lblText, out id))
				{
					id = lblText.text;
					_originalIds.Add(lblText, id);
				}
				lblText.text = Localization.GetString(id);
			}
		}
	}
}
