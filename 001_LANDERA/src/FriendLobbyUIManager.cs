/*
 * Shows a visited friend's village: a header with the friend's nickname, level, experience bar and
 * leader portrait, plus the friend's party units walking back and forth in front of the castle.
 * Every value is read from VisitFriendInfo.Shared, so that data must be filled before this popup
 * is created. Awake shifts the scenery and buttons by the screen margins and spawns one
 * VillageUnit per non-null party slot at the matching unitpos anchor. Start then sends each
 * spawned unit on its patrol, and Update advances their animation every frame. Init hides the
 * shared player info bar, and Exit shows it again before popping this popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendLobbyUIManager : Popup
{
    [SerializeField] private Transform exitBtn;
    [SerializeField] private Transform unitBtn;
    [SerializeField] private Transform friendInfo;

    [SerializeField] private Transform castleObject;
    [SerializeField] private Transform castleWallObject;
    [SerializeField] private Transform mountainObject;
    [SerializeField] private tk2dSlicedSprite titleBar;

    [SerializeField] private DynamicText txtNickName;
    [SerializeField] private tk2dTextMesh txtLevel;
    [SerializeField] private tk2dUIProgressBar expProgress;
    [SerializeField] private tk2dClippedSprite leaderPortrait;
    [SerializeField] private DynamicText titleSetter;
    [SerializeField] private List<Transform> unitpos;
    /// <summary>
    /// Holds the units spawned in Awake; Start and Update go through this list, so only units added
    /// here are moved and animated.
    /// </summary>
    List<VillageUnit> units = new List<VillageUnit>();

    public override void Init()
    {
        // The title is the nickname joined directly to the first localized fragment, then a space
        // and the second fragment.
        titleSetter.Text = string.Format("{0}{1} {2}", VisitFriendInfo.Shared.nickName,
        TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_VISIT_TITLE1"),
        TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_VISIT_TITLE2"));

        txtNickName.Text = !string.IsNullOrEmpty( VisitFriendInfo.Shared.nickName ) ? VisitFriendInfo.Shared.nickName : string.Empty;
        txtLevel.text = string.Format("LV{0}", VisitFriendInfo.Shared.level);

        expProgress.Value = VisitFriendInfo.Shared.ExpPercent;

        // Binds the portrait to the face collection, defaulting to sprite 0, before any face is
        // chosen. This way it still shows a sprite when the friend has no mascot.
        if (!leaderPortrait.UsesSpriteCollection(ResourceManager.Shared.AllFaceCollection))
        {
            leaderPortrait.SetSprite( ResourceManager.Shared.AllFaceCollection, 0 );
        }

        if( null != VisitFriendInfo.Shared.GetMascot() )
            leaderPortrait.SetSprite( VisitFriendInfo.Shared.GetMascot().GetUnitFaceTexture() );

       
        PlayerInfoBar.Shared.gameObject.SetActive(false);
    }


    public override void Exit()
    {
        MonoBehaviour.DestroyImmediate (leaderPortrait);
        leaderPortrait = null;

        PlayerInfoBar.Shared.gameObject.SetActive(true);
        PopupUIManager.Shared.ListPop(this, true);
    }

    void Awake()
    {
        // The scenery moves down by the vertical margin scaled by the screen ratio, while the
        // title bar and unit button move up by the same amount, keeping them against the screen
        // edges.
        HomeTranslateY(-UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio);

        titleBar.transform.AddLocalY(UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio);
        // The width is a third of the 960 base width plus both scaled horizontal margins. For
        // example, a margin of 30 at ratio 1 gives (960 + 60) / 3 = 340.
        titleBar.dimensions = new Vector2((960.0f + UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio * 2.0f) / 3.0f, titleBar.dimensions.y);
        exitBtn.AddLocalX(UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio);
        unitBtn.AddLocalX(UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio);
        unitBtn.AddLocalY(UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio);
        friendInfo.AddLocalX(-UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio);

        // Party slot j is placed at anchor unitpos[j], so unitpos needs at least as many entries
        // as the party has slots. Null slots are skipped and their anchors stay empty.
        for (int j = 0; j < VisitFriendInfo.Shared.party.Count; j++)
        {
            var party = VisitFriendInfo.Shared.party[j];
            if (null != party)
            {
                units.Add(VillageUnit.New(party, unitpos[j], Vector3.zero, null));
            }
        }
    }

    void Start()
    {
        foreach (var unit in units)
        {
            Move(unit);
        }
    }

    void Update()
    {
        foreach (var unit in units)
        {
            unit.AdvanceTime(Time.deltaTime);
        }
    }

    public void Move(VillageUnit unit)
    {
        if (unit == null)
        {
            return;
        }

        unit.transform.Reset();

        // Each unit gets a random patrol half-width of 100 to 150 around this popup's local
        // position, plus a random value from 1 to 2 as the last Move2Point argument, so the units
        // do not move in step.
        var x = Random.Range(0.0f, 50.0f);
        var y = Random.Range(0.0f, 1.0f);

        unit.Move2Point(transform.localPosition.GetXY() - new Vector2(100.0f + x, 0), transform.localPosition.GetXY() + new Vector2(100.0f + x, 0), true, 999, 1.0f + y);
    }

    public void HomeTranslateY(float delta)
    {
        castleObject.Translate(0, delta, 0);
        castleWallObject.Translate(0, delta, 0);
        mountainObject.Translate(0, delta, 0);
    }

    #region tk2dEvent
    /// <summary>
    /// Opens the friend party popup on top of this one.
    /// </summary>
    void tk2dEvent_Party()
    {
        var go = PopupUIManager.Shared.CreatePopup (PopupType.FriendParty, true);
        var script  = go.GetComponent<FriendPartyUIManager>();
    }
    #endregion
}
