/*
 * Shows and sells one gypsy shop entry. Init or Refresh stores the item data, and SetData then
 * picks text styles, shows the sold and bargain overlays, and draws the reward as a bread sprite,
 * an animated hero unit, a weapon sprite or a plain image. BuyItem opens a confirmation popup and,
 * on OK, checks gold, remaining time and inventory capacity before sending the purchase request. A
 * successful reply updates the shared shop data, redraws this entry and tells the owning
 * GipsyUIManager to play the result dialogue. A hero unit created for display is advanced every
 * frame and disposed when it is replaced or this object is destroyed.
 */
using Cutscene.Meta;
using System.Collections;
using UnityEngine;

public class GipsyView : MonoBehaviour
{
    [SerializeField] private tk2dSprite _itemSprite;
    [SerializeField] private tk2dSprite _bgLightSprite;
    [SerializeField] private tk2dTextMesh _cost;
    [SerializeField] private tk2dTextMesh _itemName;
    [SerializeField] private tk2dTextBoxStyleData _nameStyleShort;
    [SerializeField] private tk2dTextBoxStyleData _nameStyleLong;

    [SerializeField] private tk2dTextBoxStyleData _goldStyleShort;
    [SerializeField] private tk2dTextBoxStyleData _goldStyleLong;

    [SerializeField] private GameObject _soldoutLayer;
    [SerializeField] private GameObject _bargainLayer;
    [SerializeField] private GameObject _blur;
	[SerializeField] private Transform _unitParent;

    /// <summary>
    /// GipsyUIManager turns this on after a bargain; BuyItem turns it off again.
    /// </summary>
    public GameObject Blur { get { return _blur; } }
    
    /// <summary>
    /// Set only for HERO rewards. SetUnit replaces it, Update advances its animation time, and
    /// OnDestroy disposes it.
    /// </summary>
    private VillageUnit _unit;

    public GipsyShopData.GipsyItem Data { get; private set; }
    private GipsyUIManager Parent { get; set; }

    /// <summary>
    /// The sprite's starting local position, captured in Awake. SetData restores it before each
    /// redraw, and weapon drawing receives it as its reference.
    /// </summary>
    private Vector3 _origin;

    [SerializeField] StarSetting _gradeLayer;
    [SerializeField] tk2dSprite _sprClass;
    
    private void Awake(){
        _origin = _itemSprite.transform.localPosition;
    }

    private void Update(){
        if(_unit != null){
            _unit.AdvanceTime(Time.deltaTime);
        }
    }

    private void OnDestroy(){
        if(_unit != null){
           _unit.Dispose();
        }
    }

    /// <summary>
    /// The parent must be set here, because a successful purchase calls back into it.
    /// </summary>
    public void Init(GipsyUIManager parent, GipsyShopData.GipsyItem data)
    {
        Parent = parent;
        Data = data;

        SetData();
    }

    /// <summary>
    /// Re-reads this entry from the current shop data by ID, so a purchase or bargain reply must
    /// have been applied to GipsyShopData first, and Data.ID must still be a key there.
    /// </summary>
    public void Refresh(){
        Data = GipsyShopData.Get().Dic[Data.ID];
        SetData();
    }

