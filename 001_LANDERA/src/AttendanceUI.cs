/*
 * Fills a fixed set of attendance item slots from the manager's ordered data and marks progress by
 * day. Earlier days show as achieved, and the current day only plays its check animation. Init
 * indexes the list by slot, so the list needs at least as many entries as _items.
 */
using UnityEngine;

public class AttendanceUI : Popup
{
	[SerializeField] private AttendanceItem[] _items;
	
	public override void Init()
	{
		OrderedList<AttendanceData> list = AttendanceManager.Shared.OrderedDataList;
		
		for(int i = 0; i < _items.Length; i++)
		{
			_items[i].Set(list[i]);
		}

	}
	
	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this);
	}
	
	public void SetCurrentDay(int day)
	{
		for(int i = 0 ; i < _items.Length ; i++)
		{
			if(i + 1 <= day)
			{
				_items[i].IsChecked = true;
				
				// 완전히 처리가 완료되기전에는, 체크만 되는 상태의 이미지로 보여야 한다.
				if(i + 1 == day)
				{
					_items[i].PlayCheckAnimation();
				}
				else
				{
					_items[i].IsAchieved = true;
				}	
			}
			else
			{
				_items[i].IsChecked = false;
			}
		}
	}
}
