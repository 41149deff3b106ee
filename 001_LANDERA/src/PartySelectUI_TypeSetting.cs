/*
 * Reskins the party-select screen for one of several UI types. SetUIType picks a case from
 * PartySelectUI.UIType, then gives every serialized text box a font style from the FontLinker
 * singleton and every serialized sprite a sprite name from the tk2d collection. Each case writes
 * the same full set of fields, including the two tint colours, so a later call fully replaces the
 * earlier look instead of layering on top of it. Fields ending in U and D are the unpressed and
 * pressed frames of one button, and each case sets them as a matching unclick/click pair. No field
 * is null-checked, so every inspector reference must be assigned before the call.
 */
using UnityEngine;

public class PartySelectUI_TypeSetting : MonoBehaviour
{
	/// <summary>
	/// Header frames. The party-name frame also has its colour tint set by every case.
	/// </summary>
	[SerializeField] tk2dSlicedSprite	topFrame_Title;
	[SerializeField] tk2dSlicedSprite	topFrame_BG;
	[SerializeField] tk2dSlicedSprite	topFrame_PartyBG;
	[SerializeField] tk2dSlicedSprite	topFrame_PartyName;

	/// <summary>
	/// The exit button's two frames are plain tk2dSprite rather than sliced sprites, but they are
	/// swapped the same way as the sliced ones.
	/// </summary>
	[SerializeField] tk2dSprite			topBtnFrame_U;
	[SerializeField] tk2dSprite			topBtnFrame_D;

	/// <summary>
	/// Each array gets one sprite name for all of its elements. An empty array is a no-op, while a
	/// null element throws when its SetSprite is reached.
	/// </summary>
	[SerializeField] tk2dSlicedSprite[]	topBossFrame;
	[SerializeField] tk2dSlicedSprite[]	categoryUpFrame;
	[SerializeField] tk2dSlicedSprite[]	categoryDownFrame;

	/// <summary>
	/// Scroll-bar frames. The bar background also has its tint reset by every case.
	/// </summary>
	[SerializeField] tk2dSlicedSprite	scrollFrame_Bg;
	[SerializeField] tk2dSlicedSprite	scrollFrame_BarBG;
	[SerializeField] tk2dSlicedSprite	scrollFrame_BarThumb;


	/// <summary>
	/// Generic command buttons; every element of btnFrameU gets the unpressed name and every
	/// element of btnFrameD gets the pressed one.
	/// </summary>
	[SerializeField] tk2dSlicedSprite[]	btnFrameU;
	[SerializeField] tk2dSlicedSprite[]	btnFrameD;
	[SerializeField] tk2dSlicedSprite	btnFrame_SortU;
	[SerializeField] tk2dSlicedSprite	btnFrame_SortD;
	[SerializeField] tk2dSlicedSprite	btnFrame_OrderU;
	[SerializeField] tk2dSlicedSprite	btnFrame_OrderD;
	[SerializeField] tk2dSlicedSprite	btnFrame_InfoU;
	[SerializeField] tk2dSlicedSprite	btnFrame_InfoD;
	[SerializeField] tk2dSlicedSprite	sortPanel_BtnU;
	[SerializeField] tk2dSlicedSprite	sortPanel_BtnD;
	[SerializeField] tk2dSprite			sortPanel_Check;

	/// <summary>
	/// Text boxes whose StyleData is replaced per UI type; only the style changes here, not the
	/// text.
	/// </summary>
	[SerializeField] tk2dTextBoxHelper	topText_Title;
	[SerializeField] tk2dTextBoxHelper	topText_SubTitle;
	[SerializeField] tk2dTextBoxHelper	topText_SubTitle2;
	[SerializeField] tk2dTextBoxHelper	btnText_Sort;
	[SerializeField] tk2dTextBoxHelper	btnText_SortD;


