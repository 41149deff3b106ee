/*
 * Builds a horizontally scrolling popup of attendance-event reward items from the manager's
 * ordered data, then animates the scroll toward the player's cumulative day and checks the latest
 * earned item. Init creates and lays out one item per entry, computes the scroll target and fills
 * the title, period and description texts. Update then runs a two-step sequence keyed on index: it
 * scrolls in steps until the target is reached, then checks item Cumulated - 1 once. index starts
 * at -1, so Update does nothing until Init sets it to 0.
 */
using UnityEngine;

public class AttendanceEventUI : Popup
{
	[SerializeField] private AttendanceEventItem[] _items;
	[SerializeField] private AttendanceEventItem _itemPrefab;
	
	[SerializeField] private tk2dUIScrollableArea _scrollAbleArea;
	[SerializeField] private tk2dTextMesh _txtTitle;
	[SerializeField] private AlphaTextStream _txtSubTitle;
	[SerializeField] private tk2dTextMesh _txtDescription;
		
	float targetScrollPercent = 0;
	int index = -1;
	
	public override void Init()
	{
		AttendanceEventItem currentCreatedItem = null;
		float width = 0;
		float margin = 3;
		OrderedList<AttendanceEventData> list = AttendanceEventManager.Shared.OrderedDataList;
		
		for(int i = 0 ; i < list.Count ; i++)
		{
			currentCreatedItem = Instantiate (_itemPrefab) as AttendanceEventItem;
			currentCreatedItem.Set(list[i]);
			currentCreatedItem.transform.parent = _scrollAbleArea.contentContainer.transform;
			// Items are placed left to right at the running width plus 48. The first sits at x 48,
			// and each later one is shifted by the previous item's width plus the 3-unit margin.
			currentCreatedItem.transform.localPosition = new Vector3(width + 48, -81, -1);

			// SetValue writes into the serialized _items array, so that array must already hold at
			// least list.Count slots.
			_items.SetValue(currentCreatedItem, i);
			
			width += currentCreatedItem.GetItemWidth() + margin;
		}
		
		// The trailing margin after the last item is dropped from the content length.
		_scrollAbleArea.ContentLength = width - margin;
	
		// The target grows by 2/Count for each day past the third. With 10 items and Cumulated 5
		// it is 1/10 * 2 * 2 = 0.4, and Cumulated 3 or less gives 0 or below, which is clamped
		// next.
		float percent = 1f / list.Count * (AttendanceEventManager.Shared.Cumulated - 3) * 2f;
		
		if(percent < 0)
		{
			percent = 0;
		}
		else if(percent > 1)
		{
			percent = 1;
		}
			
		targetScrollPercent = percent;
		
		index = 0;
		
		_txtTitle.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(AttendanceEventManager.Shared.EventTitle);
		_txtSubTitle.SetText(TextLocaleDefinition.GetCurrentLocaleText("TEXT_EVENT_ATTEND_PERIOD") + string.Format(" #{0:d} ~ {1:d}#", 
			AttendanceEventManager.Shared.EventStartTime, AttendanceEventManager.Shared.EventEndTime));
		// Replaces the {0} placeholder already in the description text with the item count. After
		// one Init the placeholder is gone, so a later Init leaves the text unchanged.
		_txtDescription.text = _txtDescription.text.Replace("{0}", list.Count.ToString());
	}
	
	public override void Exit ()
	{
		PopupUIManager.Shared.ListPop(this);
	}
	
	// 스크롤 및 해당 오늘 아이템 연출
	public void Update()
	{
		switch(index)
		{
		case 0:
			
			// Each frame advances 0.1 of the scroll range, so a target of 0.4 is reached in about
			// four frames and then snapped exactly.
			_scrollAbleArea.SetScrollPercentWithoutEvent(_scrollAbleArea.scrollBar.percent + 0.1f);

			if (targetScrollPercent <= _scrollAbleArea.scrollBar.percent)
			{
				_scrollAbleArea.SetScrollPercentWithoutEvent(targetScrollPercent);
				index = index + 1;
			}
			break;
		
		// 오늘 체크만
		case 1:
			
			// 지금까지 받은 보상까지는 드러나게 체크 되도록
			if (AttendanceEventManager.Shared.Cumulated > 0)
			{
				// Cumulated counts days from 1, so day n maps to _items[n - 1].
				_items[AttendanceEventManager.Shared.Cumulated - 1].IsChecked = true;
				_items[AttendanceEventManager.Shared.Cumulated - 1].PlayCheckAnimation();
			}
			
			// Index 2 matches no case, so the sequence runs only once per Init.
			index = index + 1;
			break;
		}
	}

	public void SetCurrentDay(int day)
	{
		for(int i = 0 ; i < _items.Length ; i++)
		{
			if(_items[i] == null)
				continue;
			
			// Days before the given day become checked and achieved. The given day and later ones
			// are unchecked, and their IsAchieved is left as it was.
			if(i + 1 < day)
			{
				_items[i].IsChecked = true; // true / false 체크 여부
				_items[i].IsAchieved = true; // 오늘출석 여부 확인 및 지정
			}
			else
			{
				_items[i].IsChecked = false;
			}
		}
	}
}
