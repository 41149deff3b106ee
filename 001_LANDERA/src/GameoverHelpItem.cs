/*
 * One entry in the game-over help list. Each entry names a way to grow the party and, when
 * clicked, closes the popups and takes the player to the matching lobby screen. New instantiates
 * the prefab and calls Init, which stores the link type and sets the icon and localized texts.
 * tk2dEvent_OnClick then branches on that stored type. Each GoTo helper turns tk2d input off,
 * moves the lobby grid, and turns input back on from the grid's completion callback, so input
 * stays locked while the grid moves.
 */
using UnityEngine;

public class GameoverHelpItem : MonoBehaviour
{
    /// <summary>
    /// These integer values match the ordinals of GAMEOVER_HELP_LINK below (UNIT_LEVELUP = 0
    /// through SKILL_GREAT = 8), so both must keep the same order.
    /// </summary>
    public const int UNIT_LEVELUP = 0;
    public const int UNIT_TRAINING = 1;
    public const int UNIT_UPGRADE = 2;

    public const int WEAPON_CONVERT = 3;
    public const int WEAPON_EQUIP = 4;
    public const int WEAPON_UPGRADE = 5;
    public const int WEAPON_EXCEED = 6;

    public const int SKILL_LEARN = 7;
    public const int SKILL_GREAT = 8;
    
    /// <summary>
    /// The enum order sets the array indexes in GameoverHelpUI.CheckLinkFlag and the order in which
    /// SetData adds entries. MAX is the count (9), not a link.
    /// </summary>
    public enum GAMEOVER_HELP_LINK
    {
        UNIT_LEVELUP,
        UNIT_TRAINING,
        UNIT_UPGRADE,

        WEAPON_CONVERT,
        WEAPON_EQUIP,
        WEAPON_UPGRADE,
        WEAPON_EXCEED,

        SKILL_LEARN,
        SKILL_GREAT,
        
        MAX,
    }

    [SerializeField]
    private tk2dClippedSprite _icon;
    [SerializeField]
    private tk2dTextMesh _name;
    [SerializeField]
    private tk2dTextMesh _desc;
    
    private GAMEOVER_HELP_LINK _linkType;

    /// <summary>
    /// Loads the GameoverHelpItem prefab from Resources, instantiates it and initializes it. The
    /// prefab must carry this component and, for GameoverHelpUI.AddItem, a tk2dUILayout.
    /// </summary>
    public static GameoverHelpItem New(GAMEOVER_HELP_LINK link)
    {
        GameObject go = Instantiate(Resources.Load("UI/Common/GameoverHelpItem")) as GameObject;
        GameoverHelpItem script = go.GetComponent<GameoverHelpItem>();
        script.Init(link);

        return script;
    }

    /// <summary>
    /// Sets one icon and a title/description locale key pair per link. MAX or any other value only
    /// stores the type. WEAPON_CONVERT and WEAPON_EQUIP share the same icon.
    /// </summary>
    public void Init(GAMEOVER_HELP_LINK link)
    {
        _linkType = link;

        switch(link)
        {
            case GAMEOVER_HELP_LINK.UNIT_LEVELUP:
                _icon.SetSprite("ui_pop_fame_icon_05");
                _name.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU1_TITLE");
                _desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU1_DESC");
                break;
            case GAMEOVER_HELP_LINK.UNIT_TRAINING:
                _icon.SetSprite("ui_pop_fame_icon_07");
                _name.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU2_TITLE");
                _desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU2_DESC");
                break;
            case GAMEOVER_HELP_LINK.UNIT_UPGRADE:
                _icon.SetSprite("ui_pop_fame_icon_02");
                _name.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU3_TITLE");
                _desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU3_DESC");
                break;
            case GAMEOVER_HELP_LINK.WEAPON_CONVERT:
                _icon.SetSprite("ui_pop_fame_icon_6");
                _name.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU4_TITLE");
                _desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU4_DESC");
                break;
            case GAMEOVER_HELP_LINK.WEAPON_EQUIP:
                _icon.SetSprite("ui_pop_fame_icon_6");
                _name.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU5_TITLE");
                _desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU5_DESC");
                break;
            case GAMEOVER_HELP_LINK.WEAPON_UPGRADE:
                _icon.SetSprite("ui_pop_fame_icon_7");
                _name.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU6_TITLE");
                _desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU6_DESC");
                break;
            case GAMEOVER_HELP_LINK.WEAPON_EXCEED:
                _icon.SetSprite("ui_pop_fame_icon_8");
                _name.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU7_TITLE");
                _desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU7_DESC");
                break;
            case GAMEOVER_HELP_LINK.SKILL_LEARN:
                _icon.SetSprite("ui_pop_fame_icon_9");
                _name.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU8_TITLE");
                _desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU8_DESC");
                break;
            case GAMEOVER_HELP_LINK.SKILL_GREAT:
                _icon.SetSprite("ui_pop_fame_icon_12");
                _name.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU9_TITLE");
                _desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_GROW_HERO_MENU9_DESC");
                break;
        }
    }

