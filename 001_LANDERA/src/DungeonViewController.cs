/*
 * Builds a horizontal scrolling row with one DungeonView for each entry of DungeonData's sorted
 * list. Awake takes the prefab's layout width as the column step, and Start fills the row. Each
 * added view sits one step right of the previous one, and the content length grows by one step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class DungeonViewController : tk2dUIBaseDemoController
{
    [SerializeField]
    private tk2dUIScrollableArea	_scrollableArea;
    [SerializeField]
    private DungeonView 			_prefab;
	
	private float						_xSize;
	private List<DungeonView>			_views = new List<DungeonView>();
	
	void Awake()
	{
		_xSize = _prefab.GetComponent<tk2dUILayout>().GetMaxBounds().x - _prefab.GetComponent<tk2dUILayout>().GetMinBounds().x;
	}

	void Start()
	{
		SetViews();
	}

	public void SetViews()
	{
		DungeonData.Sort();
        foreach (DungeonData item in DungeonData.SortedList)
        {
			var cloned = Instantiate (_prefab.gameObject) as GameObject;
			var dungeonView = cloned.GetComponent<DungeonView>();
			dungeonView.Init(item);
			AddItem( dungeonView );
        }
	}

	private void AddItem( DungeonView item )
	{
		item.transform.parent = _scrollableArea.contentContainer.transform;
		item.transform.localPosition = GetNextLocalPosition();
		base.DoSetActive(item.transform, true);
		
		_views.Add( item );
		
		// With a width of 200, the third view sits at x = 400 and the content length becomes 600.
		_scrollableArea.ContentLength = _views.Count * _xSize;
	}
	private Vector3 GetNextLocalPosition()
	{
		return new Vector3(_views.Count*_xSize, 0, 0);
	}
}