    private void SetData()
    {
        string name =  TextLocaleDefinition.GetCurrentLocaleText(Data.Name);
        // Names longer than 6 characters after localization use the long text style; shorter ones
        // use the short style.
        if(name.Length > 6){
            _itemName.GetComponent<tk2dTextBoxHelper>().StyleData = _nameStyleLong;
        }else{
            _itemName.GetComponent<tk2dTextBoxHelper>().StyleData = _nameStyleShort;
        }

        // Costs above 99999 use the long style. For example, 123456 is drawn with it as "123,456".
        if(Data.Cost > 99999){
            _cost.GetComponent<tk2dTextBoxHelper>().StyleData = _goldStyleLong;
        }else{
            _cost.GetComponent<tk2dTextBoxHelper>().StyleData = _goldStyleShort;
        }

        _itemName.text =  name;
        _cost.text = string.Format("{0:0,0}", Data.Cost);
        _soldoutLayer.SetActive(Data.IsSold);
        _bargainLayer.SetActive(Data.IsBargain);

        // Reset first, so an offset left by an earlier redraw of a different reward type does not
        // carry over.
        _itemSprite.transform.localPosition = _origin;
        switch(Data.RewardType){
            case GipsyShopData.GipsyItem.EREWARD_TYPE.BREAD :
                // Bread sprites are drawn at triple scale and have no class label.
                _itemSprite.scale = new Vector3(3f, 3f, 1f);
                _itemSprite.SetSprite(LobbyUIManager.Shared.allBreadCollection,LocalDatabase.Shared.GetDefinition<BreadDefinition>(Data.RewardTarget).textureName );
                BreadDefinition bread = LocalDatabase.Shared.GetDefinition<BreadDefinition>(Data.RewardTarget);
                _gradeLayer.gameObject.SetActive(true);
                _gradeLayer.SetStar(bread.grade, StarSetting.Anchor.Right);
                // Centers the star row from its length minus half a star interval. Hero and weapon
                // rewards shift it a further 12 units.
                _gradeLayer.gameObject.transform.localPosition = new Vector3(_gradeLayer.Length() * 0.5f - _gradeLayer.kSTAR_INTERVAL * 0.5f, 0f, 0f);
                _sprClass.gameObject.SetActive(false);
            break;
            case GipsyShopData.GipsyItem.EREWARD_TYPE.HERO :
                // Heroes hide the sprite and are shown by the animated unit instead.
                _itemSprite.gameObject.SetActive(false);
                BattleCharacterDefinition character = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(Data.RewardTarget);
                SetUnit(character);
                _gradeLayer.gameObject.SetActive(true);
                _gradeLayer.SetStar(character.grade, StarSetting.Anchor.Right);
                _gradeLayer.gameObject.transform.localPosition = new Vector3(_gradeLayer.Length() * 0.5f - _gradeLayer.kSTAR_INTERVAL * 0.5f - 12f, 0f, 0f);
                _sprClass.gameObject.SetActive(true);
                _sprClass.ChangeClassLabelByClass(character.battleClass.unitClassType);
            break;
            case GipsyShopData.GipsyItem.EREWARD_TYPE.WEAPON :
                BattleWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(Data.RewardTarget);
                // Weapon sprite setup is delegated to EtcUtils, which receives _origin.
                EtcUtils.SetWeapon(_itemSprite, weapon, _origin);
                _gradeLayer.gameObject.SetActive(true);
                _gradeLayer.SetStar(weapon.grade, StarSetting.Anchor.Right);
                _gradeLayer.gameObject.transform.localPosition = new Vector3(_gradeLayer.Length() * 0.5f - _gradeLayer.kSTAR_INTERVAL * 0.5f - 12f, 0f, 0f);
                _sprClass.gameObject.SetActive(true);
                _sprClass.ChangeClassLabelByWeapon(weapon.category.categoryType);
            break;
            default :
                // Any other reward type shows its own image, with no stars or class label.
                _gradeLayer.gameObject.SetActive(false);
                _itemSprite.SetSprite(Data.Image);
                _sprClass.gameObject.SetActive(false);
            break;
        }
    }

