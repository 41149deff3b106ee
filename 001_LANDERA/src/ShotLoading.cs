/*
 * A single shared loading overlay driven by a count. Each Increase asks PopupUIManager to show it
 * and adds one; each Decrease removes one and hides it at zero. Exit hides it at once and zeroes
 * the count.
 */
using UnityEngine;

/**
 * 실제로 사용되는용.
 */
public class ShotLoading : Popup
{
	private static ShotLoading _shared;
	private int loadingCount = 0;
	public static ShotLoading Shared{
		get{
			// Awake is what assigns _shared, so creating the popup fills it; the immediate Exit
			// leaves the new overlay hidden until Increase is called.
			if (_shared == null) {
				PopupUIManager.Shared.CreatePopup(PopupType.ShotLoading);
				Shared.Exit();
			}
			return _shared;
		}
	}

	public bool actived = false;

	public MeshRenderer renderBG;
	public MeshRenderer renderCircle;
	bool isEnabled = false;

	public bool Enabled {
		get { return isEnabled; }
		set {
			isEnabled = value;
			EnableBG(value);
		}
	}

	public void Awake()
	{
		_shared = this;
		actived = true;
		Enabled = true;
	}
	
	public void OnDestroy()
	{
		if(_shared == this)
		{
			_shared = null;
		}
	}
	
	public override void Dispose ()
	{
		base.Dispose ();
	}

	/**
	 * 로딩 카운트 증가. 1이 되면 Loading,
	 */	
	public void Increase(){
		PopupUIManager.Shared.CreatePopup(PopupType.ShotLoading);
		loadingCount++;
	}

	/**
	 * 로딩 카운트 감소, 0이 될때 끝난다.
	 */	
	public void Decrease(){
		if(--loadingCount <= 0){
			Exit();
		}
	}
	
	public override void Init ()
	{
	}
	
	public override void OnReactive ()
	{
		actived = true;
	}

	/**
	 * 로딩 UI를 무시하고 꺼버린다 
	 */
	public override void Exit ()
	{
		loadingCount = 0;
		// Unity's overloaded equality reports a destroyed component as null.
		if (this == null)
			return;

		if (gameObject != null) {
			if (gameObject.activeSelf) {
				actived = false;
				PopupUIManager.Shared.ListPop(this, false);
			}
		}
	}

	/**
	 * 배경 렌더를 끌지켤지.
	 */
	private void EnableBG(bool enable){
		renderBG.collider.enabled = enable;
		renderBG.enabled = enable;
		this.renderCircle.enabled = enable;
	}
} 
