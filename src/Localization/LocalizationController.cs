/*
 * Keeps a UI Text's string and font in step with LocalizationManager. It applies the key on Awake,
 * whenever the key is set, and whenever Update finds the manager's language differs from the last
 * one applied.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Managers;

namespace Titan.Localization
{
	public class LocalizationController : MonoBehaviour
	{
		[SerializeField, HideInInspector] private Text uiText = null;
		[SerializeField, HideInInspector] LocalizationFontType localizationFontType = LocalizationFontType.Regular;

		[SerializeField, HideInInspector] private string localizationKey = null;

		/// <summary>
		/// Language last applied to the text, compared against the manager's current language each
		/// frame.
		/// </summary>
		private LocalizationLanguage currentLanguage = LocalizationLanguage.English;

		public string LocalizationKey
		{
			get
			{
				return this.localizationKey;
			}
			set
			{
				this.localizationKey = value;
				this.SetLocalizedText();
			}
		}

		/// <summary>
		/// When the component is added or reset in the editor, it picks up the sibling Text and
		/// clears the key.
		/// </summary>
		private void Reset()
		{
			this.uiText = GetComponent<Text>();
			this.localizationKey = string.Empty;
		}

		[ExecuteInEditMode]
		public void Awake()
		{
			this.SetLocalizedText();
		}

		private void Update()
		{
			if (currentLanguage != LocalizationManager.CurrentLanguage)
			{
				SetLocalizedText();
			}
		}

		private void OnEnable()
		{
			// Running the language check on enable applies a language change made while the object
			// was disabled.
			this.Update();
		}

		public void SetLocalizedText()
		{
			this.currentLanguage = LocalizationManager.CurrentLanguage;
			this.uiText.text = LocalizationManager.Get(this.localizationKey);
			this.uiText.font = LocalizationManager.Get(this.localizationFontType);
		}
	}
}
