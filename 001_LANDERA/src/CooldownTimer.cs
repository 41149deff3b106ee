/*
 * Displays a cooldown: Value drives the timer material's _Cutoff shader float, Enable shows or
 * hides the whole object, and SetRemainTime writes the remaining time as two two-digit fields.
 */
using UnityEngine;

public class CooldownTimer : MonoBehaviour 
{
	[SerializeField] tk2dTextMesh _txtTime;
	[SerializeField] Renderer	_timer;
	
	bool _enable = false;
	float _value = 0.0f;
	
	#region PROPERTY
	public bool Enable
	{
		get { return _enable;}
		set 
		{ 
			_enable = value;
			gameObject.SetActive( _enable );
		}
	}
	
	public float Value
	{
		get { return _value; }
		set
		{ 
			_value = value;
			_timer.material.SetFloat( "_Cutoff", _value);
		}
	}
	#endregion
	
	void Awake()
	{
		// Reading Renderer.material makes a per-renderer copy; assigning it back keeps Value from
		// changing other renderers that share the material.
		_timer.material = _timer.material;
	}
	
	public void SetRemainTime( int hour, int min, int sec )
	{
		// With any hours the text is hh:mm, otherwise mm:ss; 1, 5, 30 gives "01:05" and 0, 5, 30
		// gives "05:30".
		if (hour > 0)
		{
			_txtTime.text = string.Format("{0:00}:{1:00}", hour, min);
		}
		else if (min > 0)
		{
			_txtTime.text = string.Format("{0:00}:{1:00}", min, sec);
		}
		else
		{
			_txtTime.text = string.Format("{0:00}:{1:00}", min, sec);
		}
	}
}
