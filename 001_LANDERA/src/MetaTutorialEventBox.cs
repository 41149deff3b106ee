/*
 * A tutorial popup that follows a target renderer. Each frame it centres itself and its click
 * collider on the target's bounds. When colliders are on, it also places four large blocking masks
 * and four dimming masks around the target, leaving the target's visible area (plus margins)
 * clear. SetEventBox must be called first to store the target, flags and margins, and Update does
 * nothing while _target is null. For matching touch-guide types, a click or a finished look closes
 * the popup through Exit, and then the stored callback runs.
 */
using System;
using UnityEngine;

public class MetaTutorialEventBox : Popup
{
	[SerializeField]
	private BoxCollider _eventCollider;

	[SerializeField]
	private TutorialTouchGuide _touch;

	[SerializeField]
	private tk2dUIMask _left;

	[SerializeField]
	private tk2dUIMask _right;

	[SerializeField]
	private tk2dUIMask _top;

	[SerializeField]
	private tk2dUIMask _bottom;

	[SerializeField]
	private tk2dSlicedSprite _leftTail;

	[SerializeField]
	private tk2dSlicedSprite _rightTail;

	[SerializeField]
	private tk2dSlicedSprite _topTail;

	[SerializeField]
	private tk2dSlicedSprite _bottomTail;

	[SerializeField]
	private tk2dUIMask _leftCollider;

	[SerializeField]
	private tk2dUIMask _rightCollider;

	[SerializeField]
	private tk2dUIMask _topCollider;

	[SerializeField]
	private tk2dUIMask _bottomCollider;

	private bool _onBlind;

	private bool _onCollider;

	/// <summary>
	/// Semi-transparent black (alpha about 0.39) used for the dimming masks and tails when _onBlind
	/// is set; _kOffBlind is fully transparent.
	/// </summary>
	private readonly Color _kOnBlind = new Color(0f, 0f, 0f, 0.39215687f);

	private readonly Color _kOffBlind = new Color(0f, 0f, 0f, 0f);

	public Renderer _target;

	public Renderer _targetVisibleArea;

	public float _marginTop;

	public float _marginBottom;

	public float _marginLeft;

	public float _marginRight;

	private VoidDelegate _onClick;

	public override void Init()
	{
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}

	/// <summary>
	/// Moves the event collider's centre 100000 units along local z, away from the box's plane.
	/// Update resets only its size, not its centre, so this shift persists.
	/// </summary>
	public void SetNoEvent()
	{
		_eventCollider.center = new Vector3(0f, 0f, 100000f);
	}

	private void OnDestroy()
	{
		_touch = null;
		_target = null;
		_targetVisibleArea = null;
	}

	private void Awake()
	{
		// Starts with every mask and tail transparent, so nothing is dimmed before Update applies
		// the _onBlind colour.
		_left.renderer.material.color = (_right.renderer.material.color = (_top.renderer.material.color = (_bottom.renderer.material.color = (_leftTail.color = (_rightTail.color = (_topTail.color = (_bottomTail.color = _kOffBlind)))))));
	}

	private void Update()
	{
		if (!(_target == null))
		{
			// Keeps this box's own z, so only x and y follow the centre of the target's
			// world-space bounds.
			base.transform.position = new Vector3(_target.bounds.center.x, _target.bounds.center.y, base.transform.position.z);
			_eventCollider.size = _target.bounds.size;
			if (_onCollider)
			{
				float x = _target.bounds.size.x;
				float y = _target.bounds.size.y;
				// Each blocking mask is anchored at a different corner of the target's bounds,
				// local to this box, which now sits at the target centre. For example, a 2x1
				// target puts the left mask at (-1,-0.5) and the right one at (1,0.5).
				_leftCollider.transform.localPosition = Vector3.left * x / 2f + Vector3.down * y / 2f;
				_rightCollider.transform.localPosition = Vector3.right * x / 2f + Vector3.up * y / 2f;
				_topCollider.transform.localPosition = Vector3.up * y / 2f + Vector3.left * x / 2f;
				_bottomCollider.transform.localPosition = Vector3.down * y / 2f + Vector3.right * x / 2f;
				// The chained assignment gives all four masks the same 10000x10000 size, and Build
				// is called only after both position and size are set.
				_rightCollider.size = (_leftCollider.size = (_topCollider.size = (_bottomCollider.size = new Vector2(10000f, 10000f))));
				_leftCollider.Build();
				_rightCollider.Build();
				_topCollider.Build();
				_bottomCollider.Build();
				Vector3 visibleCenter = new Vector3(_targetVisibleArea.bounds.center.x, _targetVisibleArea.bounds.center.y, base.transform.position.z);
				// The dimmed window is the visible area's bounds widened by the margins. For
				// example, a 4-wide area with left and right margins of 0.5 gives x = 5, placing
				// the left and right masks 2.5 either side of visibleCenter.
				x = _targetVisibleArea.bounds.size.x + _marginLeft + _marginRight;
				y = _targetVisibleArea.bounds.size.y + _marginTop + _marginBottom;
				_left.transform.position = visibleCenter + Vector3.left * x / 2f + Vector3.down * y / 2f;
				_right.transform.position = visibleCenter + Vector3.right * x / 2f + Vector3.up * y / 2f;
				_top.transform.position = visibleCenter + Vector3.up * y / 2f + Vector3.left * x / 2f;
				_bottom.transform.position = visibleCenter + Vector3.down * y / 2f + Vector3.right * x / 2f;
				_right.size = (_left.size = (_top.size = (_bottom.size = new Vector2(10000f, 10000f))));
				// The colour is reapplied every frame, so a change to _onBlind shows on the next
				// Update.
				_left.renderer.material.color = (_right.renderer.material.color = (_top.renderer.material.color = (_bottom.renderer.material.color = (_leftTail.color = (_rightTail.color = (_topTail.color = (_bottomTail.color = (_onBlind ? _kOnBlind : _kOffBlind))))))));
				_left.Build();
				_right.Build();
				_top.Build();
				_bottom.Build();
			}
		}
	}

