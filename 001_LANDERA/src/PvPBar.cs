/*
 * Resizes a sliced sprite along one axis to show a fraction from 0 to 1 of _maxPixel.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dSlicedSprite))]
public class PvPBar : MonoBehaviour
{
	#region Inspector
	[SerializeField] private EBAR_AXIS _axis;
	[SerializeField] private int _maxPixel;
	#endregion

	#region Member Variable
	private tk2dSlicedSprite _bar;
	private float _value;
	#endregion

	#region Property
	public float Value
	{
		get
		{
			return _value;
		}
		set
		{
			// Out-of-range values are clamped and the pixel length truncated, e.g. _maxPixel 200
			// and 0.333 give 66 pixels. _bar is fetched in Awake, so Value must not be set before
			// the component wakes.
			_value = value > 1 ? 1 : value < 0 ? 0 : value;	// clipping : 0 ~ 1
			int amount = (int)(_maxPixel * _value);

			switch (_axis)
			{
				case EBAR_AXIS.X:
					_bar.borderRight = _bar.borderLeft = 0;
					_bar.dimensions = new Vector2(amount, _bar.dimensions.y);
					break;
				case EBAR_AXIS.Y:
					_bar.borderTop = _bar.borderBottom = 0;
					_bar.dimensions = new Vector2(_bar.dimensions.x, amount);
					break;
			}
		}
	}

	public int MaxPixel
	{
		get
		{
			return _maxPixel;
		}
	}
	#endregion

	#region Unity
	void Awake()
	{
		_bar = GetComponent<tk2dSlicedSprite>();
	}
	#endregion

	public enum EBAR_AXIS
	{
		X,
		Y
	}
}
