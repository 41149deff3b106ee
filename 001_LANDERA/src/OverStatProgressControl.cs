/*
 * Shows a stat's current value against its maximum, with two preview bars for the value after a
 * normal or critical addition, and tweens the current bar when the addition is applied. The three
 * value setters redraw only when the value really changes; Init sets all three and redraws once.
 * StartProgressBarAni hides the preview bars and raises _isAnimating, and OnFinishedTweener must
 * run when the tween ends to show them again and clear the flag.
 */
using UnityEngine;

public class OverStatProgressControl : MonoBehaviour
{
	[SerializeField] private tk2dUIProgressBar _currentProgressBar;	
	[SerializeField] private tk2dUIProgressBar _nextCommonProgressBar;	
	[SerializeField] private tk2dUIProgressBar _nextCriticalProgressBar;
	
	[SerializeField] private tk2dTextMesh _txtType;
	[SerializeField] private tk2dTextMesh _txtValue;
	[SerializeField] private GameObject _sprMax;

	[SerializeField] private TweenProgressBar _tweener;
	
	[SerializeField] AddStatType _type;
	
	private bool _isAnimating = false;
	public bool IsAnimating
	{
		get{ return _isAnimating;}
	}
	
	float _maxValue = 0;
	public float MaxValue
	{
		set
		{
			if (_maxValue != value)
			{
				_maxValue = value;
				UpdateProgressBar();
			}
		}
		get{ return _maxValue;}
	}
	
	float _currentValue = 0;
	public float CurrentValue
	{
		set
		{
			if (_currentValue != value)
			{
				_currentValue = value;
				UpdateProgressBar();	
			}
		}
		get{ return _currentValue;}
	}
	
	float _addedValue = 0;
	public float AddedValue
	{
		set
		{
			if (_addedValue != value)
			{
				_addedValue = value;
				UpdateProgressBar();	
			}
		}
		get{ return _addedValue;}
	}
	
	public void Init(float currentValue, float maxValue)
	{
		_maxValue = maxValue;
		_currentValue = currentValue;
		_addedValue = 0;
		
		UpdateProgressBar();
	}
	
	public void SetToDefault()
	{
		_maxValue = 1;
		_currentValue = 1;
		_addedValue = 0;
		
		_currentProgressBar.Value = 1;
		_nextCommonProgressBar.Value = 1;
		_nextCriticalProgressBar.Value = 1;
		
		_txtValue.text = "-";
		_sprMax.SetActive(false);
	}

	/// <summary>
	/// 총합이 max치를 넘는가?
	/// </summary>
	public bool IsExistOverValue()
	{
		// Only the normal addition is tested here, not the critical multiplied one.
		if(_currentValue + _addedValue > _maxValue)
		{
			return true;
		}
		
		return false;
	}

	public void StartProgressBarAni(bool isCritical)
	{
		_isAnimating = true;
		
		// With current 40, added 10 and max 100, the tween runs from 0.4 to 0.5. The critical case
		// multiplies the addition by AddStatGreatValue before capping.
		_tweener.from = _currentValue / _maxValue; 
		
		float value = 0;
		
		if(isCritical)
		{
			value = (_currentValue + (_addedValue * GlobalSettingData.Shared.AddStatGreatValue));
		}
		else
		{
			 value = (_currentValue + _addedValue);
		}
		
		// The target is capped at the maximum, so 45 + 10 of 50 stops at a full bar of 1.0.
		if(value > _maxValue)
		{
			value = _maxValue;
		}
		
		_tweener.to = value / _maxValue;
		_tweener.enabled = true;
			
		_tweener.Reset();
		_tweener.PlayForward();
		
		_nextCommonProgressBar.gameObject.SetActive(false);
		_nextCriticalProgressBar.gameObject.SetActive(false);
	}
	
	void UpdateProgressBar()
	{
		_currentProgressBar.Value = _currentValue / _maxValue;
		
		// Unlike the tween target, the preview bars are not capped here.
		_nextCommonProgressBar.Value = (_currentValue + _addedValue) / _maxValue;
		_nextCriticalProgressBar.Value = (_currentValue + (_addedValue * GlobalSettingData.Shared.AddStatGreatValue)) / _maxValue;
		
		// The label shows current plus added against the maximum, both rounded to two places
		// first.
		_txtValue.text = string.Format("{0}/{1}", 
			KyUtil.DecimalToString(
				KyUtil.DecimalRounding(_currentValue + _addedValue, 2), 
				1, false),
			KyUtil.DecimalToString(
				KyUtil.DecimalRounding(_maxValue, 2), 
				1, false)
		);

		// The max marker depends only on the current value, not on the pending addition.
		_sprMax.SetActive(_currentValue >= _maxValue);
	}
	
	public void OnFinishedTweener()
	{
		_isAnimating = false;

		_nextCommonProgressBar.gameObject.SetActive(true);
		_nextCriticalProgressBar.gameObject.SetActive(true);
	}
	
	public void SetActiveCriticalProgressBar(bool active)
	{
		_nextCriticalProgressBar.gameObject.SetActive(active);
	}
}