    private void BuyItem(){
        AudioManager.Shared.Play("SND_SHOP_BUY", false);
        _blur.SetActive(false);
        // Weapons give the popup their definition. Other types give it the collection and sprite
        // id currently set on the item sprite.
        GipsyConfirmUI popup = PopupUIManager.Shared.CreatePopup(PopupType.GipsyConfirmUI, false).GetComponent<GipsyConfirmUI>();
        if(Data.RewardType == GipsyShopData.GipsyItem.EREWARD_TYPE.WEAPON){
            BattleWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(Data.RewardTarget);
            popup.SetGipsyItem(Data, weapon);
        }else{
            popup.SetGipsyItem(Data, _itemSprite.Collection, _itemSprite.spriteId);
        }
        popup.OnClose += (Popup p, PopupResult result) =>{
            switch (result) {
                case PopupResult.CANCEL:
                break;
                case PopupResult.OK:
                    // A purchase is attempted only with enough gold and time left. Otherwise the
                    // switch ends and the popup simply closes.
                    if(UserHelper.CheckLocalCost(GoodsType.GOLD, Data.Cost) && PlayerInfo.Shared.GipsyRemainTime > 0f){
                        // A full inventory for the reward type shows an error popup with a
                        // shortcut handler, and the break skips the request.
                        if(Data.RewardType == GipsyShopData.GipsyItem.EREWARD_TYPE.HERO && PlayerInfo.Shared.ownUnits.Count >= PlayerInfo.Shared.HeroMaxCount){
                            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_HERO"),
                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO"),
                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                SimpleMessageBoxPopup.Style.OK_CANCEL,
                                ServerError.ErrorHandler.GO_TO_HERO,
                                ServerError.ErrorHandler.None);
                            break;
                        }else if(Data.RewardType == GipsyShopData.GipsyItem.EREWARD_TYPE.WEAPON && PlayerInfo.Shared.ownWeapons.Count >= PlayerInfo.Shared.WeaponMaxCount){
                            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_WEAPON"),
                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_PURCHASE_MAX_WEAPON"),
                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                SimpleMessageBoxPopup.Style.OK_CANCEL,
                                ServerError.ErrorHandler.GO_TO_WEAPON,
                                ServerError.ErrorHandler.None);
                            break;
                        }else if(Data.RewardType == GipsyShopData.GipsyItem.EREWARD_TYPE.BREAD && PlayerInfo.Shared.ownBreads.Count >= PlayerInfo.Shared.Breadmaxcount) {
                            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_BREAD"),
                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_MESSAGE_MAX_BREAD"),
                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                SimpleMessageBoxPopup.Style.OK_CANCEL,
                                ServerError.ErrorHandler.GO_TO_TRAIN_OF_LEADER,
                                ServerError.ErrorHandler.None);
                            break;
                        }
                        if(PlayerInfo.Shared.GipsyRemainTime <= 0f){
                            break;
                        }
                        System.Collections.Hashtable param = NetHelper.PlayerIdParam;
                        // Adds this entry's id to the player parameter set sent with the request.
                        param.Add("itemid", Data.ID);
                        NetCommunicator.NewRequest("buy_gypsi", param, "BuyItem", null, (NetCommunicator.Response res) => {
                            if (res.IsSucceed) {
                                EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Gypsi_BuyItem, EventAnalysisManager.EPARAM_TYPE.Gypsi, Data.ID);
                                EventAnalysisManager.Inst.checkCgpReward( "gypsi", 2 );
                                if(res.JsonHash.ContainsKey("buy_gypsi")){
                                    // The shared shop data is updated before Refresh, because
                                    // Refresh reads from it.
                                    GipsyShopData.UpdatePurchase(res.JsonHash["buy_gypsi"]);
                                }
                                // The parent's dialogue refresh also re-evaluates the bargain lock
                                // now that this item may be sold.
                                Refresh();
                                Parent.DialogueRefresh("DIALOGUES_GYPSI_RESULT");
                                // Hero and weapon purchases are added to their collections
                                // locally. A random map box only shows an information popup.
                                if(Data.RewardType == GipsyShopData.GipsyItem.EREWARD_TYPE.HERO){
                                    BattleCharacterDefinition character = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(Data.RewardTarget);
                                    CollectionData.AddToCollection(character);
                                }else if(Data.RewardType == GipsyShopData.GipsyItem.EREWARD_TYPE.WEAPON){
                                    BattleWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(Data.RewardTarget);
                                    WeaponCollectionData.AddToCollection(weapon);
                                } else if(Data.RewardType == GipsyShopData.GipsyItem.EREWARD_TYPE.RANDOMBOX_MAP){
                                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_RANDOMBOX_MAP_TITLE"),
                                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_RANDOMBOX_MAP_DESC"),
                                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                        SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);
                                }
                            }
                        }).Call();
                        // Runs as soon as the request is sent, without waiting for the server
                        // reply.
                        PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.USE_RESOURCES);
                    }
                break;
            }
            // Every result reaches this line, so the confirmation popup always closes.
            p.Exit();
        };
    }

    /// <summary>
    /// Disposes any previous unit before creating the new one at the parent's origin, so only one
    /// unit exists per view.
    /// </summary>
    private void SetUnit(BattleCharacterDefinition character){
        if(_unit != null) {
			_unit.Dispose();
			_unit = null;
		}
		_unit = VillageUnit.New(character, null, _unitParent, Vector3.zero);
        // Plays the unit's bye animation and pauses its movement when the animation completes.
        _unit.Fbx.Play(_unit.GetByeAnimation(), (o)=>{
            _unit.PauseMove(); 
        });
    }
}
