/*
 * Shows one of four finger-guide layers for a tutorial step. Setting Type activates the matching
 * layer and hides the other three; the two look types also schedule Finish after two seconds,
 * which runs the OnLookFinish callback once. MoveTo shifts whichever layer matches the current
 * type. Awake hides all four layers, so nothing shows until Type is set.
 */
using UnityEngine;

public class TutorialTouchGuide : MonoBehaviour {
	public enum ETYPE
	{
		NONE,
		TOUCH_FINGER_DOWN,
		TOUCH_FINGER_UP,
		LOOK_FINGER_DOWN,
		LOOK_FINGER_UP
	}
	
	[SerializeField]
	GameObject _touchLayer_fingerDown;
	[SerializeField]
	GameObject _touchLayer_fingerUp;
	[SerializeField]
	GameObject _lookLayer_fingerDown;
	[SerializeField]
	GameObject _lookLayer_fingerUp;
	
	/// <summary>
	/// Defaults to NONE, so MoveTo moves nothing until Type is set.
	/// </summary>
	ETYPE _type;
	
	VoidDelegate _onLookFinish;
	//=============================================
	
	public void MoveTo(Vector2 v)
	{
		// Offsets add up across calls: two MoveTo((1,0)) calls shift the layer by 2 on x; NONE
		// moves nothing.
		switch(_type) {
		case ETYPE.LOOK_FINGER_DOWN:
			_lookLayer_fingerDown.transform.AddLocalX(v.x);
			_lookLayer_fingerDown.transform.AddLocalY(v.y);
			break;
		case ETYPE.LOOK_FINGER_UP:
			_lookLayer_fingerUp.transform.AddLocalX(v.x);
			_lookLayer_fingerUp.transform.AddLocalY(v.y);
			break;
		case ETYPE.TOUCH_FINGER_DOWN:
			_touchLayer_fingerDown.transform.AddLocalX(v.x);
			_touchLayer_fingerDown.transform.AddLocalY(v.y);
			break;
		case ETYPE.TOUCH_FINGER_UP:
			_touchLayer_fingerUp.transform.AddLocalX(v.x);
			_touchLayer_fingerUp.transform.AddLocalY(v.y);
			break;
		}
	}
	//=============================================
	
	public ETYPE Type {
		get {
			return _type;
		} set {
			_type = value;
			
			switch(_type) {
			case ETYPE.LOOK_FINGER_DOWN:
				_touchLayer_fingerDown.SetActive(false);
				_touchLayer_fingerUp.SetActive(false);
				_lookLayer_fingerUp.SetActive(false);
				_lookLayer_fingerDown.SetActive(true);
				// Finish runs by name after 2 seconds; a callback set through OnLookFinish before
				// then is still called.
				Invoke("Finish", 2);
				break;
			case ETYPE.LOOK_FINGER_UP:
				_touchLayer_fingerDown.SetActive(false);
				_touchLayer_fingerUp.SetActive(false);
				_lookLayer_fingerDown.SetActive(false);
				_lookLayer_fingerUp.SetActive(true);
				Invoke("Finish", 2);
				break;
			case ETYPE.TOUCH_FINGER_DOWN:
				_lookLayer_fingerDown.SetActive(false);
				_touchLayer_fingerUp.SetActive(false);
				_lookLayer_fingerUp.SetActive(false);
				_touchLayer_fingerDown.SetActive(true);
				break;
			case ETYPE.TOUCH_FINGER_UP:
				_touchLayer_fingerDown.SetActive(false);
				_lookLayer_fingerUp.SetActive(false);
				_lookLayer_fingerDown.SetActive(false);
				_touchLayer_fingerUp.SetActive(true);
				break;
			// NONE hides all four layers and schedules no Finish.
			default:
				_touchLayer_fingerDown.SetActive(false);
				_lookLayer_fingerUp.SetActive(false);
				_lookLayer_fingerDown.SetActive(false);
				_touchLayer_fingerUp.SetActive(false);
				break;
			}
		}
	}
	/// <summary>
	/// Write-only. The callback runs at most once, because Finish clears it before calling it.
	/// </summary>
	public VoidDelegate OnLookFinish {
		set {
			_onLookFinish = value;
		}
	}
	void Finish()
	{
		if(_onLookFinish != null) {
			VoidDelegate callback = _onLookFinish;
			// Cleared before the call so a second pending Invoke cannot fire the same callback
			// again.
			_onLookFinish = null;
			callback();
		}
	}
	
	void Awake()
	{
		_touchLayer_fingerDown.SetActive(false);
		_lookLayer_fingerDown.SetActive(false);
		_lookLayer_fingerUp.SetActive(false);
		_touchLayer_fingerUp.SetActive(false);
	}
	void OnDestroy()
	{
		// Drops the callback so a pending Finish has nothing to call.
		_onLookFinish = null;
	}
}
