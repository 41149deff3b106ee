/*
 * Drives a popup where the player picks one of their units and teaches it a passive rune skill.
 * Opening the popup filters the owned units by class tab and sorts them. It then fills a pooled,
 * scrollable list of unit rows, and a second pooled list with the runes of the selected unit's
 * class. Tapping a rune row starts an open or close animation that AdvanceTime steps each frame,
 * and the IsFinishedViewMove flag blocks rune taps and learning until it ends. Learning checks the
 * unit's class and grade, the local cost and a confirmation popup before sending a server request
 * whose response refreshes the unit rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RuneUIController : Popup
{
	/// <summary>
	/// Rune ids containing this text are placed ahead of the other runes of the same type by
	/// SimpleSort.
	/// </summary>
	private const string _kWIND_CLEAVE = "WA_SPECIAL_WIND_CLEAVE";

	/// <summary>
	/// Pool keys shared by Pooling, which registers the pools, and by the row-building code, which
	/// grabs rows from them.
	/// </summary>
	public const string kRUNE_ITEM_UI_POOL_KEY = "rune.item.ui.pool";

	public const string kRUNE_UNIT_UI_POOL_KEY = "rune.unit.ui.pool";

	/// <summary>
	/// Exposes the class tab bar; OnToggleTabbar casts its selected index straight to UnitSortType,
	/// so the tab order must follow the enum order.
	/// </summary>
	public tk2dUIToggleButtonGroup ClassToggleGroup
	{
		get
		{
			return this._tabbar;
		}
	}

	/// <summary>
	/// Refers to the live instance from Awake until OnDestroy, Exit or tk2dEvent_Exit sets it back
	/// to null.
	/// </summary>
	public static RuneUIController Inst
	{
		get
		{
			return RuneUIController._inst;
		}
	}

	private void Awake()
	{
		RuneUIController._inst = this;
		// Clears the static Passives field on PassiveSkillDefinition each time the popup wakes.
		PassiveSkillDefinition.Passives = null;
		this.UpdateNew();
		// Sizes each scroll bar handle to the visible area length of its own scroll area.
		this._unitScrollArea.scrollBar.scrollBarLength = this._unitScrollArea.VisibleAreaLength;
		this._runeScrollArea.scrollBar.scrollBarLength = this._runeScrollArea.VisibleAreaLength;
		EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Skill_Enter, EventAnalysisManager.EPARAM_TYPE.Skill, new object[0]);
		EventAnalysisManager.Inst.checkCgpReward("lobbyclick", 5);
	}

	private void OnDestroy()
	{
		RuneUIController._inst = null;
	}

	/// <summary>
	/// Marks the view animation as finished so rune taps and learning are accepted from the start,
	/// and selects the first tab, All.
	/// </summary>
	public override void Init()
	{
		AudioManager.Shared.Play("SND_MENU_SKILLRUNE", false);
		this.IsFinishedViewMove = true;
		this._tabbar.SelectedIndex = 0;
		// In point-skill mode the player info bar is switched to points; Exit and tk2dEvent_Exit
		// switch it back to hearts.
		if (GlobalSettingData.Shared.isPointSkillOpen)
		{
			PlayerInfoBar.Shared.OnPoint();
		}
	}

	/// <summary>
	/// Rebuilds both lists when the popup becomes active again, then restores the unit that was
	/// selected before.
	/// </summary>
	public override void OnReactive()
	{
		base.OnReactive();
		// The selected unit's definition is saved first because SetUnitViews resets the selection
		// to the first row.
		BattleUnitDefinition def = null;
		if (this._selectedUnitView != null)
		{
			def = this._selectedUnitView.Def;
		}
		AudioManager.Shared.Play("SND_MENU_SKILLRUNE", false);
		base.DeactivePrevPopup();
		this.IsFinishedViewMove = true;
		this.SortAndSetUnitViews(this._unitSortType);
		this.SortAndSetRuneView();
		// FindUnit scrolls to and reselects the saved unit only if it is still in the rebuilt
		// list.
		if (def != null)
		{
			this.FindUnit(def);
		}
		if (GlobalSettingData.Shared.isPointSkillOpen)
		{
			PlayerInfoBar.Shared.OnPoint();
		}
	}

	/// <summary>
	/// Returns every unit and rune row to its pool before popping the popup; tk2dEvent_Exit pops
	/// through the cache without releasing rows.
	/// </summary>
	public override void Exit()
	{
		foreach (tk2dUILayoutItem layoutItem in this._unitScrollArea.ContentLayoutContainer.layoutItems)
		{
			layoutItem.gameObj.ReleasePoolItem();
		}
		foreach (tk2dUILayoutItem layoutItem in this._runeScrollArea.ContentLayoutContainer.layoutItems)
		{
			layoutItem.gameObj.ReleasePoolItem();
		}
		if (GlobalSettingData.Shared.isPointSkillOpen)
		{
			PlayerInfoBar.Shared.OnHeart();
		}
		PopupUIManager.Shared.ListPop(this, true);
		RuneUIController._inst = null;
	}

	/// <summary>
	/// Filters the owned units by the chosen tab, sorts them and rebuilds the unit rows.
	/// </summary>
	public void SortAndSetUnitViews(RuneUIController.UnitSortType type)
	{
		this._unitSortType = type;
		switch (type)
		{
		case RuneUIController.UnitSortType.All:
			this.ListUpUnit_ToAll();
			break;
		case RuneUIController.UnitSortType.Warrior:
			this.ListUpUnit_ToClass(UnitClassType.CLA_WARRIOR);
			break;
		case RuneUIController.UnitSortType.Archer:
			this.ListUpUnit_ToClass(UnitClassType.CLA_ARCHER);
			break;
		case RuneUIController.UnitSortType.Hunter:
			this.ListUpUnit_ToClass(UnitClassType.CLA_HUNTER);
			break;
		case RuneUIController.UnitSortType.Priest:
			this.ListUpUnit_ToClass(UnitClassType.CLA_PRIEST);
			break;
		case RuneUIController.UnitSortType.Wizard:
			this.ListUpUnit_ToClass(UnitClassType.CLA_WIZARD);
			break;
		case RuneUIController.UnitSortType.Paladin:
			this.ListUpUnit_ToClass(UnitClassType.CLA_PALADIN);
			break;
		}
		// Each sort below is a bubble sort that exchanges neighbours only on a strict comparison,
		// so equal entries keep their order and the sort applied last takes priority. The final
		// order is party members first, then grade high to low, level high to low, class enum
		// ascending and name in descending string order. Reordering these calls changes which key
		// wins.
		this.SortUnit_ToName();
		this.SortUnit_ToClass();
		this.SortUnit_ToLevel();
		this.SortUnit_ToGrade();
		this.SortUnit_ToJoin();
		this.SetUnitViews();
	}

	public bool HasSelectedUnitView()
	{
		return this._selectedUnitView != null;
	}

	/// <summary>
	/// Rebuilds the unit rows from _sortedUnitDefinitionList, reusing pooled rows by index. With
	/// zero units it hides the list, shows the no-unit object and clears the selection.
	/// </summary>
	private void SetUnitViews()
	{
		int count = this._sortedUnitDefinitionList.Count;
		this._unitViews.Clear();
		if (count == 0)
		{
			this._unitScrollArea.gameObject.SetActive(false);
			this._selectedUnitView = null;
			this._noUnit.SetActive(true);
		}
		else
		{
			this._noUnit.SetActive(false);
			this._unitScrollArea.gameObject.SetActive(true);
			tk2dUIToggleButton[] toggleButtons = new tk2dUIToggleButton[count];
			for (int i = 0; i < count; i++)
			{
				tk2dUILayout row;
				// A row is grabbed from the pool only when the container has no row at index i
				// yet; existing rows are reinitialised in place.
				if (this._unitScrollArea.ContentLayoutContainer.layoutItems.Count <= i)
				{
					row = ResourceManager.Shared.GrabPoolObject(RuneUIController.kRUNE_UNIT_UI_POOL_KEY).GetComponent<tk2dUILayout>();
					this._unitScrollArea.ContentLayoutContainer.AddLayout(row, tk2dUILayoutItem.AddPartyItem(0f));
					row.transform.SetLocalZ(0f);
				}
				else
				{
					row = this._unitScrollArea.ContentLayoutContainer.layoutItems[i].layout;
				}
				Rune_UnitView unitView = row.GetComponent<Rune_UnitView>();
				unitView.Init(this, this._sortedUnitDefinitionList[i]);
				this._unitViews.Add(unitView);
				toggleButtons[i] = unitView.GetComponent<tk2dUIToggleButton>();
			}
			// Row pitch is the first row's layout height plus a 3-unit gap; for example a 100-high
			// row gives a pitch of 103, which RepositionUnitView and FindUnit use.
			this._kUnitViewYSize = (this._unitViews[0].GetComponent<tk2dUILayout>().GetMaxBounds() - this._unitViews[0].GetComponent<tk2dUILayout>().GetMinBounds()).y + 3f;
			// Surplus rows left over from a longer previous list are removed from the end and
			// returned to the pool.
			for (int j = this._unitScrollArea.ContentLayoutContainer.layoutItems.Count - 1; j >= count; j--)
			{
				tk2dUILayout row = this._unitScrollArea.ContentLayoutContainer.layoutItems[j].layout;
				this._unitScrollArea.ContentLayoutContainer.RemoveLayout(row);
				row.gameObject.ReleasePoolItem();
			}
			this.RepositionUnitView();
			this._unitScrollArea.scrollBar.Value = 0f;
			// After a rebuild the first unit is selected, both in the toggle group and as
			// _selectedUnitView.
			this._unitViewToggleGroup.AddNewToggleButtons(toggleButtons);
			this._unitViewToggleGroup.SelectedIndex = 0;
			this._selectedUnitView = this._unitViews[0];
		}
		// Marks are reapplied because the rows may now hold different units.
		this.UpdatePartyMemberMarked();
	}

	public List<BattleUnitDefinition> MarkedUnitList
	{
		get
		{
			return this.markedUnitList;
		}
		set
		{
			this.markedUnitList = value;
			this.UpdatePartyMemberMarked();
		}
	}

	/// <summary>
	/// Clears every row's mark, then marks the rows whose unit is in markedUnitList; a null list
	/// leaves all rows unmarked.
	/// </summary>
	public void UpdatePartyMemberMarked()
	{
		foreach (Rune_UnitView rune_UnitView in this._unitViews)
		{
			rune_UnitView.Marked = false;
			if (this.markedUnitList != null && this.markedUnitList.Contains(rune_UnitView.Def))
			{
				rune_UnitView.Marked = true;
			}
		}
	}

	/// <summary>
	/// Comparison for the rune list. When the types differ, an ULTIMATE rune sorts after the other
	/// rune. Within one type, ids containing the wind cleave text come first and the rest follow
	/// string CompareTo order.
	/// </summary>
	private int SimpleSort(PassiveSkillDefinition a, PassiveSkillDefinition b)
	{
		if (a.Type != b.Type)
		{
			if (a.Type == PassiveSkillDefinition.ETYPE.ULTIMATE)
			{
				return 1;
			}
			return -1;
		}
		else
		{
			if (a.Id.Contains(RuneUIController._kWIND_CLEAVE) && !b.Id.Contains(RuneUIController._kWIND_CLEAVE))
			{
				return -1;
			}
			if (!a.Id.Contains(RuneUIController._kWIND_CLEAVE) && b.Id.Contains(RuneUIController._kWIND_CLEAVE))
			{
				return 1;
			}
			return a.Id.CompareTo(b.Id);
		}
	}

	/// <summary>
	/// Rebuilds the rune rows for one class in three passes over the sorted definitions. The passes
	/// add owned normal runes first, then owned ultimate runes, then the runes FindValidPassive
	/// reports as not owned.
	/// </summary>
	private void SortAndSetRuneView()
	{
		// On the All tab with no selected unit there is no class to list, so the rune rows are
		// left as they are.
		if (this._unitSortType == RuneUIController.UnitSortType.All && this._selectedUnitView == null)
		{
			return;
		}
		if (this._selectedUnitView != null)
		{
			this._listUpClassType = this._selectedUnitView.Def.character.battleClass.unitClassType;
		}
		else
		{
			// With no selected unit the class comes from the tab, for example Archer gives
			// "CLA_ARCHER"; if no such UnitClassType exists, the previous class is kept.
			string name = string.Format("CLA_{0}", this._unitSortType.ToString().ToUpper());
			if (Enum.IsDefined(typeof(UnitClassType), name))
			{
				this._listUpClassType = (UnitClassType)Enum.Parse(typeof(UnitClassType), name);
			}
		}
		// Strips the four-character prefix and lowercases it, for example CLA_HUNTER becomes
		// "hunter", to match PassiveSkillDefinition.Class.
		string sourceTag = this._listUpClassType.ToString().Remove(0, 4).ToLower();
		int rowCount = 0;
		this._runeViews.Clear();
		List<PassiveSkillDefinition> list = new List<PassiveSkillDefinition>(LocalDatabase.Shared.GetDefinitions<PassiveSkillDefinition>());
		list.Sort(new Comparison<PassiveSkillDefinition>(this.SimpleSort));
		// The shared search data is reset before each pass so that each pass starts its
		// AlreadyChecked lookups from scratch.
		PassiveSkillDefinition.InitSearchingData();
		foreach (PassiveSkillDefinition passive in list)
		{
			if (passive.Class == sourceTag)
			{
				if (!PassiveSkillDefinition.AlreadyChecked(passive.Id))
				{
					PassiveSkillDefinition def = null;
					bool isOwn = false;
					// FindValidPassive fills def and isOwn by reference; when def stays null the
					// rune gets no row.
					PassiveSkillDefinition.FindValidPassive(passive, ref def, ref isOwn);
					if (def != null)
					{
						if (isOwn && passive.Type == PassiveSkillDefinition.ETYPE.NORMAL)
						{
							tk2dUILayout row;
							// Pooled rows are reused by position. A row is grabbed from the pool
							// only when the container has fewer than rowCount+1 rows, and surplus rows
							// are returned to the pool after all three passes.
							if (this._runeScrollArea.ContentLayoutContainer.layoutItems.Count <= rowCount)
							{
								row = ResourceManager.Shared.GrabPoolObject(RuneUIController.kRUNE_ITEM_UI_POOL_KEY).GetComponent<tk2dUILayout>();
								this._runeScrollArea.ContentLayoutContainer.AddLayout(row, tk2dUILayoutItem.AddPartyItem(0f));
								row.transform.SetLocalZ(0f);
							}
							else
							{
								row = this._runeScrollArea.ContentLayoutContainer.layoutItems[rowCount].layout;
							}
							Rune_ItemView runeView = row.GetComponent<Rune_ItemView>();
							runeView.Init(this, def, isOwn);
							this._runeViews.Add(runeView);
							rowCount++;
						}
					}
				}
			}
		}
		// Second pass: owned ultimate runes follow the owned normal ones, continuing from the same
		// rowCount.
		PassiveSkillDefinition.InitSearchingData();
		foreach (PassiveSkillDefinition passive in list)
		{
			if (passive.Class == sourceTag)
			{
				if (!PassiveSkillDefinition.AlreadyChecked(passive.Id))
				{
					PassiveSkillDefinition def = null;
					bool isOwn = false;
					PassiveSkillDefinition.FindValidPassive(passive, ref def, ref isOwn);
					if (def != null)
					{
						if (isOwn && passive.Type == PassiveSkillDefinition.ETYPE.ULTIMATE)
						{
							tk2dUILayout row;
							if (this._runeScrollArea.ContentLayoutContainer.layoutItems.Count <= rowCount)
							{
								row = ResourceManager.Shared.GrabPoolObject(RuneUIController.kRUNE_ITEM_UI_POOL_KEY).GetComponent<tk2dUILayout>();
								this._runeScrollArea.ContentLayoutContainer.AddLayout(row, tk2dUILayoutItem.AddPartyItem(0f));
								row.transform.SetLocalZ(0f);
							}
							else
							{
								row = this._runeScrollArea.ContentLayoutContainer.layoutItems[rowCount].layout;
							}
							Rune_ItemView runeView = row.GetComponent<Rune_ItemView>();
							runeView.Init(this, def, isOwn);
							this._runeViews.Add(runeView);
							rowCount++;
						}
					}
				}
			}
		}
		// Third pass: runes not owned, of either type, go last.
		PassiveSkillDefinition.InitSearchingData();
		foreach (PassiveSkillDefinition passive in list)
		{
			if (passive.Class == sourceTag)
			{
				if (!PassiveSkillDefinition.AlreadyChecked(passive.Id))
				{
					PassiveSkillDefinition def = null;
					bool isOwn = false;
					PassiveSkillDefinition.FindValidPassive(passive, ref def, ref isOwn);
					if (def != null)
					{
						if (!isOwn)
						{
							tk2dUILayout row;
							if (this._runeScrollArea.ContentLayoutContainer.layoutItems.Count <= rowCount)
							{
								row = ResourceManager.Shared.GrabPoolObject(RuneUIController.kRUNE_ITEM_UI_POOL_KEY).GetComponent<tk2dUILayout>();
								this._runeScrollArea.ContentLayoutContainer.AddLayout(row, tk2dUILayoutItem.AddPartyItem(0f));
								row.transform.SetLocalZ(0f);
							}
							else
							{
								row = this._runeScrollArea.ContentLayoutContainer.layoutItems[rowCount].layout;
							}
							Rune_ItemView runeView = row.GetComponent<Rune_ItemView>();
							runeView.Init(this, def, isOwn);
							this._runeViews.Add(runeView);
							rowCount++;
						}
					}
				}
			}
		}
		// Header text: the localized format is filled with the class name and followed by a space
		// and the count from GetAllHeroes.
		this._heroNum.text = string.Concat(new string[]
		{
			string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_HAVE_HEROES"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_" + sourceTag.ToUpper())),
			" ",
			this.GetAllHeroes(this._listUpClassType).ToString()
		});
		// Rune row pitch is the first rune row's height plus 3, as for unit rows.
		this._kRuneViewYSize = (this._runeViews[0].GetComponent<tk2dUILayout>().GetMaxBounds() - this._runeViews[0].GetComponent<tk2dUILayout>().GetMinBounds()).y + 3f;
		// Removes rows from the end down to rowCount, so the indices still to be visited stay valid
		// while removing.
		for (int i = this._runeScrollArea.ContentLayoutContainer.layoutItems.Count - 1; i >= rowCount; i--)
		{
			tk2dUILayout row = this._runeScrollArea.ContentLayoutContainer.layoutItems[i].layout;
			this._runeScrollArea.ContentLayoutContainer.RemoveLayout(row);
			row.gameObject.ReleasePoolItem();
		}
		// Lays the rows out flat at their pitch positions and scrolls back to the top.
		this.RepositionRuneView();
		this._runeScrollArea.scrollBar.Value = 0f;
		this.UpdateNew();
	}

	/// <summary>
	/// Lists only units above grade 2; ListUpUnit_ToClass applies the same grade rule and also
	/// requires a class match.
	/// </summary>
	private void ListUpUnit_ToAll()
	{
		this._sortedUnitDefinitionList.Clear();
		int count = PlayerInfo.Shared.ownUnits.Count;
		for (int i = 0; i < count; i++)
		{
			if (PlayerInfo.Shared.ownUnits[i].character.grade > 2)
			{
				this._sortedUnitDefinitionList.Add(PlayerInfo.Shared.ownUnits[i]);
			}
		}
	}

	private void ListUpUnit_ToClass(UnitClassType type)
	{
		this._sortedUnitDefinitionList.Clear();
		int count = PlayerInfo.Shared.ownUnits.Count;
		for (int i = 0; i < count; i++)
		{
			if (PlayerInfo.Shared.ownUnits[i].character.grade > 2 && PlayerInfo.Shared.ownUnits[i].character.battleClass.unitClassType == type)
			{
				this._sortedUnitDefinitionList.Add(PlayerInfo.Shared.ownUnits[i]);
			}
		}
	}

	/// <summary>
	/// Moves lower class enum values toward the front.
	/// </summary>
	private void SortUnit_ToClass()
	{
		for (int i = this._sortedUnitDefinitionList.Count - 1; i >= 0; i--)
		{
			for (int j = this._sortedUnitDefinitionList.Count - 1; j > 0; j--)
			{
				if (this._sortedUnitDefinitionList[j].character.battleClass.unitClassType < this._sortedUnitDefinitionList[j - 1].character.battleClass.unitClassType)
				{
					this._sortedUnitDefinitionList.SwapList(j, j - 1);
				}
			}
		}
	}

	/// <summary>
	/// Moves higher grades toward the front.
	/// </summary>
	private void SortUnit_ToGrade()
	{
		for (int i = this._sortedUnitDefinitionList.Count - 1; i >= 0; i--)
		{
			for (int j = this._sortedUnitDefinitionList.Count - 1; j > 0; j--)
			{
				if (this._sortedUnitDefinitionList[j].character.grade > this._sortedUnitDefinitionList[j - 1].character.grade)
				{
					this._sortedUnitDefinitionList.SwapList(j, j - 1);
				}
			}
		}
	}

	/// <summary>
	/// Swaps when the later name compares greater, so the names end up in descending order.
	/// </summary>
	private void SortUnit_ToName()
	{
		for (int i = this._sortedUnitDefinitionList.Count - 1; i >= 0; i--)
		{
			for (int j = this._sortedUnitDefinitionList.Count - 1; j > 0; j--)
			{
				if (string.Compare(this._sortedUnitDefinitionList[j].character.GetUnitName(), this._sortedUnitDefinitionList[j - 1].character.GetUnitName()) > 0)
				{
					this._sortedUnitDefinitionList.SwapList(j, j - 1);
				}
			}
		}
	}

	/// <summary>
	/// Moves higher levels toward the front.
	/// </summary>
	private void SortUnit_ToLevel()
	{
		for (int i = this._sortedUnitDefinitionList.Count - 1; i >= 0; i--)
		{
			for (int j = this._sortedUnitDefinitionList.Count - 1; j > 0; j--)
			{
				if (this._sortedUnitDefinitionList[j].PlayerUnitExData.level > this._sortedUnitDefinitionList[j - 1].PlayerUnitExData.level)
				{
					this._sortedUnitDefinitionList.SwapList(j, j - 1);
				}
			}
		}
	}

	/// <summary>
	/// Moves party members ahead of non-members and keeps the order within each group.
	/// </summary>
	private void SortUnit_ToJoin()
	{
		for (int i = this._sortedUnitDefinitionList.Count - 1; i >= 0; i--)
		{
			for (int j = this._sortedUnitDefinitionList.Count - 1; j > 0; j--)
			{
				if (PlayerInfo.Shared.party.Contains(this._sortedUnitDefinitionList[j]) && !PlayerInfo.Shared.party.Contains(this._sortedUnitDefinitionList[j - 1]))
				{
					this._sortedUnitDefinitionList.SwapList(j, j - 1);
				}
			}
		}
	}

	private void tk2dEvent_Exit()
	{
		if (GlobalSettingData.Shared.isPointSkillOpen)
		{
			PlayerInfoBar.Shared.OnHeart();
		}
		PopupUIManager.Shared.ListPopOnCache(this);
		RuneUIController._inst = null;
	}

	/// <summary>
	/// Toggles the tapped rune row open or closed and starts the animation that AdvanceTime runs;
	/// taps are ignored while an animation is still running.
	/// </summary>
	public void OnSelectedRune(Rune_ItemView view)
	{
		if (!this.IsFinishedViewMove)
		{
			return;
		}
		// If a different rune is still open, it is closed at once, the rows are laid out flat and
		// the list scrolls to that rune's row. For example, 10 rows with pitch 100 and a 400
		// visible area give a range of 600: row 3 scrolls to 300/600 = 0.5, and the last row
		// scrolls to the full range, 1.
		if (this._selectedRuneView != null && this._selectedRuneView != view && this._selectedRuneView.IsOn)
		{
			this._selectedRuneView.IsOnDirect = false;
			this.RepositionRuneView();
			this._runeScrollArea.ContentLength = (float)this._runeViews.Count * this._kRuneViewYSize;
			int selectedIndex = this._runeViews.IndexOf(this._selectedRuneView);
			float scrollRange = this._runeScrollArea.ContentLength - this._runeScrollArea.VisibleAreaLength;
			float scrollOffset = (this._runeViews.Count != selectedIndex + 1) ? (this._kRuneViewYSize * (float)selectedIndex) : scrollRange;
			this._runeScrollArea.scrollBar.Value = scrollOffset / scrollRange;
		}
		this.IsFinishedViewMove = false;
		this._time = 0f;
		// When the tap closes the open rune, _selectedRuneView stays set so that AdvanceTime can
		// animate the rows back before clearing it.
		view.IsOn = !view.IsOn;
		if (view.IsOn)
		{
			this._selectedRuneView = view;
		}
	}

	/// <summary>
	/// Closes any open rune, rebuilds the unit list for the tab (which selects its first unit),
	/// then rebuilds the rune list for that unit's class.
	/// </summary>
	private void OnToggleTabbar(tk2dUIToggleButtonGroup group)
	{
		if (this._selectedRuneView != null && this._selectedRuneView.IsOn)
		{
			this._selectedRuneView.IsOnDirect = false;
		}
		RuneUIController.UnitSortType type = (RuneUIController.UnitSortType)group.SelectedIndex;
		this.SortAndSetUnitViews(type);
		this.SortAndSetRuneView();
	}

	/// <summary>
	/// The rune list is rebuilt only when the new unit's class differs from the listed class, so
	/// picking another unit of the same class keeps the rune rows and any open rune.
	/// </summary>
	public void OnSelectUnit(Rune_UnitView view)
	{
		this._selectedUnitView = view;
		if (this._selectedUnitView.Def.character.battleClass.unitClassType != this._listUpClassType)
		{
			if (this._selectedRuneView != null && this._selectedRuneView.IsOn)
			{
				this._selectedRuneView.IsOnDirect = false;
			}
			this.SortAndSetRuneView();
		}
	}

	/// <summary>
	/// The guards run in order: a rune is selected, the unit suits it (HasValidHero shows an error
	/// popup otherwise) and no animation is running. Point mode then hands off to PointConfirmUI;
	/// otherwise OnLearn runs.
	/// </summary>
	public void OnLearnSkill()
	{
		if (this._selectedRuneView == null)
		{
			return;
		}
		if (!this.HasValidHero())
		{
			return;
		}
		if (!this.IsFinishedViewMove)
		{
			return;
		}
		if (GlobalSettingData.Shared.isPointSkillOpen)
		{
			this.OnPointLearn();
		}
		else
		{
			this.OnLearn(false);
		}
	}

	/// <summary>
	/// One-shot callback: it is invoked once after a learn request and then cleared.
	/// </summary>
	public VoidDelegate OnRequestSetRune { get; set; }

	/// <summary>
	/// Point learning skips the local cost check. A unit with no normal passive key learns at once;
	/// otherwise the player must confirm through a popup first.
	/// </summary>
	public void OnLearn(bool ispoint = false)
	{
		if (!ispoint && !this.CheckCost())
		{
			return;
		}
		if (string.IsNullOrEmpty(this._selectedUnitView.Def.normalPassiveKey))
		{
			this.NetRequestLearnSkill(ispoint);
		}
		else
		{
			PassiveSkillDefinition definition = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(this._selectedUnitView.Def.normalPassiveKey);
			// When the current passive's level equals FindMaxLevel plus one, a max-level warning
			// replaces the plain confirmation; only OK sends the request.
			if (definition.Level == PassiveSkillDefinition.FindMaxLevel(definition) + 1)
			{
				MaxLevelSkillWarning warningPopup = PopupUIManager.Shared.CreatePopup(PopupType.MaxLevelSkillWarning, true).GetComponent<MaxLevelSkillWarning>();
				warningPopup.Set(definition);
				warningPopup.OnClose = delegate(Popup p, PopupResult result)
				{
					switch (result)
					{
					case PopupResult.OK:
						this.NetRequestLearnSkill(ispoint);
						break;
					case PopupResult.CANCEL:
						break;
					}
				};
			}
			else
			{
				SimpleMessageBoxPopup confirmPopup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
				confirmPopup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_CONFIRM_TITLE");
				confirmPopup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_CONFIRM_DESC");
				confirmPopup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
				confirmPopup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");
				confirmPopup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
				// This handler exits the message box itself before acting on the result.
				confirmPopup.OnClose += delegate(Popup p, PopupResult result)
				{
					p.Exit();
					switch (result)
					{
					case PopupResult.OK:
						this.NetRequestLearnSkill(ispoint);
						break;
					case PopupResult.CANCEL:
						break;
					}
				};
			}
		}
	}

	private void OnPointLearn()
	{
		PointConfirmUI component = PopupUIManager.Shared.CreatePopup(PopupType.PointConfirmUI, false).GetComponent<PointConfirmUI>();
		component.SetSkillLayer(this, this._selectedRuneView);
	}

	/// <summary>
	/// Sends set_playerrune with the unit key and rune id, plus a point flag in point mode. The
	/// rune is captured now, while the unit is read from _selectedUnitView when the response
	/// arrives.
	/// </summary>
	private void NetRequestLearnSkill(bool ispoint = false)
	{
		PassiveSkillDefinition rune = this._selectedRuneView.Def;
		Hashtable playerIdParam = NetHelper.PlayerIdParam;
		playerIdParam["charid"] = this._selectedUnitView.Def.key;
		playerIdParam["runeid"] = this._selectedRuneView.Def.Id;
		if (ispoint)
		{
			playerIdParam["point"] = true;
		}
		NetCommunicator.NewRequest("set_playerrune", playerIdParam, "set_playerrune", null, delegate(NetCommunicator.Response res)
		{
			PlayerInfo.Shared.UpdateUnit();
			foreach (Rune_UnitView rune_UnitView in this._unitViews)
			{
				rune_UnitView.DataRefresh();
			}
			LobbyUIManager.Shared.ShowLearnSkillEffect(this._selectedUnitView.Def, rune);
		}).Call(true);
		// Tracking updates and OnRequestSetRune run right after Call, outside the response
		// callback.
		PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[]
		{
			PlayerTrackingType.QUEST,
			PlayerTrackingType.SET_RUNE,
			PlayerTrackingType.USE_RESOURCES
		});
		if (this.OnRequestSetRune != null)
		{
			this.OnRequestSetRune();
			this.OnRequestSetRune = null;
		}
	}

	/// <summary>
	/// Tutorial variant that uses a different endpoint and no cost check, confirmation or point
	/// flag; here OnRequestSetRune fires inside the response callback.
	/// </summary>
	public void OnLearn_ForTuto()
	{
		Hashtable playerIdParam = NetHelper.PlayerIdParam;
		playerIdParam["charid"] = this._selectedUnitView.Def.key;
		playerIdParam["runeid"] = this._selectedRuneView.Def.Id;
		PassiveSkillDefinition rune = this._selectedRuneView.Def;
		NetCommunicator.NewRequest("set_playerrune_tutorial", playerIdParam, "set_playerrune", null, delegate(NetCommunicator.Response res)
		{
			PlayerInfo.Shared.UpdateUnit();
			foreach (Rune_UnitView rune_UnitView in this._unitViews)
			{
				rune_UnitView.DataRefresh();
			}
			LobbyUIManager.Shared.ShowLearnSkillEffect(this._selectedUnitView.Def, rune);
			if (this.OnRequestSetRune != null)
			{
				this.OnRequestSetRune();
				this.OnRequestSetRune = null;
			}
		}).Call(true);
		PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[]
		{
			PlayerTrackingType.QUEST,
			PlayerTrackingType.SET_RUNE
		});
	}

	/// <summary>
	/// Counts the hero definitions of the given class whose keyname is in the collection's
	/// UnitIDList. For example, 4 wizard heroes with 2 of them collected returns 2.
	/// </summary>
	private int GetAllHeroes(UnitClassType type)
	{
		List<string> collectedIds = new List<string>();
		collectedIds = CollectionData.Get().UnitIDList;
		BattleCharacterDefinition[] definitions = LocalDatabase.Shared.GetDefinitions<BattleCharacterDefinition>();
		int length = definitions.Length;
		int heroCount = 0;
		for (int i = 0; i < length; i++)
		{
			if (definitions[i].Type == BattleUnitType.HERO)
			{
				heroCount++;
			}
		}
		BattleCharacterDefinition[] heroes = new BattleCharacterDefinition[heroCount];
		int heroIndex = 0;
		for (int j = 0; j < length; j++)
		{
			if (definitions[j].Type == BattleUnitType.HERO)
			{
				heroes[heroIndex++] = definitions[j];
			}
		}
		int collectedCount = 0;
		List<BattleCharacterDefinition> classHeroes = new List<BattleCharacterDefinition>();
		length = heroes.Length;
		for (int k = 0; k < length; k++)
		{
			if (heroes[k].battleClass.unitClassType == type)
			{
				classHeroes.Add(heroes[k]);
				if (collectedIds.Contains(heroes[k].keyname))
				{
					collectedCount++;
				}
			}
		}
		return collectedCount;
	}

	/// <summary>
	/// Checks every honor cost first, then every gold cost with the VIP discount applied; the first
	/// cost that fails returns false.
	/// </summary>
	private bool CheckCost()
	{
		foreach (PassiveSkillDefinition.LearnCost learnCost in this._selectedRuneView.Def.Cost)
		{
			if (learnCost.Type == PassiveSkillDefinition.LearnCost.ETYPE.HONOR && !UserHelper.CheckLocalCost(GoodsType.HONOR, (long)learnCost.Value, null))
			{
				return false;
			}
		}
		float goldRate = 1f;
		object benefit;
		if (VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.SKILL_GOLD_DISCOUNT, out benefit))
		{
			float discount = (float)benefit;
			if (discount > 0f)
			{
				goldRate = 1f - discount;
			}
		}
		foreach (PassiveSkillDefinition.LearnCost learnCost in this._selectedRuneView.Def.Cost)
		{
			if (learnCost.Type == PassiveSkillDefinition.LearnCost.ETYPE.GOLD)
			{
				// For example, 999 gold with a 0.2 discount gives 999 × 0.8 = 799.2, truncated to
				// 799; without a positive discount the rate stays 1.
				long goldCost = (long)((float)learnCost.Value * goldRate);
				if (!UserHelper.CheckLocalCost(GoodsType.GOLD, goldCost, null))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Lowercases the unit's class and removes its first four characters (CLA_PRIEST becomes
	/// "priest"). That name must equal the rune's class and the unit must pass IsAvailableUnit;
	/// otherwise an error popup is shown, with its text chosen by whether the rune is ultimate.
	/// </summary>
	private bool HasValidHero()
	{
		string value = (this._selectedUnitView != null) ? this._selectedUnitView.Def.character.battleClass.unitClassType.ToString().ToLower().Remove(0, 4) : null;
		if (value != null && this._selectedRuneView.Def.Class == value && this.IsAvailableUnit(this._selectedUnitView.Def))
		{
			return true;
		}
		ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_ERROR_TITLE_UNSUITABLE"), TextLocaleDefinition.GetCurrentLocaleText((this._selectedRuneView.Def.Type != PassiveSkillDefinition.ETYPE.ULTIMATE) ? "TEXT_RUNE_ERROR_DESC_3" : "TEXT_RUNE_ERROR_DESC_5"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
		return false;
	}

	/// <summary>
	/// Ultimate runes need grade 5 or higher, other runes grade 3 or higher; a null definition is
	/// never available.
	/// </summary>
	private bool IsAvailableUnit(BattleUnitDefinition def)
	{
		if (def == null)
		{
			return false;
		}
		if (this._selectedRuneView.Def.Type == PassiveSkillDefinition.ETYPE.ULTIMATE)
		{
			return def.character.grade > 4;
		}
		return def.character.grade > 2;
	}

	/// <summary>
	/// Stacks the rows downward by pitch (with 103, rows sit at 0, -103, -206) and sets the content
	/// length to pitch × count.
	/// </summary>
	private void RepositionUnitView()
	{
		int num = 0;
		foreach (Rune_UnitView rune_UnitView in this._unitViews)
		{
			rune_UnitView.transform.SetLocalY(-this._kUnitViewYSize * (float)(num++));
		}
		this._unitScrollArea.ContentLength = this._kUnitViewYSize * (float)this._unitViews.Count;
	}

	/// <summary>
	/// Same layout as RepositionUnitView, applied to the rune rows with the rune pitch.
	/// </summary>
	private void RepositionRuneView()
	{
		int num = 0;
		foreach (Rune_ItemView rune_ItemView in this._runeViews)
		{
			rune_ItemView.transform.SetLocalY(-this._kRuneViewYSize * (float)(num++));
		}
		this._runeScrollArea.ContentLength = this._kRuneViewYSize * (float)this._runeViews.Count;
	}

	/// <summary>
	/// Registers each row pool only if its key is not yet present. Each pool loads its prefab from
	/// Resources, activates items on grab and detaches and deactivates them on release. Pooling is
	/// called with 5 for rune rows and 20 for unit rows.
	/// </summary>
	public static void Pooling(GameObjectPoolManager pool_manager)
	{
		if (!pool_manager.ExistPoolContext(RuneUIController.kRUNE_ITEM_UI_POOL_KEY))
		{
			GameObjectPoolManager.PoolContext itemContext = pool_manager.GetOrNewPoolContext(RuneUIController.kRUNE_ITEM_UI_POOL_KEY, null, null);
			itemContext.ResourceKey = "UI/RuneUI/Rune_ItemView";
			itemContext.UserTag = null;
			itemContext.OnGrabItem += new GameObjectDelegate(RuneUIController.HandlePool_OnGrabItem);
			itemContext.OnReleaseItem += new GameObjectDelegate(RuneUIController.HandlePool_OnReleaseItem);
			itemContext.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c)
			{
				GameObject go = UnityEngine.Object.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
				return go;
			};
			itemContext.Pooling(5);
		}
		if (!pool_manager.ExistPoolContext(RuneUIController.kRUNE_UNIT_UI_POOL_KEY))
		{
			GameObjectPoolManager.PoolContext unitContext = pool_manager.GetOrNewPoolContext(RuneUIController.kRUNE_UNIT_UI_POOL_KEY, null, null);
			unitContext.ResourceKey = "UI/RuneUI/Rune_UnitView";
			unitContext.UserTag = null;
			unitContext.OnGrabItem += new GameObjectDelegate(RuneUIController.HandlePool_OnGrabItem);
			unitContext.OnReleaseItem += new GameObjectDelegate(RuneUIController.HandlePool_OnReleaseItem);
			unitContext.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c)
			{
				GameObject go = UnityEngine.Object.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
				return go;
			};
			unitContext.Pooling(20);
		}
	}

	private static void HandlePool_OnReleaseItem(GameObject go)
	{
		go.transform.parent = null;
		go.SetActive(false);
	}

	private static void HandlePool_OnGrabItem(GameObject go)
	{
		go.SetActive(true);
	}

	/// <summary>
	/// False while a rune row's open or close animation is running.
	/// </summary>
	private bool IsFinishedViewMove { get; set; }

	/// <summary>
	/// Steps each rune row's own timing, then one step of the open or close animation. _time grows
	/// by twice the smoothed frame time and jumps to 1 once it reaches 0.6. Each step lerps from
	/// the current value toward the target with _time as the factor, so the motion eases out. At
	/// about 60 frames per second _time gains about 0.033 per frame, so the animation ends after
	/// roughly 18 frames.
	/// </summary>
	public void AdvanceTime(float delta)
	{
		foreach (Rune_ItemView rune_ItemView in this._runeViews)
		{
			rune_ItemView.AdvanceTime(Time.smoothDeltaTime);
		}
		if (this.IsFinishedViewMove || this._selectedRuneView == null)
		{
			return;
		}
		this._time += Time.smoothDeltaTime * 2f;
		this._time = ((this._time >= 0.6f) ? 1f : this._time);
		int selectedIndex = this._runeViews.IndexOf(this._selectedRuneView);
		// Opening pushes every row below the selected one down by an extra 192 and grows the
		// content length by 192 to make room.
		if (this._selectedRuneView.IsOn)
		{
			for (int i = selectedIndex + 1; i < this._runeViews.Count; i++)
			{
				this._runeViews[i].transform.SetLocalY(Mathf.Lerp(this._runeViews[i].transform.localPosition.y, -this._kRuneViewYSize * (float)i - 192f, this._time));
			}
			this._runeScrollArea.ContentLength = Mathf.Lerp(this._runeScrollArea.ContentLength, (float)this._runeViews.Count * this._kRuneViewYSize + 192f, this._time);
			// Scrolls only when the content is longer than the visible area, so the range used as
			// divisor is positive.
			if (this._runeScrollArea.ContentLength > this._runeScrollArea.VisibleAreaLength)
			{
				float scrollRange = this._runeScrollArea.ContentLength - this._runeScrollArea.VisibleAreaLength;
				float scrollOffset = (this._runeViews.Count != selectedIndex + 1) ? (this._kRuneViewYSize * (float)selectedIndex) : scrollRange;
				this._runeScrollArea.scrollBar.Value = Mathf.Lerp(this._runeScrollArea.scrollBar.Value, scrollOffset / scrollRange, this._time);
			}
			if (this._time >= 1f)
			{
				this.IsFinishedViewMove = true;
			}
		}
		else
		{
			// Closing returns the rows below to their pitch positions; when it ends the selection
			// is cleared.
			for (int j = selectedIndex + 1; j < this._runeViews.Count; j++)
			{
				this._runeViews[j].transform.SetLocalY(Mathf.Lerp(this._runeViews[j].transform.localPosition.y, -this._kRuneViewYSize * (float)j, this._time));
			}
			this._runeScrollArea.ContentLength = Mathf.Lerp(this._runeScrollArea.ContentLength, (float)this._runeViews.Count * this._kRuneViewYSize, this._time);
			if (this._time >= 1f)
			{
				this.IsFinishedViewMove = true;
				this._selectedRuneView = null;
			}
		}
	}

	private void Update()
	{
		this.AdvanceTime(Time.deltaTime);
	}

	/// <summary>
	/// Looks for def among the current rows by index. On a match it scrolls that row to the top
	/// (the last row scrolls to the end) and makes it the selected toggle and unit; with no match
	/// nothing changes.
	/// </summary>
	public void FindUnit(BattleUnitDefinition def)
	{
		int count = this._sortedUnitDefinitionList.Count;
		for (int i = 0; i < count; i++)
		{
			tk2dUILayout row = this._unitScrollArea.ContentLayoutContainer.layoutItems[i].layout;
			Rune_UnitView unitView = row.GetComponent<Rune_UnitView>();
			if (unitView.Def == def)
			{
				float scrollRange = this._unitScrollArea.ContentLength - this._unitScrollArea.VisibleAreaLength;
				float scrollOffset = (this._unitViews.Count != i + 1) ? (this._kUnitViewYSize * (float)i) : scrollRange;
				this._unitScrollArea.scrollBar.Value = scrollOffset / scrollRange;
				this._unitViewToggleGroup.SelectedIndex = i;
				this._selectedUnitView = unitView;
				break;
			}
		}
	}

	/// <summary>
	/// Scrolls to the first row whose view matches the grade, using the row's fraction of the list;
	/// for example row 5 of 20 gives 0.25.
	/// </summary>
	public void FindTutorialUnit_Grade(int grade)
	{
		int count = this._sortedUnitDefinitionList.Count;
		for (int i = 0; i < count; i++)
		{
			tk2dUILayout row = this._unitScrollArea.ContentLayoutContainer.layoutItems[i].layout;
			Rune_UnitView unitView = row.GetComponent<Rune_UnitView>();
			if (unitView.FindTutorialBattleUnit_Grade(grade))
			{
				this._unitScrollArea.scrollBar.Value = (float)i / (float)count;
				break;
			}
		}
	}

	/// <summary>
	/// Same as FindTutorialUnit_Grade, but matches the row by unit key.
	/// </summary>
	public void FindTutorialUnit_Key(string key)
	{
		int count = this._sortedUnitDefinitionList.Count;
		for (int i = 0; i < count; i++)
		{
			tk2dUILayout row = this._unitScrollArea.ContentLayoutContainer.layoutItems[i].layout;
			Rune_UnitView unitView = row.GetComponent<Rune_UnitView>();
			if (unitView.FindTutorialBattleUnit_Key(key))
			{
				this._unitScrollArea.scrollBar.Value = (float)i / (float)count;
				break;
			}
		}
	}

	/// <summary>
	/// Acts only if at least one rune row exists.
	/// </summary>
	public void FindTutorialRune_FirstRune()
	{
		if (this._runeScrollArea.ContentLayoutContainer.layoutItems.Count > 0)
		{
			tk2dUILayout row = this._runeScrollArea.ContentLayoutContainer.layoutItems[0].layout;
			Rune_ItemView runeView = row.GetComponent<Rune_ItemView>();
			runeView.OnTutorialRune();
		}
	}

	/// <summary>
	/// Acts on the first rune row whose id matches.
	/// </summary>
	public void FindTutorialRune_ID(string runeID)
	{
		foreach (Rune_ItemView rune_ItemView in this._runeViews)
		{
			if (rune_ItemView.Def.Id == runeID)
			{
				rune_ItemView.OnTutorialRune();
				break;
			}
		}
	}

	/// <summary>
	/// Refreshes the new-item marker on every tab; the overload below refreshes one tab by index.
	/// </summary>
	public void UpdateNew()
	{
		RuneNewChecker[] newTabs = this._newTabs;
		for (int i = 0; i < newTabs.Length; i++)
		{
			newTabs[i].CheckNew();
		}
	}

	public void UpdateNew(int index)
	{
		this._newTabs[index].CheckNew();
	}

	[SerializeField]
	private tk2dTextMesh _heroNum;

	[SerializeField]
	private tk2dUIToggleButtonGroup _tabbar;

	[SerializeField]
	private tk2dUIScrollableArea _unitScrollArea;

	[SerializeField]
	private tk2dUIToggleButtonGroup _unitViewToggleGroup;

	[SerializeField]
	private tk2dUIScrollableArea _runeScrollArea;

	[SerializeField]
	private GameObject _noUnit;

	/// <summary>
	/// The current tab filter; SortAndSetRuneView falls back to it when no unit is selected.
	/// </summary>
	private RuneUIController.UnitSortType _unitSortType;

	private float _kRuneViewYSize;

	private float _kUnitViewYSize;

	private static RuneUIController _inst;

	/// <summary>
	/// The selected unit row; it is null after a rebuild that finds no units.
	/// </summary>
	private Rune_UnitView _selectedUnitView;

	private List<BattleUnitDefinition> markedUnitList;

	/// <summary>
	/// The class whose runes are currently listed; OnSelectUnit compares against it to skip
	/// needless rebuilds.
	/// </summary>
	private UnitClassType _listUpClassType;

	/// <summary>
	/// The rune row being opened, open or closing; it is cleared once a close animation ends.
	/// </summary>
	private Rune_ItemView _selectedRuneView;

	/// <summary>
	/// Animation progress, reset to 0 on each accepted tap and ending at 1.
	/// </summary>
	private float _time;

	[SerializeField]
	private RuneNewChecker[] _newTabs;

	/// <summary>
	/// The filtered, sorted units; unit row i shows entry i.
	/// </summary>
	private List<BattleUnitDefinition> _sortedUnitDefinitionList = new List<BattleUnitDefinition>();

	/// <summary>
	/// Rune rows in display order; a row's index is its position in the layout.
	/// </summary>
	private List<Rune_ItemView> _runeViews = new List<Rune_ItemView>();

	private List<Rune_UnitView> _unitViews = new List<Rune_UnitView>();

	/// <summary>
	/// Values after All name the class CLA_ plus the uppercased value; the order must match the tab
	/// bar, because the tab index is cast to this enum.
	/// </summary>
	public enum UnitSortType
	{
		All,
		Warrior,
		Paladin,
		Archer,
		Hunter,
		Wizard,
		Priest
	}
}
