/*
 * Keeps the collected-chest counter on the battle HUD and computes grid positions for chest icons.
 * AddItem raises the count and rewrites the label, and the position helpers lay icons out five to
 * a row.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BattleScoredChestUI : MonoBehaviour
{

	public Transform		TmRoot		{ get { return this.transform; } }

	void Awake()
	{

	}

	void Start()
	{
		BattleController.Shared.OnAdvanceTime		+= this.AdvanceTime;
		this.boxNum.text	= string.Format( "{0}", chestCount );
	}

	void AdvanceTime( float dt_sec )
	{
	}

	public const int kMAX_COL_NUM 	= 5;
	public const float kMARGIN_X	= 0f;
	public const float kMARGIN_Y	= 1f;


	List< BattleScoredChestItem >		chestItems	= new List<BattleScoredChestItem>();

	public tk2dTextMesh					boxNum;
	int 								chestCount;

	public void AddItem( BattleChestType chest_type )
	{
		if ( chest_type == BattleChestType.UNKNOWN ) return;

		// UNKNOWN was filtered out above, so only real chests raise the count.
		chestCount++;
		boxNum.text		= string.Format("{0}", chestCount);
	}

	public Vector2 GetNextItemPosition()
	{
		// Passes Count - 1, which GetItemPosition shifts up by one, so the slot returned is
		// numbered Count.
		return GetItemPosition( chestItems.Count - 1 );
	}

	public Vector2 GetLastItemPosition()
	{
		// Returns the origin when the list is empty.
		if ( chestItems.Count == 0 ) return Vector2.zero;
		return chestItems.Last().transform.localPosition.GetXY();
	}

	public Vector2 GetItemPosition( int index )
	{
		// Slots start at one and run five per row, growing left and down: index 6 gives slot 7,
		// column 2, row 1, so x = -126 and y = -64.
		int iX_IDX			= index + 1;
		int X_IDX			= iX_IDX % kMAX_COL_NUM;
		int Y_IDX			= Mathf.FloorToInt( iX_IDX / kMAX_COL_NUM );

		float x				= -X_IDX * ( 63f );
		float y				= -Y_IDX * ( 64f );

		return new Vector2( x, y );
	}

}
