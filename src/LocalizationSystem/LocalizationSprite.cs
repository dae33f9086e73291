/*
 * Sets an Image's sprite to the Resources sprite at "locales/<lang>/SpriteName", with lang taken
 * in lowercase from Localization.Lang, at Start or whenever UpdateSprite is called.
 */
using JetBrains.Annotations;
using LocalizationSystem;
using UnityEngine;
using UnityEngine.UI;

namespace LocalizationSystem {
	public class LocalizationSprite : MonoBehaviour
	{
		public string SpriteName;

		[UsedImplicitly]
		void Start()
		{
			UpdateSprite();
		}

		public void UpdateSprite()
		{
			var image = gameObject.GetComponent<Image>();
			var sprite = Resources.Load<Sprite>("locales/" + Localization.Lang.ToLower() + "/" + SpriteName);

			image.sprite = sprite;
		}
	}
}
