/*
 * Renders one row of the collection scroll list from reusable parts: a summary or class
 * description bar, a section split line, and one of three unit layouts (destiny, hero, adventure).
 * Clear hides every part and zeroes the running height. Each Set call then places its part at the
 * current negative height and adds that part's fixed height, so callers must add parts top to
 * bottom: bar, then split, then units. Unit slots are filled from character definitions, following
 * upgrade chains through LocalDatabase. Each slot is unlocked or locked against the collected key
 * list, and its new badge comes from LocalNewController.
 */
using UnityEngine;

public class CollectionScrollItem : RecycleScrollItem
{
	/// <summary>
	/// Row part heights; the manager sums these same constants when it registers each row's height,
	/// so changing one here changes both the row layout and the total scroll size.
	/// </summary>
	public const float _COLLECTION_DESC_HEIGHT = 38f;
	public const float _COLLECTION_SPLIT_HEIGHT = 111f;
	public const float _COLLECTION_ITEM_HEIGHT = 138f;
	const float kSPLITLINE_HERO_COMMENT_WIDTH = 750f;
	int _index;
	/// <summary>
	/// Set by the manager to the recycled slot's flat row index just before the row is refilled.
	/// </summary>
	public int Index { get { return _index; } set { _index = value; } } // Info ID
	
	public GameObject totalDescBar;
	public MovingText movingTextTotalDesc;
	public tk2dTextMesh txtTotalDesc;
	public GameObject classDescBar;
	public MovingText movingTextClassDesc;
	public tk2dSprite selectedClassType;
	public tk2dTextMesh txtSelectedClassName;
	public GameObject goArrow;
	
	public GameObject splitLine;
	public GameObject splitLineArrowRight;
	public GameObject splitLineArrowLeft;
	public tk2dTextMesh splitLineTitle;
	public tk2dTextMesh splitLineText;
	
	public CollectionLayoutItem destiny;
	public CollectionLayoutItem hero;
	public CollectionLayoutItem adventure;
	
	/// <summary>
	/// Each part is placed at y = -_height plus a fixed offset, then _height grows by that part's
	/// height. For the first destiny row, the bar makes it 38, the split sits at -65 and makes it
	/// 149, and the destiny layout sits at -215 and makes it 287, the same height the manager
	/// registers for that row.
	/// </summary>
	float _height; // current height
	
	
	/// <summary>
	/// Hands the owning manager to every unit slot of all three layouts; the manager calls this
	/// once for each pooled row it creates.
	/// </summary>
	public void SetOwner( CollectionUIManager owner )
	{
		foreach( var item in destiny.collectionUnits ) {
			item.SetOwner(owner);
		}
		foreach( var item in adventure.collectionUnits ) {
			item.SetOwner(owner);
		}
		foreach( var item in hero.collectionUnits ) {
			item.SetOwner(owner);
		}
	}
	
	/// <summary>
	/// Advances both scrolling texts by the frame time; either one may be unassigned.
	/// </summary>
	void Update()
	{
		if( movingTextClassDesc != null ) {
			movingTextClassDesc.AdvanceTime(Time.deltaTime);
		}
		if( movingTextTotalDesc != null ) {
			movingTextTotalDesc.AdvanceTime(Time.deltaTime);
		}
	}
	
	/// <summary>
	/// Must run before any Set call on a recycled row; otherwise parts from its previous contents
	/// stay visible and the heights keep accumulating.
	/// </summary>
	public void Clear()
	{
		totalDescBar.SetActive(false);
		classDescBar.SetActive(false);
		splitLine.SetActive(false);
		
		destiny.gameObject.SetActive(false);
		adventure.gameObject.SetActive(false);
		hero.gameObject.SetActive(false);
		
		_height = 0f;
	}
	
	public void SetDescBarAll()
	{
		totalDescBar.SetActive(true);
		classDescBar.SetActive(false);
		txtTotalDesc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_COLLECTION_CAT_TIP"), GlobalSettingData.Shared.MaxLevelRewardNum.ToString());
		
		_height += _COLLECTION_DESC_HEIGHT;
	}
	
