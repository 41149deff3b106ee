/*
 * Shows a timed cutscene title card: a black backdrop plus optional time and place captions and
 * images that fade in, hold, then fade out before the object destroys itself. Create instantiates
 * the prefab and parents it in front of the main camera. When both captions are non-empty, it
 * fills them with localized text and zeroes their alpha; otherwise it hides the text root. Start
 * blacks the backdrop and runs Co_Appear, which waits, fades in, holds, fires the completion
 * callback and then chains into Co_Disappear. The callback therefore runs while the black backdrop
 * still covers the screen, before it fades.
 */
using UnityEngine;
using System.Collections;

public class CutsceneChronology : MonoBehaviour {

	//줄간격
	const float _kTEXT_TERM = 14.0f;
	//이미지 간격
	const float _kIMAGE_MARGIN = 127.5f;
	const float _kX_MOVE_TERM = 0.0f;
	const float _kSTART_DELAY = 1.0f;
	const float _kAPPEAR_TIME = 1.0f;
	const float _kDISAPPEAR_TIME = 1.0f;
	const float _kDURATION = 2.0f;
	const float _kPLAY_TIME = 0.5f;
	const float _kBLOCK_SIZE = 64;
	/// <summary>
	/// True when either caption is null or empty; the fade-in and hold are then skipped, leaving 1
	/// s delay, the callback and a 1 s backdrop fade.
	/// </summary>
	bool _noChronoloty;
	
	[SerializeField] tk2dBaseSprite[] _images;
	[SerializeField] tk2dTextMesh _txtTime;
	[SerializeField] tk2dTextMesh _txtPlace;
	[SerializeField] AnimationCurve _effectGraph;
	[SerializeField] tk2dSlicedSprite _back;
	[SerializeField] GameObject _textRoot;
	VoidDelegate _onComplete;
	
	public static CutsceneChronology Create(Transform parent, string chronologyTimeTxt, string chronologyPlaceTxt, VoidDelegate onComplete) {
		GameObject go = Instantiate(Resources.Load ("UI/Cutscene/CutsceneChronology")) as GameObject;
		
		CutsceneChronology instance = go.GetComponent<CutsceneChronology>();
		instance._noChronoloty = string.IsNullOrEmpty(chronologyTimeTxt) || string.IsNullOrEmpty(chronologyPlaceTxt);
		instance._onComplete = onComplete;
		
		
		instance.transform.parent = parent;
		instance.transform.Reset();
		// Sits 100 units past the main camera's near clip plane along Z.
		instance.transform.SetZ(Camera.main.transform.position.z + Camera.main.nearClipPlane + 100.0f);
		
		instance._textRoot.SetActive (instance._noChronoloty == false);
		
		if(instance._noChronoloty == false) {
			instance._textRoot.transform.Reset();
			instance._txtTime.text = TextLocaleDefinition.GetCurrentLocaleText(chronologyTimeTxt);
			instance._txtPlace.text = TextLocaleDefinition.GetCurrentLocaleText(chronologyPlaceTxt);
			
			instance.SetImageAlpha(0.0f);
			instance._txtTime.renderer.material.SetFloat("_Alpha", 0.0f);
			instance._txtPlace.renderer.material.SetFloat("_Alpha", 0.0f);
		}

		return instance;
	}

	void Start() {
		_back.color = Color.black;
		StartCoroutine(Co_Appear()); 
	}
	
	IEnumerator Co_Appear() {
		yield return new WaitForSeconds(_kSTART_DELAY);
		
		if(_noChronoloty == false) {
			float time = 0;
			while(time < _kAPPEAR_TIME) {
				// On the last frame time can pass the limit (e.g. 1.02 gives alpha 1.02), which is
				// why alpha is forced to exactly 1 after the loop.
				time += Time.smoothDeltaTime;
				float ratio = time / _kAPPEAR_TIME;
				
				SetImageAlpha(ratio);
				
				_txtTime.renderer.material.SetFloat("_Alpha", ratio);
				_txtPlace.renderer.material.SetFloat("_Alpha", ratio);
				yield return null;
			}
			
			SetImageAlpha(1.0f);
			
			_txtTime.renderer.material.SetFloat("_Alpha", 1.0f);
			_txtPlace.renderer.material.SetFloat("_Alpha", 1.0f);
			
			
			yield return new WaitForSeconds(_kDURATION);
		}
		if(_onComplete != null) {
			_onComplete();
			// Cleared so the callback runs at most once.
			_onComplete = null;
		}

		StartCoroutine(Co_Disappear());	
	}
	
	IEnumerator Co_Disappear() {
		float time = 0.0f;
		while(time < _kDISAPPEAR_TIME) {
			time += Time.smoothDeltaTime;
			
			float ratio = time / _kDISAPPEAR_TIME;
			
			if(_noChronoloty == false) {
				SetImageAlpha(1.0f - ratio);
				
				_txtTime.renderer.material.SetFloat("_Alpha", 1.0f - ratio);
				_txtPlace.renderer.material.SetFloat("_Alpha", 1.0f - ratio);
			}
			// Multiplying Color.black scales every channel, alpha included, so the backdrop goes
			// from opaque to fully transparent over _kDISAPPEAR_TIME.
			_back.color = Color.black * (1.0f - ratio);
		
			yield return null;
		}
		
		Destroy(this.gameObject);
	}
	
	/// <summary>
	/// Keeps each image's RGB and replaces only its alpha.
	/// </summary>
	void SetImageAlpha(float alpha) {
		foreach(tk2dBaseSprite image in _images) {
			image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
		}
	}
}
