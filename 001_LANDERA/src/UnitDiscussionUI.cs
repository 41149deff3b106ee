/*
 * Shows a discussion board for one character definition inside a popup. Set fills the header from
 * the definition, resets the sort to latest and asks the shared UnitDiscussionMgr for a first
 * page. Results come back through the manager's events, which are subscribed in Awake and removed
 * in OnDestroy: SetItems rebuilds the whole list, AddItems appends a page, and
 * UpdateCurrentListLikeCnt refreshes counts in place. Rows are pooled objects; Additem stacks each
 * one below the last by growing the scroll area's ContentLength, and the show-more button is
 * placed the same way. Confirm checks the input and player level before posting.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitDiscussionUI : Popup
{
	#region Definitions
	enum SORT_TYPE
	{
		LATEST,
		POPULARITY,
	}

	/// <summary>
	/// Height of the show-more row; every use multiplies it by 3, so the button spans 66 units.
	/// </summary>
	const float _kMORE_ITEM_HEIGHT = 22f;

	[SerializeField] const int kBEST_LIST_COUNT = 3;
	/// <summary>
	/// AddItems offers show-more only when the appended page holds at least this many entries.
	/// </summary>
	[SerializeField] const int kDISPLAY_LIST_COUNT = 10;

	/// <summary>
	/// Pool key shared by Pooling and every GrabPoolObject call.
	/// </summary>
	public const string kUNIT_DISCUSSION_ITEM_KEY = "unit.discussion.item.pool";
	/// <summary>
	/// Gap added between stacked rows; since it equals 3, Additem's first-row length of height
	/// times this matches the height times 3 used for later rows.
	/// </summary>
	const float _yMargin = 3f;
	#endregion

	#region SerializeField
	[SerializeField] tk2dUIScrollableArea _scrollArea;
	[SerializeField] tk2dUITextInput _textInput;
	[SerializeField] GameObject _goItemShowMore;

	[SerializeField] MovingText _movingTxtUnitName;
	[SerializeField] tk2dTextMesh _txtStarCnt;
	[SerializeField] tk2dClippedSprite _sprPortrait;
	[SerializeField] tk2dSprite _sprClassIcon;

	[SerializeField] tk2dTextMesh _txtNoItemList;
	[SerializeField] tk2dTextMesh _txtSort;
	[SerializeField] tk2dTextMesh _txtInputDefault;
	#endregion

	#region Member Variables
	/// <summary>
	/// Rows currently shown, in display order; each came from the pool and must be released back to
	/// it before it is dropped.
	/// </summary>
	List<UnitDiscussionItem> _listUnitDiscussionItem = new List<UnitDiscussionItem>();

	BattleCharacterDefinition _charDefinition;

	SORT_TYPE _currSortType;
	#endregion

	#region Initialize
	public override void Init ()
	{
		Pooling(ResourceManager.Shared.defaultPoolManager);
	}

	/// <summary>
	/// Rows go back to the pool before the popup leaves the manager's stack, so no pooled object
	/// stays parented under this popup.
	/// </summary>
	public override void Exit ()
	{
		ReleasePoolItems();

		PopupUIManager.Shared.ListPop(this, true);
	}
	#endregion

	#region Unity Method
	public void Awake()
	{
		// The manager is a shared singleton, so these handlers must be removed in OnDestroy or it
		// would keep calling into a destroyed popup.
		UnitDiscussionMgr.Shared.onListChanged += SetItems;
		UnitDiscussionMgr.Shared.onLikeCntChanged += UpdateCurrentListLikeCnt;
		UnitDiscussionMgr.Shared.onListAdded += AddItems;
	}

	public void OnDestroy()
	{
		UnitDiscussionMgr.Shared.onListChanged -= SetItems;
		UnitDiscussionMgr.Shared.onLikeCntChanged -= UpdateCurrentListLikeCnt;
		UnitDiscussionMgr.Shared.onListAdded -= AddItems;
	}

	public void Update()
	{
		_movingTxtUnitName.AdvanceTime(Time.deltaTime);
	}
	#endregion

	#region Setter
	/// <summary>
	/// Order matters: old rows are released first, SetContents reads _charDefinition, and the
	/// manager is initialised for this character before the first page is requested; the rows
	/// arrive later through the subscribed events.
	/// </summary>
	public void Set(BattleCharacterDefinition charDefinition)
	{
		RemoveAllItems();

		_charDefinition = charDefinition;

		_currSortType = SORT_TYPE.LATEST;

		SetContents();

		UnitDiscussionMgr.Shared.Init(charDefinition.GetDefinitionKeyName());

		if (_currSortType == SORT_TYPE.LATEST)
		{
			_txtSort.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROFORUM_SORT_BY_RECENT");

			UnitDiscussionMgr.Shared.GetNextPageByLatest(true);
		}
		else if (_currSortType == SORT_TYPE.POPULARITY)
		{
			_txtSort.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROFORUM_SORT_BY_RECOMMENT");

			UnitDiscussionMgr.Shared.GetNextPageByPopularity(true);
		}
	}

	/// <summary>
	/// Refreshes each row's count without rebuilding or moving anything.
	/// </summary>
	void UpdateCurrentListLikeCnt()
	{
		for (int i = 0; i < _listUnitDiscussionItem.Count; ++i)
		{
			_listUnitDiscussionItem[i].UpdateDDabongCnt();
		}
	}

	public void SetContents()
	{
		_movingTxtUnitName.Text = TextLocaleDefinition.GetCurrentLocaleText(_charDefinition.name);
		_txtStarCnt.text = _charDefinition.grade.ToString();

		_sprPortrait.SetSprite(ResourceManager.Shared.AllFaceCollection, _charDefinition.FaceImageResourceName);

		_sprClassIcon.ChangeClassLabelByClass(_charDefinition.battleClass.unitClassType);

		_txtInputDefault.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROFORUM_SORT_HERO_EXPL"), _movingTxtUnitName.Text);
	}

	public void RemoveAllItems()
	{
		// Scroll length is reset so that the next Additem starts laying out from the top again.
		ReleasePoolItems();

		_scrollArea.ContentLength = 0f;
		_listUnitDiscussionItem.Clear();
	}

	/// <summary>
	/// Rebuilds all rows from the manager's lists, reusing existing row objects by index cnt and
	/// grabbing new ones only past the end. Order is top entries (latest only, reversed), own posts
	/// (reversed), then latest in order or popularity reversed.
	/// </summary>
	public void SetItems()
	{
		// Additem lays out from zero, so the length is cleared before the rows are placed again.
		_scrollArea.ContentLength = 0f;
		RemoveShowMoreItem();

		List<UnitDiscussionDefinition> list = null;
		UnitDiscussionItem item = null;
		int cnt = 0;

		if (_currSortType == SORT_TYPE.LATEST)
		{
			list = UnitDiscussionMgr.Shared.ListTopShowing;
			for (int i = list.Count - 1; i >= 0; --i)
			{
				if (_listUnitDiscussionItem.Count <= cnt)
				{
					item = ResourceManager.Shared.GrabPoolObject(kUNIT_DISCUSSION_ITEM_KEY).GetComponent<UnitDiscussionItem>();
					_listUnitDiscussionItem.Add(item);
				}
				else
				{
					item = _listUnitDiscussionItem[cnt];
				}

				item.Set(list[i]);
				Additem(item);
				++cnt;
			}
		}

		list = UnitDiscussionMgr.Shared.ListMyPostFake;
		for (int k = list.Count - 1; k >= 0; --k)
		{
			if (_listUnitDiscussionItem.Count <= cnt)
			{
				item = ResourceManager.Shared.GrabPoolObject(kUNIT_DISCUSSION_ITEM_KEY).GetComponent<UnitDiscussionItem>();
				_listUnitDiscussionItem.Add(item);
			}
			else
			{
				item = _listUnitDiscussionItem[cnt];
			}

			item.Set(UnitDiscussionMgr.Shared.ListMyPostFake[k]);
			Additem(item);
			++cnt;
		}

		if (_currSortType == SORT_TYPE.LATEST)
		{
			list = UnitDiscussionMgr.Shared.ListByLatest;
			for (int j = 0; j < list.Count; ++j)
			{
				if (_listUnitDiscussionItem.Count <= cnt)
				{
					item = ResourceManager.Shared.GrabPoolObject(kUNIT_DISCUSSION_ITEM_KEY).GetComponent<UnitDiscussionItem>();
					_listUnitDiscussionItem.Add(item);
				}
				else
				{
					item = _listUnitDiscussionItem[cnt];
				}

				item.Set(list[j]);
				Additem(item);
				++cnt;
			}
		}
		else if (_currSortType == SORT_TYPE.POPULARITY)
		{
			list = UnitDiscussionMgr.Shared.OrderedListByPopularity;
			for (int i = list.Count - 1; i >= 0; --i)
			{
				if (_listUnitDiscussionItem.Count <= cnt)
				{
					item = ResourceManager.Shared.GrabPoolObject(kUNIT_DISCUSSION_ITEM_KEY).GetComponent<UnitDiscussionItem>();
					_listUnitDiscussionItem.Add(item);
				}
				else
				{
					item = _listUnitDiscussionItem[cnt];
				}

				item.Set(list[i]);
				Additem(item);
				++cnt;
			}
		}

		// Leftover rows beyond the new count go back to the pool; e.g. 12 old rows and 8 new leave
		// rows 8 to 11 released and RemoveRange(8, 4).
		for (int i = _listUnitDiscussionItem.Count - 1; i >= cnt; --i)
		{
			_listUnitDiscussionItem[i].gameObject.ReleasePoolItem();
		}

		_listUnitDiscussionItem.RemoveRange(cnt, _listUnitDiscussionItem.Count - cnt);

		bool is_over = false;
		bool is_zero = false;
		bool less_than_30 = false;
		if (_currSortType == SORT_TYPE.LATEST)
		{
			is_over = UnitDiscussionMgr.Shared.ListByLatest.Count >= 100;
			is_zero = UnitDiscussionMgr.Shared.ListByLatest.Count == 0;
			less_than_30 = UnitDiscussionMgr.Shared.ListByLatest.Count < 30;
		}
		else if (_currSortType == SORT_TYPE.POPULARITY)
		{
			is_over = UnitDiscussionMgr.Shared.OrderedListByPopularity.Count >= 100;
			is_zero = UnitDiscussionMgr.Shared.OrderedListByPopularity.Count == 0;
			less_than_30 = UnitDiscussionMgr.Shared.OrderedListByPopularity.Count < 30;
		}
		
		// Show-more appears only when the main list holds 30 to 99 entries: 45 shows it, while 20
		// or 100 do not.
		if (!is_over && !is_zero && !less_than_30)
		{
			AddShowMoreItem();
		}

		_txtNoItemList.gameObject.SetActive(_listUnitDiscussionItem.Count == 0);
	}

	/// <summary>
	/// Appends a page after the current rows, always grabbing fresh pool objects; popularity pages
	/// are walked in reverse as in SetItems.
	/// </summary>
	public void AddItems(List<UnitDiscussionDefinition> addedList)
	{
		// Taking the button's span off first lets the new rows start where the button stood.
		RemoveShowMoreItem();

		UnitDiscussionItem item = null;

		if (_currSortType == SORT_TYPE.LATEST)
		{
			for (int j = 0; j < addedList.Count; ++j)
			{
				item = ResourceManager.Shared.GrabPoolObject(kUNIT_DISCUSSION_ITEM_KEY).GetComponent<UnitDiscussionItem>();
				_listUnitDiscussionItem.Add(item);
				item.Set(addedList[j]);
				Additem(item);
			}
		}
		else if (_currSortType == SORT_TYPE.POPULARITY)
		{
			for (int i = addedList.Count - 1; i >= 0; --i)
			{
				item = ResourceManager.Shared.GrabPoolObject(kUNIT_DISCUSSION_ITEM_KEY).GetComponent<UnitDiscussionItem>();
				_listUnitDiscussionItem.Add(item);
				item.Set(addedList[i]);
				Additem(item);
			}
		}

		bool is_over = false;
		bool is_zero = false;
		bool less_than_kDISPLAY = false;
		if (_currSortType == SORT_TYPE.LATEST)
		{
			is_over = UnitDiscussionMgr.Shared.ListByLatest.Count >= 100;
		}
		else if (_currSortType == SORT_TYPE.POPULARITY)
		{
			is_over = UnitDiscussionMgr.Shared.OrderedListByPopularity.Count >= 100;
		}
		
		is_zero = addedList.Count == 0;
		less_than_kDISPLAY = addedList.Count < kDISPLAY_LIST_COUNT;
		
		// Show-more stays only when the page held at least 10 entries and the main list is still
		// under 100.
		if (!is_over && !is_zero && !less_than_kDISPLAY)
		{
			AddShowMoreItem();
		}

		_txtNoItemList.gameObject.SetActive(_listUnitDiscussionItem.Count == 0);
	}

	/// <summary>
	/// Example: with length 0 and height 20 the row sits at y -30 and length becomes 60; the next
	/// 20-high row goes to -(60+3)-30 = -93 and length becomes 123.
	/// </summary>
	void Additem(UnitDiscussionItem item)
	{
		item.transform.parent = _scrollArea.contentContainer.transform;
		item.transform.localPosition = GetNextLocalPosition() + new Vector3(0, -(item.DimensionsY*_yMargin*0.5f), 0);
		if (_scrollArea.ContentLength > 0f)
		{
			_scrollArea.ContentLength = _scrollArea.ContentLength + (item.DimensionsY*3f + _yMargin);
		}
		else
		{
			_scrollArea.ContentLength = item.DimensionsY*_yMargin;
		}
	}

	/// <summary>
	/// Returns the top of the next free slot, one margin below current content; z of -1 keeps rows
	/// in front of the container.
	/// </summary>
	Vector3 GetNextLocalPosition()
	{
		if(_scrollArea.ContentLength > 0f)
		{
			return new Vector3(0f, -(_scrollArea.ContentLength + _yMargin), -1);
		}
		return new Vector3(0f,0f,-1);
	}

	/// <summary>
	/// Laid out like a row with a fixed height of 22, so it adds 66 units, plus the margin when
	/// content already exists.
	/// </summary>
	public void AddShowMoreItem()
	{
		_goItemShowMore.transform.localPosition = GetNextLocalPosition() + new Vector3(0, -(_kMORE_ITEM_HEIGHT*3f*0.5f), 0);
		if (_scrollArea.ContentLength > 0f)
		{
			_scrollArea.ContentLength = _scrollArea.ContentLength + (_kMORE_ITEM_HEIGHT*3f + _yMargin);
		}
		else
		{
			_scrollArea.ContentLength += _kMORE_ITEM_HEIGHT*3f;
		}

		_goItemShowMore.SetActive(true);
	}

	public void RemoveShowMoreItem()
	{
		// Subtracts the button's span (69) whether or not it was shown; the clamp below keeps the
		// length from going negative.
		_scrollArea.ContentLength -= (_kMORE_ITEM_HEIGHT*3f + _yMargin);

		if (_scrollArea.ContentLength < 0)
		{
			_scrollArea.ContentLength = 0;
		}

		_goItemShowMore.SetActive(false);
	}

	/// <summary>
	/// Sums the spans of the rows before idx and divides by the scrollable range to get a 0..1
	/// value; an idx at or past the end scrolls fully to 1. Example: two 20-high rows give pos 126,
	/// and with length 300 and visible 200 the value is 1.26.
	/// </summary>
	public void MoveToScrollPositionByIdx(int idx)
	{
		if (idx >= _listUnitDiscussionItem.Count)
		{
			_scrollArea.Value = 1f;
		}
		else
		{
			float pos = 0f;
			for (int i = 0; i < idx; ++i)
			{
				pos += _listUnitDiscussionItem[i].DimensionsY * 3f + _yMargin;	
			}
			_scrollArea.Value = pos / (_scrollArea.ContentLength - _scrollArea.VisibleAreaLength);
		}
	}

	/// <summary>
	/// If the row count grew during the request, scrolls to the first new row; otherwise it scrolls
	/// to the last existing row.
	/// </summary>
	public void tk2dEvent_More()
	{
		int prevCnt = _listUnitDiscussionItem.Count;
		if (_currSortType == SORT_TYPE.LATEST)
		{
			UnitDiscussionMgr.Shared.GetNextPageByLatest(false);
		}
		else if (_currSortType == SORT_TYPE.POPULARITY)
		{
			UnitDiscussionMgr.Shared.GetNextPageByPopularity(false);
		}

		MoveToScrollPositionByIdx(_listUnitDiscussionItem.Count > prevCnt ? prevCnt : prevCnt-1);
	}

	public void tk2dEvent_Sort()
	{
	}

	/// <summary>
	/// Rejects empty text, then players below level 7, then a refused send; the input is cleared
	/// only when SendPostPublish returns true.
	/// </summary>
	public void tk2dEvent_Confirm()
	{
		if (string.IsNullOrEmpty(_textInput.Text))
		{
			ServerError.CreateErrorPopup
			(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_HEROFORUM_NO_CONTENT_TO_WRITE"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_HEROFORUM_NO_CONTENT_TO_WRITE_DSEC"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
				SimpleMessageBoxPopup.Style.CONFIRM,
				null,
				null
			);

			return;
		}

		if (PlayerInfo.Shared.Level < 7)
		{
			ServerError.CreateErrorPopup
			(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_HEROFORUM_WRITE_NOT_LV7"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_HEROFORUM_WRITE_NOT_LV7_DSEC"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
				SimpleMessageBoxPopup.Style.CONFIRM,
				null,
				null
			);

			return;
		}

		if ( UnitDiscussionMgr.Shared.SendPostPublish(_textInput.Text) )
		{
			_textInput.Text = string.Empty;
		}
		else
		{
			ServerError.CreateErrorPopup
			(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_HEROFORUM_NO_WRITE_AGAIN_FAST"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_HEROFORUM_NO_WRITE_AGAIN_FAST_DSEC"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
				SimpleMessageBoxPopup.Style.CONFIRM,
				null,
				null
			);
		}
	}
	#endregion

	#region Pooling
	/// <summary>
	/// Registers the pool context once per manager; the prefab is loaded from Resources when an
	/// object is created, and 33 objects are pooled up front.
	/// </summary>
	public static void Pooling(GameObjectPoolManager pool_manager)
	{
		if (!pool_manager.ExistPoolContext(kUNIT_DISCUSSION_ITEM_KEY))
		{
			GameObjectPoolManager.PoolContext ctx = pool_manager.GetOrNewPoolContext(kUNIT_DISCUSSION_ITEM_KEY, null, null);
			ctx.ResourceKey = "UI/UnitDiscussion/UnitDiscussionItem";
			ctx.UserTag = null;
			ctx.OnGrabItem += HandlePool_OnGrabItem;
			ctx.OnReleaseItem += HandlePool_OnReleaseItem;
			ctx.InstantiateFunc = (_c)=>
			{
				GameObject go = Object.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
				return go;
			};

			ctx.Pooling(33);
		}
	}

	/// <summary>
	/// Detaches released rows from the scroll content and hides them so they can be reused.
	/// </summary>
	static void HandlePool_OnReleaseItem(GameObject go)
	{
		go.transform.parent = null;
		go.SetActive(false);
	}
	
	static void HandlePool_OnGrabItem(GameObject go)
	{
		go.SetActive(true);
	}

	/// <summary>
	/// Does not clear the list; RemoveAllItems clears it after calling this.
	/// </summary>
	void ReleasePoolItems()
	{
		foreach(UnitDiscussionItem item in _listUnitDiscussionItem)
		{
			item.gameObject.ReleasePoolItem();
		}
	}
	#endregion
}