	/// <summary>
	/// Applies the look for uiType in one pass. It can be called again at any time to switch looks,
	/// because no case depends on what an earlier call left behind.
	/// </summary>
	public void SetUIType(PartySelectUI.UIType uiType)
	{
		switch(uiType)
		{
		case PartySelectUI.UIType.STAGE:
		case PartySelectUI.UIType.PVP:
		// Any value not matched by a later label, including an integer cast to UIType with no
		// named member, gets this same look as STAGE and PVP.
		default:
			// font
			topText_Title.StyleData			= FontLinker.Get().Font3301;
			topText_SubTitle.StyleData		= FontLinker.Get().Font1803;
			topText_SubTitle2.StyleData		= FontLinker.Get().Font1803;
			btnText_Sort.StyleData			= FontLinker.Get().Font1609;
			btnText_SortD.StyleData			= FontLinker.Get().Font1636;
			// top frame
			topFrame_Title.SetSprite("ui_bgframe_top_A_02");
			topFrame_BG.SetSprite("ui_color_01_01");
			topFrame_PartyBG.SetSprite("ui_bgdeco_A_08");
			topFrame_PartyName.SetSprite("ui_color_01_06");
			// The colour must be reset to opaque white here because the other cases leave this
			// sprite at 10% alpha. Without it, switching from DUNGEON back to STAGE would keep the
			// faint tint.
			topFrame_PartyName.color = Color.white;
			// button
			topBtnFrame_U.SetSprite("ui_btn_exit_A_unclick");
			topBtnFrame_D.SetSprite("ui_btn_exit_A_click");
			// profile
			foreach (tk2dSlicedSprite profile in topBossFrame)
			{
				profile.SetSprite("ui_frame_profile_A_forest");
			}
			// tab
			foreach (tk2dSlicedSprite tabU in categoryUpFrame)
			{
				tabU.SetSprite("ui_titletab_btn_A_unclick_02");
			}
			foreach (tk2dSlicedSprite tabD in categoryDownFrame)
			{
				tabD.SetSprite("ui_titletab_btn_A_click_02");
			}
			// scroll bar
			scrollFrame_Bg.SetSprite("ui_color_01_02");
			scrollFrame_BarBG.SetSprite("ui_color_01_04");
			// This is reset for the same reason as the party-name frame: the other cases leave the
			// bar background at 20% alpha.
			scrollFrame_BarBG.color = Color.white;
			scrollFrame_BarThumb.SetSprite("ui_bar_yellow_01");
			// command button
			foreach (tk2dSlicedSprite btnU in btnFrameU)
			{
				btnU.SetSprite("ui_btn_A_green_01_unclick");
			}
			foreach (tk2dSlicedSprite btnD in btnFrameD)
			{
				btnD.SetSprite("ui_btn_A_green_01_click");
			}
			// command button : sort
			btnFrame_SortU.SetSprite("ui_btn_label_A_yellow_sort_unclick");
			btnFrame_SortD.SetSprite("ui_btn_label_A_yellow_sort_click");
			// command button : order
			btnFrame_OrderU.SetSprite("ui_btn_label_A_yellow_orderU_unclick");
			btnFrame_OrderD.SetSprite("ui_btn_label_A_yellow_orderU_click");
			// command button : info
			btnFrame_InfoU.SetSprite("ui_btn_label_A_blue_unclick");
			// The unpressed and pressed info frames use different sprite-name families here (A and
			// B), unlike the other cases.
			btnFrame_InfoD.SetSprite("ui_btn_label_B_blue_click");
			// sort panel
			sortPanel_BtnU.SetSprite("ui_btn_B_brown_01_unclick");
			sortPanel_BtnD.SetSprite("ui_btn_B_orange_01_click");
			sortPanel_Check.SetSprite("ui_icon_check_03");
			break;
			
		case PartySelectUI.UIType.DUNGEON:
		// DUNGEON and RAID share one identical look.
		case PartySelectUI.UIType.RAID:
			// font
			topText_Title.StyleData			= FontLinker.Get().Font3302;
			topText_SubTitle.StyleData		= FontLinker.Get().Font1809;
			topText_SubTitle2.StyleData		= FontLinker.Get().Font1809;
			btnText_Sort.StyleData			= FontLinker.Get().Font1613;
			btnText_SortD.StyleData			= FontLinker.Get().Font1635;
			// top frame
			topFrame_Title.SetSprite("ui_bgframe_top_B_02");
			topFrame_BG.SetSprite("ui_color_01_07");
			topFrame_PartyBG.SetSprite("ui_bgdeco_B_03");
			topFrame_PartyName.SetSprite("ui_color_01_00_white");
			// A white sprite at alpha 0.1 draws as a faint overlay rather than a solid block.
			topFrame_PartyName.color = new Color(1f, 1f, 1f, 0.1f);
			// button
			topBtnFrame_U.SetSprite("ui_btn_exit_B_unclick");
			topBtnFrame_D.SetSprite("ui_btn_exit_B_click");
			// profile
			foreach (tk2dSlicedSprite profile in topBossFrame)
			{
				profile.SetSprite("ui_frame_profile_B_dungeon");
			}
			// tab
			foreach (tk2dSlicedSprite tabU in categoryUpFrame)
			{
				tabU.SetSprite("ui_titletab_btn_C_unclick_02");
			}
			foreach (tk2dSlicedSprite tabD in categoryDownFrame)
			{
				tabD.SetSprite("ui_titletab_btn_C_click_02");
			}
			// scroll bar
			scrollFrame_Bg.SetSprite("ui_color_01_08");
			scrollFrame_BarBG.SetSprite("ui_color_01_00_black");
			// A black sprite at alpha 0.2 gives a dim bar track.
			scrollFrame_BarBG.color = new Color(1f, 1f, 1f, 0.2f);
			scrollFrame_BarThumb.SetSprite("ui_bar_purple_01");
			// command button
			foreach (tk2dSlicedSprite btnU in btnFrameU)
			{
				btnU.SetSprite("ui_btn_B_purple_01_unclick");
			}
			foreach (tk2dSlicedSprite btnD in btnFrameD)
			{
				btnD.SetSprite("ui_btn_B_purple_01_click");
			}
			// command button : sort
			btnFrame_SortU.SetSprite("ui_btn_label_A_dungeon_01_sort_unclick");
			btnFrame_SortD.SetSprite("ui_btn_label_A_dungeon_01_sort_click");
			// command button : order
			btnFrame_OrderU.SetSprite("ui_btn_label_A_dungeon_01_orderU_unclick");
			btnFrame_OrderD.SetSprite("ui_btn_label_A_dungeon_01_orderU_click");
			// command button : info
			btnFrame_InfoU.SetSprite("ui_btn_label_A_coblat_unclick");
			btnFrame_InfoD.SetSprite("ui_btn_label_A_coblat_click");
			// sort panel
			sortPanel_BtnU.SetSprite("ui_btn_B_gray_01_unclick");
			sortPanel_BtnD.SetSprite("ui_btn_B_purple_01_click");
			sortPanel_Check.SetSprite("ui_icon_check_03_04");
			break;
			
		// SOUL reuses the dungeon header, party background and scroll background. It has its own
		// title frame, profile frame, bar and label sprites, and the same green command buttons as
		// STAGE.
		case PartySelectUI.UIType.SOUL:
			// font
			topText_Title.StyleData			= FontLinker.Get().Font3303;
			topText_SubTitle.StyleData		= FontLinker.Get().Font1832;
			topText_SubTitle2.StyleData		= FontLinker.Get().Font1832;
			btnText_Sort.StyleData			= FontLinker.Get().Font1631;
			btnText_SortD.StyleData			= FontLinker.Get().Font1635;
			// top frame
			topFrame_Title.SetSprite("ui_bgframe_top_D_02");
			// The same three header sprites as DUNGEON; only the title frame above differs.
			topFrame_BG.SetSprite("ui_color_01_07");
			topFrame_PartyBG.SetSprite("ui_bgdeco_B_03");
			topFrame_PartyName.SetSprite("ui_color_01_00_white");
			topFrame_PartyName.color = new Color(1f, 1f, 1f, 0.1f);
			// button
			topBtnFrame_U.SetSprite("ui_btn_exit_B_unclick");
			topBtnFrame_D.SetSprite("ui_btn_exit_B_click");
			// profile
			foreach (tk2dSlicedSprite profile in topBossFrame)
			{
				profile.SetSprite("ui_frame_profile_D_mint");
			}
			// tab
			foreach (tk2dSlicedSprite tabU in categoryUpFrame)
			{
				tabU.SetSprite("ui_titletab_btn_C_unclick_02");
			}
			foreach (tk2dSlicedSprite tabD in categoryDownFrame)
			{
				tabD.SetSprite("ui_titletab_btn_C_click_02");
			}
			// scroll bar
			scrollFrame_Bg.SetSprite("ui_color_01_08");
			scrollFrame_BarBG.SetSprite("ui_color_01_00_black");
			scrollFrame_BarBG.color = new Color(1f, 1f, 1f, 0.2f);
			scrollFrame_BarThumb.SetSprite("ui_bar_mint_01");
			// command button
			foreach (tk2dSlicedSprite btnU in btnFrameU)
			{
				btnU.SetSprite("ui_btn_A_green_01_unclick");
			}
			foreach (tk2dSlicedSprite btnD in btnFrameD)
			{
				btnD.SetSprite("ui_btn_A_green_01_click");
			}
			// command button : sort
			btnFrame_SortU.SetSprite("ui_btn_label_A_mint_sort_unclick");
			btnFrame_SortD.SetSprite("ui_btn_label_A_mint_sort_click");
			// command button : order
			btnFrame_OrderU.SetSprite("ui_btn_label_A_mint_orderU_unclick");
			btnFrame_OrderD.SetSprite("ui_btn_label_A_mint_orderU_click");
			// command button : info
			btnFrame_InfoU.SetSprite("ui_btn_label_A_coblat_unclick");
			btnFrame_InfoD.SetSprite("ui_btn_label_A_coblat_click");
			// sort panel
			sortPanel_BtnU.SetSprite("ui_btn_B_gray_01_unclick");
			sortPanel_BtnD.SetSprite("ui_btn_B_mint_01_click");
			sortPanel_Check.SetSprite("ui_icon_check_03_05");
			break;

		// SECRET also reuses the dungeon header and scroll background and the green command
		// buttons. It takes the second dungeon label set and its own bar and check sprites.
		case PartySelectUI.UIType.SECRET:
			// font
			topText_Title.StyleData			= FontLinker.Get().Font3304;
			topText_SubTitle.StyleData		= FontLinker.Get().Font1813;
			topText_SubTitle2.StyleData		= FontLinker.Get().Font1813;
			btnText_Sort.StyleData			= FontLinker.Get().Font1612;
			btnText_SortD.StyleData			= FontLinker.Get().Font1635;
			// top frame 
			topFrame_Title.SetSprite("ui_bgframe_top_E_02");
			topFrame_BG.SetSprite("ui_color_01_07");
			topFrame_PartyBG.SetSprite("ui_bgdeco_B_03");
			topFrame_PartyName.SetSprite("ui_color_01_00_white");
			// This is the same 10% alpha tint as the DUNGEON and SOUL cases, so returning to STAGE
			// relies on that case's white reset.
			topFrame_PartyName.color = new Color(1f, 1f, 1f, 0.1f);
			// button
			topBtnFrame_U.SetSprite("ui_btn_exit_B_unclick");
			topBtnFrame_D.SetSprite("ui_btn_exit_B_click");
			// profile
			foreach (tk2dSlicedSprite profile in topBossFrame)
			{
				profile.SetSprite("ui_frame_profile_B_secret");
			}
			// tab
			foreach (tk2dSlicedSprite tabU in categoryUpFrame)
			{
				tabU.SetSprite("ui_titletab_btn_C_unclick_02");
			}
			foreach (tk2dSlicedSprite tabD in categoryDownFrame)
			{
				tabD.SetSprite("ui_titletab_btn_C_click_02");
			}
			// scroll bar
			scrollFrame_Bg.SetSprite("ui_color_01_08");
			scrollFrame_BarBG.SetSprite("ui_color_01_00_black");
			scrollFrame_BarBG.color = new Color(1f, 1f, 1f, 0.2f);
			scrollFrame_BarThumb.SetSprite("ui_bar_cobalt_01");
			// command button
			foreach (tk2dSlicedSprite btnU in btnFrameU)
			{
				btnU.SetSprite("ui_btn_A_green_01_unclick");
			}
			foreach (tk2dSlicedSprite btnD in btnFrameD)
			{
				btnD.SetSprite("ui_btn_A_green_01_click");
			}
			// command button : sort
			btnFrame_SortU.SetSprite("ui_btn_label_A_dungeon_02_sort_unclick");
			btnFrame_SortD.SetSprite("ui_btn_label_A_dungeon_02_sort_click");
			// command button : order
			btnFrame_OrderU.SetSprite("ui_btn_label_A_dungeon_02_orderU_unclick");
			btnFrame_OrderD.SetSprite("ui_btn_label_A_dungeon_02_orderU_click");
			// command button : info
			btnFrame_InfoU.SetSprite("ui_btn_label_A_coblat_unclick");
			btnFrame_InfoD.SetSprite("ui_btn_label_A_coblat_click");
			// sort panel
			sortPanel_BtnU.SetSprite("ui_btn_B_gray_01_unclick");
			sortPanel_BtnD.SetSprite("ui_btn_B_cobalt_01_click");
			sortPanel_Check.SetSprite("ui_icon_check_03_06");
			break;
		}
	}
}