	/// <summary>
	/// Shows the class bar in place of the summary bar; a class value outside the six cases keeps
	/// the previous texts.
	/// </summary>
	public void SetDescBarClass( UnitClassType type )
	{
		totalDescBar.SetActive(false);
		classDescBar.SetActive(true);
		_height += _COLLECTION_DESC_HEIGHT;
		
		switch( type )
		{
		case UnitClassType.CLA_ARCHER :
			txtSelectedClassName.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_ARCHER");
			movingTextClassDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_ARCHER_DESC");
			break;
		case UnitClassType.CLA_HUNTER :
			txtSelectedClassName.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_HUNTER");
			movingTextClassDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_HUNTER_DESC");
			break;
		case UnitClassType.CLA_PALADIN :
			txtSelectedClassName.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_PALADIN");
			movingTextClassDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_PALADIN_DESC");
			break;
		case UnitClassType.CLA_PRIEST :
			txtSelectedClassName.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_PRIEST");
			movingTextClassDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_PRIEST_DESC");
			break;
		case UnitClassType.CLA_WARRIOR :
			txtSelectedClassName.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_WARRIOR");
			movingTextClassDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_WARRIOR_DESC");
			break;
		case UnitClassType.CLA_WIZARD :
			txtSelectedClassName.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_WIZARD");
			movingTextClassDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_WIZARD_DESC");
			break;
		}
		
		selectedClassType.ChangeClassLabelByClass(type);
		// Applies the new name before its renderer bounds are measured below.
		txtSelectedClassName.Commit();
		// Arrow centre = name x + name width + arrow half width, so the arrow starts right where
		// the name ends.
		goArrow.SetLocalX(txtSelectedClassName.transform.localPosition.x + txtSelectedClassName.renderer.bounds.size.x + goArrow.renderer.bounds.extents.x);
		// The description gets whatever is left of the 750 width; for example, a 200 wide name and
		// a 30 wide arrow leave 520.
		movingTextClassDesc.Length = kSPLITLINE_HERO_COMMENT_WIDTH - txtSelectedClassName.renderer.bounds.size.x - goArrow.renderer.bounds.size.x;
		// Centres the description so its left edge sits 12 units past the arrow's right edge.
		movingTextClassDesc.transform.SetLocalX(goArrow.transform.localPosition.x + goArrow.renderer.bounds.extents.x + movingTextClassDesc.Length * 0.5f + 12f);
	}
	
	/// <summary>
	/// Title and text arrive as locale keys and are looked up here.
	/// </summary>
	public void SetSplit( string title, string text )
	{
		splitLine.SetActive(true);
		splitLine.transform.SetLocalY(-_height - 27f);
		_height += _COLLECTION_SPLIT_HEIGHT;
		
		splitLineTitle.text = TextLocaleDefinition.GetCurrentLocaleText(title);
		splitLineText.text = TextLocaleDefinition.GetCurrentLocaleText(text);
		// Commit first so the arrows follow the new title width; they sit 24 units outside each
		// end of the title.
		splitLineTitle.Commit();
		splitLineArrowLeft.SetLocalX(- splitLineTitle.renderer.bounds.extents.x - 24f);
		splitLineArrowRight.SetLocalX( splitLineTitle.renderer.bounds.extents.x + 24f);
	}
	
