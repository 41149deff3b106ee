/*
 * Turns CameraTouchHelper touch events into button events for one collider. ActiveButton
 * subscribes the three handlers, InactiveButton removes them, and destruction clears every event.
 * A touch that begins on the collider becomes the pressed touch and fires OnBeganTouch. Moves fire
 * OnDragIn or OnDragOut as a finger crosses the collider's edge, and ending the pressed touch over
 * the collider fires OnClick and HandleClick. Subclasses can override the collider and the
 * ignored-finger and click hooks.
 */
using UnityEngine;
using System.Collections.Generic;

public class ButtonBaseController : MonoBehaviour {
	
	public enum ButtonState {
		UNKNOWN = 0,
		TOUCHED,
	}
	
	/// <summary>
	/// Value of pressedTouchID when no touch is pressed; it is written back after each click.
	/// </summary>
	public const int kNULL_ID = -7777;
	
	
	[HideInInspector] public object userData;
	[HideInInspector] public int userDataIntValue;
	
	
	
	public event ButtonBaseDelegate OnDragIn;
	public event ButtonBaseDelegate OnDragOut;
	public event ButtonBaseDelegate OnClick;
	public event ButtonBaseDelegate OnBeganTouch;
	public event BoolDelegate OnFinishedTouch;
	
	
	
	
	private bool 							isActive;
	private ButtonState 					currentState;
	/// <summary>
	/// Fingers whose touch began off the collider; each one is dropped when its touch ends.
	/// </summary>
	private List<int>						ignoreFingerIDs = new List<int>();
	
	private int								pressedTouchID = kNULL_ID;
	/// <summary>
	/// Fingers currently over the collider, so that OnDragIn and OnDragOut fire only when a finger
	/// crosses the edge and not on every move.
	/// </summary>
	private List<int>						inFingerIDs = new List<int>();
	
	
	void OnDestroy() {
		Dispose();
	}
	
	public virtual void Dispose() {
		ClearEvent();
	}
	
	
	protected virtual void ClearEvent() {
		InactiveButton();
		OnDragIn = null;
		OnDragOut = null;
		OnClick = null;
		OnBeganTouch = null;
		OnFinishedTouch = null;
	}
	
	
	public bool IsActive {
		get {
			return isActive;
		}
	}
	
	public virtual void ActiveButton(ButtonBaseDelegate func)
	{
		// The isActive guard keeps the handlers from being added twice, which would otherwise make
		// each touch fire every event twice.
		if(isActive)
			return;
		isActive = true;
		
		CameraTouchHelper.OnTouchBegan		+= HandleBeganTouch;
		CameraTouchHelper.OnTouchMoved		+= HandleMovedTouch;
		CameraTouchHelper.OnTouchEnded		+= HandleEndedTouch;
		
		// A null func leaves existing OnClick subscribers in place; a non-null func replaces all
		// of them.
		if(func != null)
			OnClick = func;
	}
	
	public void InactiveButton() {
		
		if(!isActive)
			return;
		isActive = false;
		
		CameraTouchHelper.OnTouchBegan -= HandleBeganTouch;
		CameraTouchHelper.OnTouchMoved -= HandleMovedTouch;
		CameraTouchHelper.OnTouchEnded -= HandleEndedTouch;
	}
	
	
	
	
	public Vector2 Position
	{
		get { return gameObject.LocalXY(); }
		set { transform.localPosition = KyExtension.ToXYN( value, gameObject.LocalZ() ); }
	}
	
	public ButtonState CurrentState {
		get { return currentState; }
	}
	
	public virtual Collider ButtonCollider {
		get { return collider; }
	}
	
	
	public virtual void HandleBeganTouch(TouchFinger f)
	{
		if( KyUtil.IsRayHit(ButtonCollider, f.ScreenPosition) ) {
			
			pressedTouchID = f.uniqueID;
			inFingerIDs.Add(f.uniqueID);
			
			if(OnBeganTouch != null)
				OnBeganTouch(this);
			
		} else {
			
			ignoreFingerIDs.Add(f.uniqueID);
			HandleFingerIgnored(f);
			
		}
	}
	
	protected virtual void HandleFingerIgnored(TouchFinger f)
	{
	}
	
	public void HandleMovedTouch(TouchFinger f)
	{
		if( KyUtil.IsRayHit(ButtonCollider, f.ScreenPosition) ) {
			
			if(inFingerIDs.IndexOf(f.uniqueID) == -1) {
				
				inFingerIDs.Add(f.uniqueID);
				if(OnDragIn != null)
					OnDragIn(this);
			}
		} else {
			
			if(inFingerIDs.IndexOf(f.uniqueID) != -1) {
				
				inFingerIDs.Remove(f.uniqueID);
				if(OnDragOut != null)
					OnDragOut(this);
			}
		}
	}
	
	public void HandleEndedTouch(TouchFinger f, bool is_tap)
	{
		
		bool clicked = false;
		
		// Only the finger that began on the button can click, and only if it ends over the
		// collider; a finger that dragged in from outside fires OnDragIn but never OnClick.
		if(pressedTouchID == f.uniqueID && KyUtil.IsRayHit(ButtonCollider, f.ScreenPosition) ) {
			
			clicked = true;
			
			if(OnClick != null) {
				OnClick(this);
			}
			HandleClick();
			
			pressedTouchID = kNULL_ID;
		}
		
		// OnFinishedTouch fires for every ended touch while the button is active, including
		// touches that began off the button, with clicked false in that case.
		if(OnFinishedTouch != null)
			OnFinishedTouch(clicked);
		
		inFingerIDs.Remove(f.uniqueID);
		ignoreFingerIDs.Remove(f.uniqueID);
		
	}
	
	protected virtual void HandleClick()
	{
	}
}
