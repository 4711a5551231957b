/*
 * Swaps an Image's sprite for the one set for the current language and calls SetNativeSize after
 * each swap. When no sprite is set for that language, the sprite the image had at Awake is
 * restored. Awake builds the lookup, and ChangeLanguage applies it on enable, on start and on
 * every language change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Framework.Localization
{
	[RequireComponent(typeof(Image))]
	public class UIImageLocalizator : MonoBehaviour
	{
		private Sprite _defaultSprite;
		private Image _image;
		private Dictionary<Language, Sprite> _fastLookupSprites;

		public Language defaultLanguage;
		public LanguageImagePair[] localizedImages;

		private void Awake()
		{
			_image = GetComponent<Image>();
			_defaultSprite = _image.sprite;

			_fastLookupSprites = new Dictionary<Language, Sprite>(localizedImages.Length);
			foreach (var langImagePair in localizedImages)
			{
				// If localizedImages lists a language twice, the first entry wins.
				if (!_fastLookupSprites.ContainsKey(langImagePair.language))
				{
					_fastLookupSprites.Add(langImagePair.language, langImagePair.sprite);
				}
			}
		}

		private void OnEnable()
		{
			Localization.onLanguageChanged.AddListener(ChangeLanguage);
			// Catches up on a language change made while disabled.
			ChangeLanguage();
		}

		private void OnDisable()
		{
			Localization.onLanguageChanged.RemoveListener(ChangeLanguage);
		}

		private void Start()
		{
			ChangeLanguage();
		}

		public void ChangeLanguage()
		{
			Sprite sprite = null;

			Language language = Localization.CurrentLanguage;
			if (language == Language.UA)
			{
				// UA is shown with the RU sprite; a UA entry is never looked up.
				language = Language.RU;
			}

			if (_fastLookupSprites.TryGetValue(language, out sprite))
			{
				_image.sprite = sprite;
				_image.SetNativeSize();
			}
			else if (_image.sprite != _defaultSprite)
			{
				_image.sprite = _defaultSprite;
				_image.SetNativeSize();
			}
		}
	}

	[System.Serializable]
	public class LanguageImagePair
	{
		public Language language;
		public Sprite sprite;
	}
}