    /// <summary>
    /// Popups are deactivated before the branch runs. The two unit searches below navigate only if
    /// some unit matches.
    /// </summary>
    protected void tk2dEvent_OnClick()
    {
        PopupUIManager.Shared.DeactiveAllPopup();

        switch (_linkType)
        {
            case GAMEOVER_HELP_LINK.UNIT_LEVELUP:
                GoToStage();
                break;
            // Looks through the first party preset for the first unit whose character grade is
            // below 6, the same test CheckLinkFlag uses to raise UNIT_UPGRADE, and opens that
            // unit's details. Ids with no definition are skipped.
            case GAMEOVER_HELP_LINK.UNIT_UPGRADE:
                PartyPreset party = PlayerInfo.Shared.partyPreset[0];
                foreach(string id in party.PartyIDList)
                {
                    BattleUnitDefinition unit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(id);
                    if(unit == null)
                        continue;

                    if(unit.character.grade < 6)
                    {
                        GoToUnitInfo(unit);
                        break;
                    }
                }
                break;
            // Same search as UNIT_UPGRADE, but picks the first unit whose trainingStep is below
            // maxTrainingStep, matching the UNIT_TRAINING test in CheckLinkFlag.
            case GAMEOVER_HELP_LINK.UNIT_TRAINING:
                PartyPreset firstParty = PlayerInfo.Shared.partyPreset[0];
                foreach(string id in firstParty.PartyIDList)
                {
                    BattleUnitDefinition unit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(id);
                    if(unit == null)
                        continue;

                    if(unit.trainingStep < unit.maxTrainingStep)
                    {
                        GoToUnitInfo(unit);
                        break;
                    }
                }
                break;
            case GAMEOVER_HELP_LINK.WEAPON_CONVERT:
                GoToWeapon();
                break;
            case GAMEOVER_HELP_LINK.WEAPON_EQUIP:
                GoToWeapon();
                break;
            case GAMEOVER_HELP_LINK.WEAPON_UPGRADE:
                GoToSoul();
                break;
            case GAMEOVER_HELP_LINK.WEAPON_EXCEED:
                GoToSoul();
                break;
            case GAMEOVER_HELP_LINK.SKILL_LEARN:
                GoToSkill();
                break;
            case GAMEOVER_HELP_LINK.SKILL_GREAT:
                GoToSkill();
                break;
        }
    }

    /// <summary>
    /// After the grid move, opens the stage select popup and sends the player to the stage returned
    /// by GetEasierStageID_LastPlay.
    /// </summary>
    private void GoToStage()
    {
        // Input goes off before MoveGrid so no other tap can start while the grid moves; the
        // callback turns it back on.
        tk2dUIManager.Instance.InputEnabled = false;

        LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.StageSelect
        , delegate()
        {
            tk2dUIManager.Instance.InputEnabled = true;

            GameObject go = PopupUIManager.Shared.CreatePopup(PopupType.StageSelect, false).gameObject;
            StageSelectUIManager stageScript = go.GetComponent<StageSelectUIManager>();

            string stageID = stageScript.GetEasierStageID_LastPlay();

            stageScript.GoToStage(stageID);
        });
    }

    /// <summary>
    /// Input is re-enabled only inside the callback given to MuInterval.SetUnique with 0.5f, not
    /// right after the grid move. That same callback opens the unit's detail view on the party
    /// popup.
    /// </summary>
    private void GoToUnitInfo(BattleUnitDefinition def)
    {
        tk2dUIManager.Instance.InputEnabled = false;

        LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Party
        , delegate()
        {
            GameObject popup = PopupUIManager.Shared.CreatePopup(PopupType.Party, false).gameObject;
            PartyManageUIManager party = popup.GetComponent<PartyManageUIManager>();
            MuInterval.SetUnique((int runcount) =>
            {
               tk2dUIManager.Instance.InputEnabled = true;                           
               party.OnDetailBtnClick(def);
            }, 0.5f);

        });
    }

    /// <summary>
    /// WEAPON_CONVERT and WEAPON_EQUIP both land on the weapon management popup on the Forge grid.
    /// </summary>
    private void GoToWeapon()
    {
        tk2dUIManager.Instance.InputEnabled = false;

        LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Forge
        , delegate()
        {
            tk2dUIManager.Instance.InputEnabled = true;

            GameObject popup = PopupUIManager.Shared.CreatePopup(PopupType.WeaponManageUI, false).gameObject;
            WeaponManageUI wpScript = popup.GetComponent<WeaponManageUI>();
        });
    }

    /// <summary>
    /// Moves the grid to StageSelect, then calls LobbyUIManager.tk2dEvent_Soul. Used for both
    /// WEAPON_UPGRADE and WEAPON_EXCEED.
    /// </summary>
    private void GoToSoul()
    {
        tk2dUIManager.Instance.InputEnabled = false;

        LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.StageSelect
        , delegate()
        {
            tk2dUIManager.Instance.InputEnabled = true;
            LobbyUIManager.Shared.tk2dEvent_Soul();
        });
    }

    /// <summary>
    /// Both skill links open the Rune popup on the Rune grid.
    /// </summary>
    private void GoToSkill()
    {
        tk2dUIManager.Instance.InputEnabled = false;

        LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Rune
        , delegate()
        {
            tk2dUIManager.Instance.InputEnabled = true;

            GameObject popup = PopupUIManager.Shared.CreatePopup(PopupType.Rune, false).gameObject;
            RuneUIController skillScr = popup.GetComponent<RuneUIController>();
        });
    }
}
