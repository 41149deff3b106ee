/*
 * Shows a promotion button whose image is a file supplied by the analytics SDK. Start destroys the
 * button's object when GlobalSettingData.Shared.IsCBT is set or no promotion is available.
 * Otherwise it loads the image file into a texture and builds it into the sprite, and only then
 * enables the collider. A missing image file also destroys the object. OnPromotion opens the
 * promotion page.
 */
using System.IO;

using UnityEngine;
using Toast.Analytics;

public class PromotionButton : MonoBehaviour
{
	private const string _kTAG = "PROMOTION";
	public PromotionButton() {
	}
	[SerializeField] tk2dSpriteFromTexture _btnImage;
	[SerializeField] BoxCollider _coll;

	void Awake() {
	}

	void Start() {
		if (GlobalSettingData.Shared.IsCBT || !GameAnalytics.isPromotionAvailable()) {
			Debug.Log (string.Format("[{0}] Is not available", _kTAG));
			if (base.gameObject != null) {
				GameObject.Destroy(base.gameObject);
			}
			return;
		}

		SetButtonImage();
	}

	void OnPromotion() {
		GameAnalytics.launchPromotionPage();
	}

	private void SetButtonImage() {
		string path = GameAnalytics.getPromotionButtonImagePath();

		if (File.Exists(path)) {
			byte[] imageFile = File.ReadAllBytes(path);

			// The 26 by 22 size is only initial; LoadImage resizes the texture to the decoded
			// image.
			Texture2D texture = new Texture2D(26, 22, TextureFormat.ARGB32, false);
			texture.wrapMode = TextureWrapMode.Clamp;
			texture.filterMode = FilterMode.Point;
			texture.LoadImage(imageFile);
			_btnImage.renderer.enabled = true;
			_btnImage.texture = texture;
			_btnImage.spriteCollectionSize.pixelsPerMeter = 1.0f;
			_btnImage.ForceBuild();
			_coll.enabled = true;
		}
		else {
			Debug.LogError(string.Format("Promotion not found. {0}", path));
			if (base.gameObject != null) {
				GameObject.Destroy(base.gameObject);
			}
		}
	}
	
}