	public void SetEventBox(Renderer target, TutorialTouchGuide.ETYPE type = TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, bool onBlind = true, Renderer targetVisibleArea = null, float marginTop = 0f, float marginBottom = 0f, float marginLeft = 0f, float marginRight = 0f, bool onCollider = true)
	{
		_target = target;
		// Falls back to the target itself when no separate visible area is given.
		_targetVisibleArea = ((!(targetVisibleArea == null)) ? targetVisibleArea : target);
		_onBlind = onBlind;
		_onCollider = onCollider;
		_touch.Type = type;
		_marginTop = marginTop;
		_marginBottom = marginBottom;
		_marginLeft = marginLeft;
		_marginRight = marginRight;
		// Positions the box and sizes the collider at once, before the first Update runs.
		base.transform.position = new Vector3(_target.bounds.center.x, _target.bounds.center.y, base.transform.position.z);
		_eventCollider.size = _target.bounds.size;
		if (onCollider)
		{
			Vector3 visibleCenter = new Vector3(_targetVisibleArea.bounds.center.x, _targetVisibleArea.bounds.center.y, base.transform.position.z);
			float x = _target.bounds.size.x;
			float y = _target.bounds.size.y;
			_leftCollider.transform.localPosition = visibleCenter + Vector3.left * x / 2f + Vector3.down * y / 2f;
			_rightCollider.transform.localPosition = visibleCenter + Vector3.right * x / 2f + Vector3.up * y / 2f;
			_topCollider.transform.localPosition = visibleCenter + Vector3.up * y / 2f + Vector3.left * x / 2f;
			_bottomCollider.transform.localPosition = visibleCenter + Vector3.down * y / 2f + Vector3.right * x / 2f;
			_rightCollider.size = (_leftCollider.size = (_topCollider.size = (_bottomCollider.size = new Vector2(10000f, 10000f))));
			_leftCollider.Build();
			_rightCollider.Build();
			_topCollider.Build();
			_bottomCollider.Build();
			x = _targetVisibleArea.bounds.size.x + marginLeft + marginRight;
			y = _targetVisibleArea.bounds.size.y + marginTop + marginBottom;
		}
	}

	public void SetOnClick(VoidDelegate onClick)
	{
		_onClick = onClick;
	}

	public void SetOnLookFinish(VoidDelegate onLookFinish)
	{
		_touch.OnLookFinish = delegate
		{
			// Only the LOOK types close the popup here; the TOUCH types close in OnClick instead.
			if (_touch.Type == TutorialTouchGuide.ETYPE.LOOK_FINGER_DOWN || _touch.Type == TutorialTouchGuide.ETYPE.LOOK_FINGER_UP)
			{
				Exit();
			}
			if (onLookFinish != null)
			{
				onLookFinish();
			}
		};
	}

	private void OnClick()
	{
		// Only the TOUCH types close the popup on click. The callback then runs once and is
		// cleared, so later clicks skip it until SetOnClick is called again.
		if (_touch.Type == TutorialTouchGuide.ETYPE.TOUCH_FINGER_UP || _touch.Type == TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN)
		{
			Exit();
		}
		if (_onClick != null)
		{
			_onClick();
			_onClick = null;
		}
	}

	public void FingerMoveTo(Vector2 v)
	{
		// Forwards the position unchanged to the touch guide.
		_touch.MoveTo(v);
	}
}
