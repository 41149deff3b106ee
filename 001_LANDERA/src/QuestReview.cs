/*
 * A popup that lists period quests of the type picked in a toggle group, with index 0 for daily
 * and 1 for weekly, using pooled rows in a scrollable layout. SetQuestViews reuses existing rows,
 * grabs more from the pool when short, and releases extras. Refresh runs on
 * OnUpdatePlayerPeriodQuest while the popup is enabled; it rewrites rows in place and rebuilds
 * only when more rows are needed. Pooling must register the pool before any row can be grabbed.
 */
using System;
using UnityEngine;

public class QuestReview : Popup
{
	/// <summary>
	/// Key shared by Pooling, which registers the pool, and SetQuestViews, which grabs rows from
	/// it.
	/// </summary>
	private const string kQUEST_ITEM_UI_POOL_KEY = "quest.item.ui.pool";

	#region Serializable Fields
	[SerializeField] private tk2dUIScrollableArea _scrollableArea;
	[SerializeField] private tk2dUIToggleButtonGroup _questTypeToggleGroup;
	[SerializeField] private tk2dUIToggleButtonGroup _questToggleGroup;
	[SerializeField] private GameObject _empty;
	#endregion

	public override void Init()
	{

	}

	public override void OnReactive()
	{
		base.OnReactive();
	}

	/// <summary>
	/// Every row is returned to the pool before the popup leaves the list.
	/// </summary>
	public override void Exit()
	{
		foreach (var layoutItem in _scrollableArea.ContentLayoutContainer.layoutItems)
			layoutItem.gameObj.ReleasePoolItem();

		PopupUIManager.Shared.ListPop(this, true);
	}

	/// <summary>
	/// Subscribing on enable and unsubscribing on disable keeps a hidden popup from refreshing.
	/// </summary>
	void OnEnable()
	{
		QuestEventManager.OnUpdatePlayerPeriodQuest += Refresh;
	}

	void OnDisable()
	{
		QuestEventManager.OnUpdatePlayerPeriodQuest -= Refresh;
	}

	/// <summary>
	/// With no quests the scroll area is hidden, the empty marker is shown and rows are left as
	/// they are. Otherwise row i is reused if present or grabbed and added at Z 0. Surplus rows are
	/// dropped, the content is measured, the scroll resets to the top, and the toggles are
	/// registered with nothing selected.
	/// </summary>
	private void SetQuestViews(EQUEST_GRADE type)
	{
		PlayerPeriodQuestData[] questData = PlayerPeriodQuestData.GetQuestsByType(type);
		int questViewCount = questData.Length;
		if (questData.Length == 0)
		{
			_scrollableArea.gameObject.SetActive(false);
			_empty.SetActive(true);
		}
		else
		{
			_empty.SetActive(false);
			_scrollableArea.gameObject.SetActive(true);

			var toggles = new tk2dUIToggleButton[questViewCount];

			for (int i = 0; i < questViewCount; i++)
			{
				tk2dUILayout itemLayout;
				if (_scrollableArea.ContentLayoutContainer.layoutItems.Count <= i)
				{
					itemLayout = ResourceManager.Shared.GrabPoolObject(kQUEST_ITEM_UI_POOL_KEY).GetComponent<tk2dUILayout>();
					_scrollableArea.ContentLayoutContainer.AddLayout(itemLayout, tk2dUILayoutItem.FixedSizeLayoutItem());
					itemLayout.transform.SetLocalZ(0);
				}
				else
				{
					itemLayout = _scrollableArea.ContentLayoutContainer.layoutItems[i].layout;
				}

				QuestReviewItem item = itemLayout.GetComponent<QuestReviewItem>();
				item.Set(this, questData[i % questViewCount]);
				toggles[i] = item.Toggle;
			}

			// Walking from the end keeps lower indices valid while rows are removed: with 5 rows
			// and 3 quests, rows 4 then 3 are released.
			for (int i = _scrollableArea.ContentLayoutContainer.layoutItems.Count - 1; i >= questViewCount; i--)
			{
				tk2dUILayout itemLayout = _scrollableArea.ContentLayoutContainer.layoutItems[i].layout;
				_scrollableArea.ContentLayoutContainer.RemoveLayout(itemLayout);
				itemLayout.gameObject.ReleasePoolItem();
			}

			_scrollableArea.ContentLength = _scrollableArea.MeasureContentLength();
			_scrollableArea.scrollBar.Value = 0f;

			_questToggleGroup.AddNewToggleButtons(toggles);
			_questToggleGroup.SelectedIndex = -1;
		}
	}

	/// <summary>
	/// Refresh rewrites the existing rows, and rebuilds them through SetQuestViews when there are
	/// fewer rows than quests.
	/// </summary>
	private void Refresh()
	{
		PlayerPeriodQuestData[] questData = PlayerPeriodQuestData.GetQuestsByType(GetQuestTypeByIndex(_questTypeToggleGroup.SelectedIndex));
		int questViewCount = questData.Length;

		if (questViewCount > 0)
		{
			if (_scrollableArea.ContentLayoutContainer.layoutItems.Count < questViewCount)
			{
				SetQuestViews(GetQuestTypeByIndex(_questTypeToggleGroup.SelectedIndex));
				return;
			}

			for (int i = 0; i < questViewCount; i++)
			{
				QuestReviewItem item = _scrollableArea.ContentLayoutContainer.layoutItems[i].layout.GetComponent<QuestReviewItem>();
				item.Set(this, questData[i % questViewCount]);
			}
		}
	}

	#region Event handlers
	public void tk2dEvent_Exit()
	{
		Exit();
	}

	private void OnQuestTypeChanged()
	{
		SetQuestViews(GetQuestTypeByIndex(_questTypeToggleGroup.SelectedIndex));
	}

	/// <summary>
	/// Any index other than 0 or 1, including -1 for no selection, maps to NONE.
	/// </summary>
	private EQUEST_GRADE GetQuestTypeByIndex(int index)
	{
		if (index == 0)
			return EQUEST_GRADE.DAILY;
		if (index == 1)
			return EQUEST_GRADE.WEEKLY;

		return EQUEST_GRADE.NONE;
	}
	#endregion

	#region Pooling
	/// <summary>
	/// Registers the row pool only once. Each row is instantiated from the Resources prefab, and 10
	/// rows are created up front. Grab activates a row; release detaches it from its parent and
	/// deactivates it.
	/// </summary>
	public static void Pooling(GameObjectPoolManager pool_manager)
	{
		if (pool_manager.ExistPoolContext(kQUEST_ITEM_UI_POOL_KEY) == true)
			return;

		GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext(kQUEST_ITEM_UI_POOL_KEY, null, null);
		context.ResourceKey = "UI/Quest/QuestReviewItem";
		context.UserTag = null;
		context.OnGrabItem += HandlePool_OnGrabItem;
		context.OnReleaseItem += HandlePool_OnReleaseItem;
		context.InstantiateFunc = (_c) => {
			GameObject res = GameObject.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
			return res;
		};
		context.Pooling(10);
	}

	static void HandlePool_OnReleaseItem(GameObject go)
	{
		go.transform.parent = null;
		go.SetActive(false);
	}

	static void HandlePool_OnGrabItem(GameObject go)
	{
		go.SetActive(true);
	}
	#endregion
}