	/// <summary>
	/// Shows up to six consecutive units of unitDefList, starting at startIndex; the adventure
	/// layout must hold at least six slots.
	/// </summary>
	public void SetAdventureUnit( System.Collections.Generic.List<BattleCharacterDefinition> unitDefList, int startIndex, System.Collections.Generic.List<string> collectedUnitIDList )
	{
		adventure.gameObject.SetActive(true);
		adventure.transform.SetLocalY(-_height - 66f);
		_height += _COLLECTION_ITEM_HEIGHT;
		
		// End index = min(list count, startIndex + 6); for example, 7 units with startIndex 6 fill
		// one slot.
		int count = (unitDefList.Count < startIndex + 6) ? unitDefList.Count : startIndex + 6;
		int index = 0;
		for( int i = startIndex ; i < count ; ++i ) {
			adventure.collectionUnits[index].gameObject.SetActive(true);
			adventure.collectionUnits[index].Init(unitDefList[i]);
			
			// Collected keys unlock the slot and may show a new badge; others are locked and never
			// badged.
			if( collectedUnitIDList.Contains(adventure.collectionUnits[index].CharDefinition.keyname) ) {
				// get unit
				adventure.collectionUnits[index].Unlock();
				adventure.collectionUnits[index].SetNew( LocalNewController.Shared.IsNew(
					LocalNewController.NewType.Collection, adventure.collectionUnits[index].CharDefinition.keyname));
			}
			else {
				// no get unit
				adventure.collectionUnits[index].Lock(99);
				adventure.collectionUnits[index].SetNew( false );
			}
			
			++index;
		}
		// Hides the leftover slots so a partial last row shows no stale units.
		for( int i = index ; i < 6; ++i ) {
			adventure.collectionUnits[i].gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Shows up to two three-step upgrade chains, with first in slots 0 to 2 and second in slots 3
	/// to 5. Each step comes from the previous definition's upgradeTargetCharacterID.
	/// </summary>
	public void SetHeroUnit( BattleCharacterDefinition first, BattleCharacterDefinition second, System.Collections.Generic.List<string> collectedUnitIDList  )
	{
		hero.gameObject.SetActive(true);
		hero.transform.SetLocalY(-_height - 66f);
		_height += _COLLECTION_ITEM_HEIGHT;
		
		BattleCharacterDefinition[] list = new BattleCharacterDefinition[6];
		if( first != null ) {
			list[0] = first;
			list[1] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(first.upgradeTargetCharacterID);
			list[2] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(list[1].upgradeTargetCharacterID);
		}
		if( second != null ) {
			// The layout's own split line appears only when a second chain exists.
			hero.splitLine.SetActive(true);
			list[3] = second;
			list[4] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(second.upgradeTargetCharacterID);
			list[5] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(list[4].upgradeTargetCharacterID);
		}
		else {
			hero.splitLine.SetActive(false);
		}
		
		int count = second == null ? 3 : 6;
		int index = 0;
		for( int i = 0 ; i < count ; ++i ) {
			hero.collectionUnits[index].gameObject.SetActive(true);
			hero.collectionUnits[index].Init(list[i]);
			
			if( collectedUnitIDList.Contains(hero.collectionUnits[i].CharDefinition.keyname) ) {
				// get unit
				hero.collectionUnits[index].Unlock();
				hero.collectionUnits[index].SetNew( LocalNewController.Shared.IsNew(
					LocalNewController.NewType.Collection, hero.collectionUnits[index].CharDefinition.keyname));
			}
			else {
				// no get unit
				hero.collectionUnits[index].Lock(99);
				hero.collectionUnits[index].SetNew( false );
			}
			
			++index;
		}
		for( int i = index ; i < 6; ++i ) {
			hero.collectionUnits[i].gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Fills all six destiny slots with the unit and five successive upgrade targets; no slot is
	/// hidden here.
	/// </summary>
	public void SetDestinyUnit( BattleCharacterDefinition unit, System.Collections.Generic.List<string> collectedUnitIDList  )
	{
		destiny.gameObject.SetActive(true);
		destiny.transform.SetLocalY(-_height - 66f);
		_height += _COLLECTION_ITEM_HEIGHT;
		
		BattleCharacterDefinition[] list = new BattleCharacterDefinition[6];
		if( unit != null ) {
			list[0] = unit;
			list[1] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(unit.upgradeTargetCharacterID);
			list[2] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(list[1].upgradeTargetCharacterID);
			list[3] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(list[2].upgradeTargetCharacterID);
			list[4] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(list[3].upgradeTargetCharacterID);
			list[5] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(list[4].upgradeTargetCharacterID);
		}
		
		for( int i = 0 ; i < 6 ; ++i ) {
			destiny.collectionUnits[i].gameObject.SetActive(true);
			destiny.collectionUnits[i].Init(list[i]);
			
			if( collectedUnitIDList.Contains(destiny.collectionUnits[i].CharDefinition.keyname) ) {
				// get unit
				destiny.collectionUnits[i].Unlock();
				destiny.collectionUnits[i].SetNew( LocalNewController.Shared.IsNew(
					LocalNewController.NewType.Collection, destiny.collectionUnits[i].CharDefinition.keyname));
			}
			else {
				// no get unit
				destiny.collectionUnits[i].Lock(99);
				destiny.collectionUnits[i].SetNew( false );
			}
		}
	}
	
	/// <summary>
	/// Recomputes only the new badges of every slot in all three layouts, hidden ones included,
	/// leaving locks and layout untouched. Slots with no definition or no collected key get no
	/// badge.
	/// </summary>
	public void RefreshNew( System.Collections.Generic.List<string> collectedUnitIDList )
	{
		foreach( var item in destiny.collectionUnits ) {
			if( item.CharDefinition != null && collectedUnitIDList.Contains(item.CharDefinition.keyname) ) {
				item.SetNew( LocalNewController.Shared.IsNew(
					LocalNewController.NewType.Collection, item.CharDefinition.keyname));
			}
			else {
				item.SetNew( false );
			}
		}
		foreach( var item in hero.collectionUnits ) {
			if( item.CharDefinition != null && collectedUnitIDList.Contains(item.CharDefinition.keyname) ) {
				item.SetNew( LocalNewController.Shared.IsNew(
					LocalNewController.NewType.Collection, item.CharDefinition.keyname));
			}
			else {
				item.SetNew( false );
			}
		}
		foreach( var item in adventure.collectionUnits ) {
			if( item.CharDefinition != null && collectedUnitIDList.Contains(item.CharDefinition.keyname) ) {
				item.SetNew( LocalNewController.Shared.IsNew(
					LocalNewController.NewType.Collection, item.CharDefinition.keyname));
			}
			else {
				item.SetNew( false );
			}
		}
	}
}
