/*
 * Fills one tab's scroll area with chat lines, newest at the bottom. OnEnable subscribes to
 * incoming chat and rebuilds from the channel or whisper history, and OnDisable unsubscribes. Each
 * AddItem raises the existing lines by the new line's height, places the new line below the last
 * one and grows the content length by that height, trimming the oldest line when the list is over
 * kMaxEntries.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChatScrollController : tk2dUIBaseDemoController
{
	public ChatTab.ETYPE TabType;
	public tk2dUIScrollableArea ScrollableArea;
	private float _pivot;
	public float chatLineWidth;

	private float _totalHeight = 0;

	private readonly float _kYOffset = 20;

	private List<ChatObject> _outputList = new List<ChatObject>();
	
	private void Awake()
	{
		// _pivot puts the newest line _kYOffset above the bottom of the visible area; e.g. a
		// visible length of 300 places it at y -280.
		_pivot = ScrollableArea.VisibleAreaLength - _kYOffset;
		ScrollableArea.scrollBar.scrollBarLength = ScrollableArea.VisibleAreaLength;
	}
	private void OnEnable()
	{
		ChatCommunicator.OnReceiveChat += OnReceiveChat;
		switch( TabType )
		{
		case ChatTab.ETYPE.Channel:	RefreshChannelOutputs();	break;
		case ChatTab.ETYPE.Whisper:	RefreshWhisperOutputs();	break;
		}
	}
	private void OnDisable()
	{
		ChatCommunicator.OnReceiveChat -= OnReceiveChat;
	}
	
	void OnReceiveChat( ChatDefinition def )
	{
		// Filtering follows the globally selected tab, not this controller's TabType; while the
		// whisper tab is selected, Normal messages are dropped.
		switch( ChatTab.SelectedTabType )
		{
		case ChatTab.ETYPE.Channel:
			break;
		case ChatTab.ETYPE.Whisper:
			if( def.ActionType == ECHAT_ACTION.Normal )
				return;
			break;
		}
		AddItem( def );
	}

	private void AddItem( ChatDefinition def )
	{
		ChatObject obj = ChatObject.Build( def, chatLineWidth );
		obj.transform.parent = ScrollableArea.contentContainer.transform;
		float height = obj.GetHeight();
		
		// Removes at most one line, and only once the count already exceeds kMaxEntries, so the
		// list can hold kMaxEntries + 1 after the add.
		CheckMaxEntreis();
		PushPosition( height );
		obj.transform.localPosition = GetNextLocalPosition( height );
		_outputList.Add( obj );
		_totalHeight += height;

		ScrollableArea.ContentLength = _totalHeight;
	}
	void CheckMaxEntreis()
	{
		if( _outputList.Count > ChatCommunicator.kMaxEntries )
		{
			ChatObject obj = _outputList[0];
			_outputList.RemoveAt( 0 );
			Destroy( obj.gameObject );
			_totalHeight -= obj.GetHeight();
		}
	}
	void PushPosition( float height )
	{
		foreach( ChatObject c in _outputList )
		{
			c.transform.localPosition += Vector3.up * height;
		}
	}
	Vector3 GetNextLocalPosition( float height )
	{
		if( _outputList.Count > 0 )
		{
			// PushPosition has just raised the last line by height, so subtracting it puts every
			// new line at -_pivot.
			return Vector3.up * (_outputList[ _outputList.Count - 1 ].transform.localPosition.y - height);
		}
		
		return Vector3.down * _pivot;
	}
	void RemoveAll()
	{
		while( _outputList.Count > 0 )
		{
			ChatObject obj = _outputList[0];
			_outputList.RemoveAt( 0 );
			Destroy( obj.gameObject );
		}
		_totalHeight = 0;
	}
	void RefreshChannelOutputs()
	{
		// Rebuilds only when the counts differ, replaying each stored entry through OnReceiveChat
		// so the current tab filter applies again.
		if( _outputList.Count != ChatCommunicator.ChannelEntries.Count )
		{
			RemoveAll();
			foreach( ChatDefinition c in ChatCommunicator.ChannelEntries )
				OnReceiveChat( c );
		}
		else
		{
		}
	}
	void RefreshWhisperOutputs()
	{
		if( _outputList.Count != ChatCommunicator.WhisperEntries.Count )
		{
			RemoveAll();
			foreach( ChatDefinition c in ChatCommunicator.WhisperEntries )
				OnReceiveChat( c );
		}
		else
		{
		}
	}
}
