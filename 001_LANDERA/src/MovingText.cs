/*
 * Scrolls a tk2d text mesh horizontally between a left and a right mask object when the text is
 * wider than Length. Setting Text commits the mesh and measures its width. Calculate then derives
 * the start, end and direction from the mask positions, move type and anchor, and resizes the
 * masks. Text that fits is placed at its anchor side instead. AdvanceTime, called from outside
 * with elapsed seconds, moves the text and jumps it back to the start once it passes the end.
 * Changing Length moves the masks first and then repeats the Text steps.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MovingText : MonoBehaviour
{
	[SerializeField] float _length;
	[SerializeField] int _speed = 100;
	[SerializeField] EMOVE_TYPE _moveType;
	[SerializeField] tk2dTextMesh _content;
	[SerializeField] tk2dUIMask _leftMask, _rightMask;
	[SerializeField] float _contentSize;
	[SerializeField] float _contentSizeOffset;

	public bool ForceEnable;
	int _direction;
	float _start, _end, _size;
	public readonly float _kTextOffset = 10f;
	
	bool _enable = true;


	public float Length {
		get { return _length; }
		set {
			_length = value;
			OnLengthChanged();
		}
	}

	public float ContentSize {
		get { return _contentSize; }
	}

	public float ContentSizeOffset {
		get { return _contentSizeOffset; }
		set { _contentSizeOffset = value; }
	}

	public bool Enable {
		get { return _enable; }
		set { _enable = value; }
	}

	public string Text {
		get { return _content.text; }
		set {
			_content.text = value;
			_content.Commit();
			// Rendered width plus the configurable offset; this is the value compared with Length
			// to decide between placing and scrolling.
			_contentSize = _content.renderer.bounds.size.x + _contentSizeOffset;
			Calculate();

			// Fitting text is placed at its anchor side; longer text is put at the start point,
			// hidden past one mask, to scroll in.
			if (_contentSize <= Length) {
				Update_TextPosition();
			}
			else {
				_content.transform.SetLocalX(_start);
			}
		}
	}

	public TextAnchor Anchor {
		set {
			_content.anchor = value;
			Update_TextPosition();
			Calculate();
		}
	}

	public tk2dTextBoxStyleData TextStyleData {
		set {
			// Reassigning the same text makes the setter remeasure width and bounds under the new
			// style.
			_content.GetComponent<tk2dTextBoxHelper>().StyleData = value;
			Text = _content.text;
		}
	}

	void Awake()
	{
		if (!HasMask()) {
			Debug.LogWarning(string.Format("[MovingText] has no mask!!"));
		}
	}

	void Start()
	{
		Text = _content.text;
	}

	public void AdvanceTime(float dt_sec)
	{
		// ForceEnable skips both checks, so the text scrolls even when disabled or short enough to
		// fit.
		if (!ForceEnable) {
			if (!Enable) {
				return;
			}
			if (ContentSize < Length) {
				return;
			}
		}

		// With speed 100 and dt 0.02 the text moves 2 units per call, in the sign of _direction.
		float delta = (float)_speed * dt_sec;
		_content.transform.AddLocalX(_direction * delta);
		RevisionContentPosition();
	}

	void RevisionContentPosition()
	{
		// The end check depends on direction: moving left, passing means x below _end; moving
		// right, x above _end.
		if (_direction < 0) {
			if (_content.transform.localPosition.x < _end) {
				_content.transform.SetLocalX(_start);
			}
		}
		else {
			if (_content.transform.localPosition.x > _end) {
				_content.transform.SetLocalX(_start);
			}
		}
	}

	void OnLengthChanged()
	{
		// Negative lengths are clamped to zero before the masks are placed.
		if (_length < 0) {
			_length = 0;
		}
		Update_Mask();
		// Reassigning the text recomputes scroll bounds, masks and position for the new length.
		Text = _content.text;
	}

	void Update_Mask()
	{
		if (!HasMask()) {
			return;
		}
		// Masks sit 10 units beyond each end of the visible length, for example at -110 and 110
		// when Length is 200.
		_leftMask.transform.SetLocalX(-(_length * 0.5f) - (_kTextOffset));
		_rightMask.transform.SetLocalX((_length * 0.5f) + (_kTextOffset));
	}

	void Update_TextPosition()
	{
		// Left-anchored text has its pivot at its left edge, so that edge lines up with the left
		// end of the visible length; right-anchored text mirrors this.
		if (_content.anchor == TextAnchor.LowerLeft || _content.anchor == TextAnchor.MiddleLeft || _content.anchor == TextAnchor.UpperLeft)
		{
			_content.transform.SetLocalX(-_length * 0.5f);
		}
		else if (_content.anchor == TextAnchor.LowerRight || _content.anchor == TextAnchor.MiddleRight || _content.anchor == TextAnchor.UpperRight)
		{
			_content.transform.SetLocalX(_length * 0.5f);
		}
		else
		{
			_content.transform.SetLocalX(0);
		}
	}

	bool HasMask()
	{
		return _leftMask != null && _rightMask != null;
	}

	public enum EMOVE_TYPE {
		LeftToRight,
		RightToLeft,
	}

	void Calculate()
	{
		switch (_moveType) {
		case EMOVE_TYPE.LeftToRight:
			_start = _leftMask.transform.localPosition.x;
			_end = _rightMask.transform.localPosition.x;
			_direction = 1;
			break;
		case EMOVE_TYPE.RightToLeft:
			_start = _rightMask.transform.localPosition.x;
			_end = _leftMask.transform.localPosition.x;
			_direction = -1;
			break;
		}

		// extents.x is half the text width, so _size is the full width plus 10 on each side, for
		// example extents 50 gives 120.
		_size = _content.renderer.bounds.extents.x + _kTextOffset;
		_size *= 2;		//center anchor.

		// The pivot side decides how far past a mask the text must go to be fully hidden.
		// Left-anchored text must travel a full _size left of the left mask, right-anchored text a
		// full _size right of the right mask, and centered text half of _size past each mask.
		if (_content.anchor == TextAnchor.LowerLeft || _content.anchor == TextAnchor.MiddleLeft || _content.anchor == TextAnchor.UpperLeft) {
			switch (_moveType) {
			case EMOVE_TYPE.LeftToRight:
				_start -= _size;
				break;
			case EMOVE_TYPE.RightToLeft:
				_end -= _size;
				break;
			}
		}
		else if (_content.anchor == TextAnchor.LowerRight || _content.anchor == TextAnchor.MiddleRight || _content.anchor == TextAnchor.UpperRight) {
			switch (_moveType) {
			case EMOVE_TYPE.LeftToRight:
				_end += _size;
				break;
			case EMOVE_TYPE.RightToLeft:
				_start += _size;
				break;
			}
		}
		else {
			switch (_moveType) {
			case EMOVE_TYPE.LeftToRight:
				_start -= _size / 2;
				_end += _size / 2;
				break;
			case EMOVE_TYPE.RightToLeft:
				_start += _size / 2;
				_end -= _size / 2;
				break;
			}
		}


		// Each mask becomes four times _size plus 10 wide, for example 490 for a _size of 120, and
		// as tall as the text plus 10 above and below.
		_leftMask.size.x = _rightMask.size.x = (_size * 2) * 2 + _kTextOffset;
		_leftMask.size.y = _rightMask.size.y = (_content.renderer.bounds.extents.y + _kTextOffset) * 2;

		// Build regenerates the mask meshes so the new sizes take effect.
		_leftMask.Build();
		_rightMask.Build();
	}

	
}
