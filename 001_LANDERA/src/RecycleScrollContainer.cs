/*
 * Keeps a small pool of item objects laid out over a longer list of item infos, where each info
 * has an index and a size along one axis. Scroll events reach OnScroll_Recycle, which turns the
 * scroll state into a content offset and calls Refresh. Refresh finds the first visible info (the
 * thumb index) and rotates pool objects from one end of the list to the other so they take the
 * infos coming into view, reporting each rebind through onUpdateItem. It then lays the pool end to
 * end from the computed position. _scrollSize is the running total of info sizes, kept in step by
 * AddItemInfo, SetItemInfo, RemoveItemInfo and the timed resizes that Update applies each frame.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class RecycleScrollContainer : MonoBehaviour
{
	public enum DirectionType
	{
		Horizontal, 
		Vertical, 
	}

	public DirectionType _directionType = DirectionType.Vertical;
	public float _scrollViewSize;
	/// <summary>
	/// Scrollable distance, the total content length minus the viewport length: 1000 total with a
	/// 300 view gives 700, so RefreshScroll maps scroll value 0.5 to offset 350.
	/// </summary>
	public float ContentSize
    {
        get { return _scrollSize - _scrollViewSize; }
    }
	public float _scrollSize;
	public float _scrollSpacing;
	
	public int _thumbIndex;						// 스크롤 뷰에 보이는 처음 아이템 인덱스.
	private int _thumbIndex_last;				// 이전 값.
	
	public List<RecycleItemInfo> _itemInfoList 
		= new List<RecycleItemInfo>();
	/// <summary>
	/// Cached count kept alongside _itemInfoList; the bounds checks, AddItemObject and Refresh read
	/// this value, so every change to the list must update it too.
	/// </summary>
	public int _itemInfoList_Count;
	
	public List<RecycleScrollItem> _itemObjectList
		= new List<RecycleScrollItem>();
	public int _itemObjectList_Count;
	
	/// <summary>
	/// Keyed by info index. Finished entries stay in the table with _targetSize set to 0, which
	/// marks them idle so SetItemInfo_Timer can reuse them; _itemInfoChangeTimerTable_Count counts
	/// only the active ones.
	/// </summary>
	public Dictionary<int, RecycleItemInfo_ChangeTimer> _itemInfoChangeTimerTable
		= new Dictionary<int, RecycleItemInfo_ChangeTimer>();
	public int _itemInfoChangeTimerTable_Count;
	
	public delegate void UpdateItemDelegate(RecycleScrollItem item);
	/// <summary>
	/// Called each time Reset or Refresh binds a pool object to an info, so the owner can redraw
	/// that object's content.
	/// </summary>
	public UpdateItemDelegate onUpdateItem;
    
    [SerializeField]
    private tk2dUIScrollableArea _scrollArea;
	

    /// <summary>
    /// Starts at -1 so the first scroll event cannot match the unchanged-value test in
    /// OnScroll_Recycle.
    /// </summary>
    private float _lastScrollValue = -1f;


    /// <summary>
    /// OnScroll is added to with +=, but the scrollbar's OnScrollToPosition is assigned, which
    /// replaces any handler it had.
    /// </summary>
    private void Awake()
	{
	    if( _scrollArea != null )
	    {
	        _scrollArea.OnScroll += OnScroll_Recycle;
	        _scrollArea.scrollBar.OnScrollToPosition = OnScroll_Recycle;
        }
	}

    public void SetScrollArea( tk2dUIScrollableArea scrollArea )
    {
        _scrollArea = scrollArea;

        if (_scrollArea != null)
        {
            _scrollArea.OnScroll += OnScroll_Recycle;
            _scrollArea.scrollBar.OnScrollToPosition = OnScroll_Recycle;
        }
    }

    private void OnScroll_Recycle()
    {
        OnScroll_Recycle(_scrollArea);
    }

	private void OnScroll_Recycle(tk2dUIScrollableArea s)
	{
	    // When the value has not changed and sits at or past either end, the normalized value no
	    // longer follows overscroll, so the offset is read from the content transform instead.
	    // Vertical uses y; horizontal negates x because the content moves left as it scrolls. In
	    // every other case the value is scaled by ContentSize.
	    if (_lastScrollValue == s.Value
	        && (s.Value <= 0 || 1 <= s.Value))
	    {
	        switch (_directionType)
	        {
	            case DirectionType.Vertical:
                    Refresh(s.ContentTransform.localPosition.y);
                    break;
                case DirectionType.Horizontal:
                    Refresh(-s.ContentTransform.localPosition.x);
                    break;
	        }
	    }
	    else
	    {
            RefreshScroll(s.Value);
	    }
	    _lastScrollValue = s.Value;
	}

    private void Update()
    {
        ChangeItemInfoTimer();
    }


	#region 객체 추가 / 데이터 추가.

	// 아이템 객체 추가.
	public void AddItemObject( RecycleScrollItem item )
	{
		if( item == null ) return;
		
		item.Tr.parent = transform;
		item.Tr.localPosition = Vector3.zero;

		// The object is shown only if an info exists for its slot: with 3 infos, a 4th object is
		// added hidden. AddItemInfo shows it later when a matching info arrives.
		item.gameObject.SetActive( (_itemObjectList_Count < _itemInfoList_Count) );
		_itemObjectList.Add(item);
		
		++_itemObjectList_Count;
	}
	
	// 현재 스크롤 뷰에 보이는 객체에서 인덱스로 찾아서.
	// 객체 반환.
	public RecycleScrollItem GetItemObjectInView( int index )
	{
	    // Linear search over the pool by bound info index; returns null when no pool object
	    // currently holds that index.
	    foreach( RecycleScrollItem item in _itemObjectList )
	    {
	        if( item._info == null ) continue;
	
	        if( item._info._index == index )
	            return item;
	    }

        return null;
	}
	
	// 아이템 데이터 모두 삭제.
	// 객체는 초기화.
	public void ClearItemInfo()
	{
		_itemInfoList.Clear();
		_itemInfoList_Count = 0;
		
		_itemInfoChangeTimerTable.Clear();
		_itemInfoChangeTimerTable_Count = 0;
		
		_scrollSize = 0;
	    // Objects keep their _info references and are only hidden; Reset or Refresh has to rebind
	    // them after new infos are added.
	    foreach( RecycleScrollItem item in _itemObjectList )
	    {
	        item.gameObject.SetActive( false );
	    }
	}
	
	// 아이템 데이터를 추가.
	// 이 데이터 추가 후에 Refresh를 호출 해 줄 것.
	public RecycleItemInfo AddItemInfo( float size )
	{
		_scrollSize += size;
		
		// The new info's index is the list position before the add, so indexes start at 0 and stay
		// contiguous while infos are only added.
		RecycleItemInfo newInfo = new RecycleItemInfo( _itemInfoList.Count, size );
		_itemInfoList.Add( newInfo );
		
		if( _itemInfoList_Count < _itemObjectList_Count )
		{
			_itemObjectList[_itemInfoList_Count].gameObject.SetActive( true );
		}
		
		++_itemInfoList_Count;
		
		return newInfo;
	}
	
	// 아이템 정보 반환
	// AddItemInfo 호출하면서 반환 값을 활용해도 될 듯 함.
	public RecycleItemInfo GetItemInfo( int index )
	{
	    // Returns null for any index outside 0 to count-1.
	    if( index < 0 || _itemInfoList_Count <= index )
	        return null;

	    return _itemInfoList[index];
	}
	
	// 아이템 사이즈 정보 변경.
    // 이 데이터 변경 후에 Refresh를 호출 해 줄 것.
	public void SetItemInfo( int index, float newSize )
	{
	    if( index < 0 || _itemInfoList_Count <= index )
	        return;
	    _scrollSize += (newSize - _itemInfoList[index]._size);
		
		_itemInfoList[index]._size = newSize;

		// Objects are moved only when the changed index lies in the window from the thumb index to
		// the thumb index plus the pool size.
		if( _thumbIndex <= index && index < _thumbIndex + _itemObjectList_Count )
		{
			// Walks the pool from the first object's position, adding up sizes, and moves every
			// object after the changed index to the running origin. For sizes 100, 100, 100 at y
			// 0, -100, -200, growing index 0 to 150 moves item 1 to -150 and item 2 to -250.
			Vector3 origin = _itemObjectList[0].Tr.localPosition;
			
			foreach( RecycleScrollItem item in _itemObjectList )
			{
			    if( item._info == null ) continue;
			    
				if( item._info._index > index )
				{
				    item.Tr.localPosition = origin;
				}
				
				switch( _directionType )
				{
				    case DirectionType.Vertical:
						origin.y -= item._info._size;
						break;
				    case DirectionType.Horizontal:
						origin.x += item._info._size;
						break;
				}
			}
		}
	}

    //	들어 온 인덱스의 아이템 사이즈를 변경.
    public void SetItemInfo_Timer(int index, float addSize, float time)
    {
        // Schedules a growth of addSize spread over time seconds; ChangeItemInfoTimer applies it
        // frame by frame.
        if (index < 0 || _itemInfoList_Count <= index)
            return;

        RecycleItemInfo_ChangeTimer timer;
        if (_itemInfoChangeTimerTable.TryGetValue(index, out timer))
        {
            if (timer._targetSize == 0)
            {
                ++_itemInfoChangeTimerTable_Count;
                timer._targetSize = addSize;
                timer._remainTime = time;
                timer._totalTime = time;
            }
            else
            {
                // During an active change, the elapsed fraction of the old target counts as
                // applied, and only the rest of addSize is scheduled. Old target 60 over 2s with
                // 0.5s left means 45 applied; a new call with 100 sets a target of 55, so the
                // total across both calls is 100.
                timer._targetSize = addSize
                    - (timer._targetSize * (timer._totalTime - timer._remainTime) / timer._totalTime);
                timer._remainTime = time;
                timer._totalTime = time;
            }
        }
        else
        {
            _itemInfoChangeTimerTable.Add(index, new RecycleItemInfo_ChangeTimer(addSize, time));
            ++_itemInfoChangeTimerTable_Count;
        }
    }

    /// <summary>
    /// Each active entry applies targetSize*delta/totalTime per frame: a target of 60 over 2s with
    /// delta 0.5 adds 15. On the last frame only the remaining time's share is applied, and the
    /// entry is set idle.
    /// </summary>
    private void ChangeItemInfoTimer()
    {
        if (_itemInfoChangeTimerTable_Count <= 0)
            return;
        
        foreach( KeyValuePair<int, RecycleItemInfo_ChangeTimer> pair in _itemInfoChangeTimerTable )
        {
            if( pair.Value._targetSize == 0 )
                continue;
            
            var delta = Time.smoothDeltaTime;
            float change = 0f;
            if (pair.Value._remainTime > delta )
            {
                pair.Value._remainTime -= delta;
                change = pair.Value._targetSize * delta / pair.Value._totalTime;
            }
            else
            {
                delta = pair.Value._remainTime;
                change = pair.Value._targetSize * delta / pair.Value._totalTime;
                pair.Value._remainTime = 0;
                pair.Value._targetSize = 0;
                pair.Value._totalTime = 0;
                --_itemInfoChangeTimerTable_Count;
            }
            if (_thumbIndex <= pair.Key && pair.Key < _thumbIndex + _itemObjectList_Count)
            {
                // 지금 스크롤바에 보이는 범위에 있다면 객체를 함께 옮겨 줌.
                foreach( RecycleScrollItem item in _itemObjectList )
                {
                    if( item._info == null ) continue;

                    // Items after the growing one are pushed further along the layout direction
                    // by the same amount.
                    if (item._info._index > pair.Key )
                    {
                        switch (_directionType)
                        {
                            case DirectionType.Vertical:
                                item.Tr.AddLocalY(-change);
                                break;
                            case DirectionType.Horizontal:
                                item.Tr.AddLocalX(change);
                                break;
                        }
                    }
                }
            }
            
            // Keeps the total content length equal to the sum of info sizes.
            _scrollSize += change;

            RecycleItemInfo newInfo = _itemInfoList[pair.Key];
            newInfo._size += change;
            _itemInfoList[pair.Key] = newInfo;
        }
    }

    	
	// 아이템 데이터 삭제.
	// 이 데이터 제거 후에 Refresh를 호출 해 줄 것.
	public void RemoveItemInfo( int index )
	{
		// Only the upper bound is checked. The _index of later items is not renumbered.
		if( _itemInfoList.Count <= index )
			return;
		
		RecycleItemInfo newInfo = _itemInfoList[index];
		// Only the total size changes here; pool objects keep their current bindings until Refresh
		// or Reset runs.
		_scrollSize -= newInfo._size;
		
		_itemInfoList.RemoveAt( index );
		--_itemInfoList_Count;
	}
	
	#endregion

	#region 갱신.

	// 스크롤바 변화에 따라 보이는 객체 변경.
	public void RefreshScroll( float scrollValue )
	{
		// A scroll value from 0 to 1 maps to an offset from 0 to ContentSize.
		Refresh( ContentSize * scrollValue );
	}
	
	/// <summary>
	/// Adds up the sizes of the infos before index, which is that item's offset from the start of
	/// the content. It stops at the first info whose _index is at least index, so it relies on the
	/// list being ordered by index: sizes 50, 80, 30 with index 2 give 130.
	/// </summary>
	public float GetIndexSize( int index )
	{
	    float result = 0;
	    
	    foreach( var info in _itemInfoList )
	    {
	        if( info._index < index )
	        {
	            result += info._size;
	        }
	        else
	        {
	            break;
	        }
	    }
	    
	    return result;
	}
	
	/// <summary>
	/// Clamps negative values to 0 and records the previous value, so Refresh can work out how far
	/// the window moved.
	/// </summary>
	private void SetThumbIndex( int index )
	{
		if( index < 0 )
		{
			index = 0;
		}
		
		_thumbIndex_last = _thumbIndex;
		_thumbIndex = index;
	}

    /// <summary>
    /// Binds pool objects in order to infos 0, 1, 2... and lays them end to end from zero, stopping
    /// when the infos run out.
    /// </summary>
    public void Reset()
    {
        _thumbIndex = 0;
        _thumbIndex_last = 0;

        int infoIndex = 0;
		
		Vector3 p = Vector3.zero;
		foreach( RecycleScrollItem scrollItem in _itemObjectList )
		{
		    if( infoIndex >= _itemInfoList_Count )
		        break;

			scrollItem._info = _itemInfoList[infoIndex];
			scrollItem.Tr.localPosition = p;

			switch( _directionType )
			{
			    case DirectionType.Vertical:
                    p.y -= scrollItem._info._size;
			        break;
                case DirectionType.Horizontal:
                    p.x += scrollItem._info._size;
			        break;
			}
			
			if( onUpdateItem != null )
				onUpdateItem(scrollItem);

		    ++infoIndex;
		}
    }
	
	/// <summary>
	/// origin is the content offset along the scroll axis, with positive values meaning scrolled
	/// into the content.
	/// </summary>
	public void Refresh( float origin )
	{
		Vector3 p = Vector3.zero;
	    float length = 0;

		// At or before the top, the thumb is 0 and the pool starts at origin, so it follows
		// overscroll.
		if( origin <= 0f )
		{
			// 최상단.
			SetThumbIndex( 0 );
			switch( _directionType )
			{
			    case DirectionType.Vertical:
			        p = new Vector3( 0, origin );
			        break;
                case DirectionType.Horizontal:
			        p = new Vector3( -origin, 0 );
					break;
			}
		}
		else
		{
		    foreach( RecycleItemInfo info in _itemInfoList )
		    {
		        length += info._size;
		        
		        // Once the index reaches the start of the last full window (info count minus pool
		        // size), the thumb stops advancing, so the pool still covers the final items.
		        if( info._index >= (_itemInfoList_Count - _itemObjectList_Count) )
		        {
		            // 최하단으로 가면.
					SetThumbIndex( info._index );
					switch( _directionType )
					{
					    case DirectionType.Vertical:
					        p = new Vector3( 0, info._size - length + origin );
					        break;
					    case DirectionType.Horizontal:
							p = new Vector3( -info._size + length - origin, 0 );
					        break;
					}
                    break;
		        }
		        else if( origin < length )
		        {
					// p is origin minus this item's start offset (length - size). With sizes of
					// 100 and origin 250, index 2 ends at 300, so p.y = 100-300+250 = 50 and the
					// thumb is 2.
					SetThumbIndex( info._index );
					switch( _directionType )
					{
					    case DirectionType.Vertical:
					        p = new Vector3( 0, info._size - length + origin );
					        break;
					    case DirectionType.Horizontal:
							p = new Vector3( -info._size + length - origin, 0 );
					        break;
					}
                    break;
		        }
		    }
		}
		
		// 인덱스 변화 체크 ( 보이는 객체 변경 처리 )
		if( _thumbIndex != _thumbIndex_last )
		{
		    var plus = _thumbIndex - _thumbIndex_last;
		    
		    // A jump of a whole pool length or more rebinds every object to consecutive infos
		    // starting at the new thumb.
		    if( Mathf.Abs(plus) >= _itemObjectList_Count )
		    {
		        // 보이는 객체 개수보다 큰 값만큼 변경됐을 때( 스크롤 길이가 매우 짧음 )
		        // 한 번에 갱신.
		        int index = _thumbIndex;
		        foreach( RecycleScrollItem scrollItem in _itemObjectList )
		        {
					scrollItem._info = _itemInfoList[index];
					
					if( onUpdateItem != null )
						onUpdateItem(scrollItem);
						
					++index;
		        }
		    }
		    else
		    {
		        // Moving forward, each step sends the first object to the end and binds it to the
		        // info a pool-count ahead: with a pool of 5, the object holding 3 takes 8.
		        if( 0 < plus )
		        {
		            // 하나씩 위로.
		            int index = 0;
		            for( int i = 0; i < plus; ++i )
		            {
		                RecycleScrollItem scrollItem = _itemObjectList[0];
		                index = scrollItem._info._index + _itemObjectList_Count;
		                
		                // Past the last info, the object stays where it is in the list and keeps
		                // its binding.
		                if( index < _itemInfoList_Count )
		                {
		                    // 첫 항목을 뒤로(-1) 보내기 때문에 -1 해줌.
		                    _itemObjectList.RemoveAt( 0 );
		                    _itemObjectList.Insert( _itemObjectList_Count - 1, scrollItem );
		                    
		                    // 방금 움직인 객체의 데이터를 변경.
		                    scrollItem._info = _itemInfoList[index];
						
							if( onUpdateItem != null )
								onUpdateItem(scrollItem);
		                }
		            }
		        }
		        else if( 0 > plus )
		        {
		            // 하나씩 아래로.
		            
		            plus *= -1;
		            
		            int index = 0;
		            // Moving backward mirrors this: the last object moves to the front and takes
		            // the info a pool-count behind it.
		            for( int i = 0; i < plus; ++i )
		            {
		                RecycleScrollItem scrollItem = _itemObjectList[_itemObjectList_Count - 1];
		                index = scrollItem._info._index - _itemObjectList_Count;
		                
		                if( 0 <= index )
		                {
		                    // 마지막 항목을 앞으로(0) 보내기 때문에 수량-1.
		                    _itemObjectList.RemoveAt( _itemObjectList_Count - 1 );
		                    _itemObjectList.Insert( 0, scrollItem );
		                    
		                    // 방금 움직인 객체의 데이터를 변경.
		                    scrollItem._info = _itemInfoList[index];

						    if( onUpdateItem != null )
								onUpdateItem(scrollItem);
		                }
		            }
		        }
		    }
		}
		
		// Lays out the pool in list order from p, and stops at the first hidden object or negative
		// index, which leaves the rest where they were.
		foreach( RecycleScrollItem scrollItem in _itemObjectList )
		{
		    if( !scrollItem.gameObject.activeSelf || scrollItem._info._index < 0 )
		    {
		        return;
		    }

			scrollItem.Tr.localPosition = p;

			switch( _directionType )
			{
			    case DirectionType.Vertical:
					p.y -= scrollItem._info._size;
					break;
			    case DirectionType.Horizontal:
					p.x += scrollItem._info._size;
					break;
			}
		}		
	}
	
	// 강제로 객체들을 재위치.
	public void ForceValue( Vector3 origin )
	{
		// Lays the pool end to end from the given origin without changing the bindings or the
		// thumb; every object must have an _info.
		Vector3 p = origin;
		foreach( RecycleScrollItem scrollItem in _itemObjectList )
		{
			scrollItem.Tr.localPosition = p;

			switch( _directionType )
			{
			    case DirectionType.Vertical:
					p.y -= scrollItem._info._size;
					break;
			    case DirectionType.Horizontal:
					p.x += scrollItem._info._size;
					break;
			}
		}			
	}

	#endregion
}
