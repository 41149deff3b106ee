/*
 * Draws one row of the mail list: sender, message, time left and the attached reward. Init stores
 * the owning MailUIManager and the mail data, then SetData fills every widget from that data.
 * SetData first chooses the sender display by mail type, then the reward icon and amount by item
 * type. A click hands the mail back to the owner's OnAccept. OnDisable unloads any sender texture
 * loaded by SetImage and drops the owner. The two Set_tk2dTextMesh helpers resolve text ids from
 * the static locale table and fall back to an asynchronous dynamic lookup.
 */
using System;

using UnityEngine;

public class MailView : MonoBehaviour
{
    [SerializeField]
    private SysFontText _senderName;
    [SerializeField]
    private tk2dTextMesh _message;
    [SerializeField]
    private tk2dTextMesh _itemAmount;
    [SerializeField]
    private tk2dTextMesh _itemAmount2;
    [SerializeField]
    private tk2dTextMesh _remainTime;
    [SerializeField]
    private tk2dSprite _item;
    [SerializeField]
    private tk2dSprite _breadOnly;
    [SerializeField]
    private tk2dSprite _addStatOnly;
    [SerializeField]
    private tk2dSprite _randomBoxOnly;
    [SerializeField]
    private tk2dSprite _ringOnly;
    [SerializeField]
    private tk2dSpriteFromTexture _senderImage;
    [SerializeField]
    private tk2dClippedSprite _leaderPortrait;

    /// <summary>
    /// Text styles applied to the amount label through its tk2dTextBoxHelper, one per kind of
    /// reward.
    /// </summary>
    [SerializeField]
    private tk2dTextBoxStyleData _coinStyle;
    [SerializeField]
    private tk2dTextBoxStyleData _crystalStyle;
    [SerializeField]
    private tk2dTextBoxStyleData _honorStyle;
    [SerializeField]
    private tk2dTextBoxStyleData _heartStyle;
    [SerializeField]
    private tk2dTextBoxStyleData _heroWeaponStyle;
    [SerializeField]
    private tk2dTextBoxStyleData _dungeonKeyStyle;
    [SerializeField]
    private tk2dTextBoxStyleData _ticketStyle;
    [SerializeField]
    private tk2dTextBoxStyleData _pointStyle;
    private MailData Data { get; set; }
    private MailUIManager Owner { get; set; }

    /// <summary>
    /// Owner and Data must be set before SetData, which reads Data; OnClick later needs Owner.
    /// </summary>
    public void Init(MailUIManager owner, MailData data)
    {
        Owner = owner;
        Data = data;
        SetData();
    }

    private void SetData()
    {
        // Clears the second amount line and hides every type-specific sprite, so only the item
        // branch below turns one back on.
        _itemAmount2.text = string.Empty;
        _breadOnly.gameObject.SetActive(false);
        _addStatOnly.gameObject.SetActive(false);
        _randomBoxOnly.gameObject.SetActive(false);
        _ringOnly.gameObject.SetActive(false);
        // Splits RemainSec into whole days and leftover whole hours: 90000 s gives 1 day and 1
        // hour.
        int day = Mathf.FloorToInt(Data.RemainSec / (24f * 60 * 60));
        int hour = Mathf.FloorToInt((Data.RemainSec - day * 60f * 60 * 24) / (60f * 60));

        if (day > 0)
        {
            _remainTime.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_REMAIN_DATE_DDHH"), day, hour);
            _remainTime.Commit();
        }
        else
        {
            // Under a day, the shown hour count is rounded up: 1800 s gives hour 0 and displays 1,
            // and 5400 s displays 2.
            _remainTime.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_REMAIN_DATE_UNDER_HOUR"), hour + 1);
            _remainTime.Commit();
        }

        switch (Data.MailType)
        {
            // SYSTEM, CMS and IAP mails show a GM image and treat Sender and Message as text ids
            // resolved through Set_tk2dTextMesh.
            case MailData.EMAIL_TYPE.SYSTEM:
                _leaderPortrait.gameObject.SetActive(false);

                // ImageURL is a key into the GMImageURL table, whose value is cast to string and
                // loaded as a texture name; a missing key leaves the image as it is.
                if (string.IsNullOrEmpty(Data.ImageURL) == false && GlobalSettingData.Shared.GMImageURL.ContainsKey(Data.ImageURL))
                {
                    SetImage((string)GlobalSettingData.Shared.GMImageURL[Data.ImageURL]);
                }

                Set_tk2dTextMesh(_senderName, Data.Sender);
                Set_tk2dTextMesh(_message, Data.Message);
                break;
            case MailData.EMAIL_TYPE.CMS:
                _leaderPortrait.gameObject.SetActive(false);

                if (string.IsNullOrEmpty(Data.ImageURL) == false && GlobalSettingData.Shared.GMImageURL.ContainsKey(Data.ImageURL))
                {
                    SetImage((string)GlobalSettingData.Shared.GMImageURL[Data.ImageURL]);
                }

                Set_tk2dTextMesh(_senderName, Data.Sender);
                Set_tk2dTextMesh(_message, Data.Message);
                break;
            case MailData.EMAIL_TYPE.IAP:
                _leaderPortrait.gameObject.SetActive(false);

                if (string.IsNullOrEmpty(Data.ImageURL) == false && GlobalSettingData.Shared.GMImageURL.ContainsKey(Data.ImageURL))
                {
                    SetImage((string)GlobalSettingData.Shared.GMImageURL[Data.ImageURL]);
                }

                Set_tk2dTextMesh(_senderName, Data.Sender);
                Set_tk2dTextMesh(_message, Data.Message);
                break;
            // For honor gifts Sender is shown as raw text and ImageURL holds a character
            // definition id whose face becomes the portrait; an empty id hides the portrait.
            case MailData.EMAIL_TYPE.GIFT_HONOR:
                _senderImage.gameObject.SetActive(false);
                _leaderPortrait.gameObject.SetActive(true);
                _senderName.Text = Data.Sender;
                Set_tk2dTextMesh(_message, Data.Message);

                if (string.IsNullOrEmpty(Data.ImageURL) == false)
                {
                    BattleCharacterDefinition character = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(Data.ImageURL);
                    _leaderPortrait.SetSprite(ResourceManager.Shared.AllFaceCollection, character.FaceImageResourceName);
                }
                else
                {
                    _leaderPortrait.gameObject.SetActive(false);
                }

                break;
            // User mails show Sender and Message as raw text, and ImageURL is looked up as a
            // character definition without an empty check.
            case MailData.EMAIL_TYPE.USER:
                _senderImage.gameObject.SetActive(false);
                _leaderPortrait.gameObject.SetActive(true);
                _senderName.Text = Data.Sender;
                _message.text = Data.Message;
                BattleCharacterDefinition leader = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(Data.ImageURL);
                _leaderPortrait.SetSprite(ResourceManager.Shared.AllFaceCollection, leader.FaceImageResourceName);
                break;
        }

        // The shared item sprite starts visible; branches that use a dedicated sprite hide it.
        _item.gameObject.SetActive(true);

        switch (Data.ItemType)
        {
            // For currency rewards ItemAmount is the count text, shown as it is with a matching
            // style, and the icon sits at y 10.
            case MailData.EITEM_TYPE.ITEM_GOLD:
                _item.SetSprite("ui_icon_coin_01");
                _item.transform.SetLocalY(10);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _coinStyle;
                _itemAmount.text = Data.ItemAmount;
                break;
            case MailData.EITEM_TYPE.ITEM_HEART:
                _item.SetSprite("ui_icon_heart_01");
                _item.transform.SetLocalY(10);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _heartStyle;
                _itemAmount.text = Data.ItemAmount;
                break;
            case MailData.EITEM_TYPE.ITEM_HONOR:
                _item.SetSprite("ui_icon_fame_01");
                _item.transform.SetLocalY(10);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _honorStyle;
                _itemAmount.text = Data.ItemAmount;
                break;
            case MailData.EITEM_TYPE.ITEM_JEWEL:
                _item.SetSprite("ui_icon_crystal_01");
                _item.transform.SetLocalY(10);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _crystalStyle;
                _itemAmount.text = Data.ItemAmount;
                break;
            case MailData.EITEM_TYPE.ITEM_DUNGEONKEY:
                _item.SetSprite("ui_icon_key_01");
                _item.transform.SetLocalY(10);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _dungeonKeyStyle;
                _itemAmount.text = Data.ItemAmount;
                break;
            // For bread, ItemAmount holds a bread definition id rather than a count, and the
            // sprite comes from the lobby's bread collection.
            case MailData.EITEM_TYPE.ITEM_BREAD:
                _item.gameObject.SetActive(false);
                _breadOnly.gameObject.SetActive(true);
                _breadOnly.transform.SetLocalY(0);
                _breadOnly.transform.SetLocalX(15);
                BreadDefinition bread = LocalDatabase.Shared.GetDefinition<BreadDefinition>(Data.ItemAmount);
                _breadOnly.SetSprite(LobbyUIManager.Shared.allBreadCollection, bread.textureName);
                _itemAmount.text = string.Empty;
                break;
            case MailData.EITEM_TYPE.ITEM_ADDSTATITEM:
                _item.gameObject.SetActive(false);
                _addStatOnly.gameObject.SetActive(true);
                // ItemAmount holds an add-stat item definition id; the sprite name is its Texture.
                AddStatItemDefinition def = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>(Data.ItemAmount);
                _addStatOnly.SetSprite(def.Texture);
                _itemAmount.text = string.Empty;
                break;
            case MailData.EITEM_TYPE.ITEM_RANDOMBOX:
            case MailData.EITEM_TYPE.ITEM_RANDOMBOX_MAP:
                _item.gameObject.SetActive(false);
                _randomBoxOnly.gameObject.SetActive(true);

                // Random boxes sit at y -12 by default. The icon is chosen in order: a
                // RandomboxTable entry for the ItemAmount key, then two fixed keys, then a default
                // wooden box.
                _randomBoxOnly.transform.SetLocalY(-12);

                if (GlobalSettingData.Shared.RandomboxTable.ContainsKey(Data.ItemAmount))
                {
                    _randomBoxOnly.SetSprite(GlobalSettingData.Shared.RandomboxTable[Data.ItemAmount].Image);
                }
                else if (Data.ItemAmount == "RANDOMBOX_MAP")
                {
                    _randomBoxOnly.SetSprite("ui_item_common_mapbox_02");
                }
                else if (Data.ItemAmount == "RANDOMBOX_HONOR_ITEM_LIST")
                {
                    _randomBoxOnly.SetSprite("ui_item_common_famebox_01");
                    // Only the honor item list box is raised to y 2.
                    _randomBoxOnly.transform.SetLocalY(2);
                }
                else
                {
                    _randomBoxOnly.SetSprite("ui_item_woodbox_a_up");
                }

                _itemAmount.text = string.Empty;
                break;
            case MailData.EITEM_TYPE.ITEM_RANDOMBOX_LOOTCRATE:
                _item.gameObject.SetActive(false);
                _randomBoxOnly.gameObject.SetActive(true);
                _randomBoxOnly.SetSprite("ui_item_lootcrate_01");
                _itemAmount.text = string.Empty;
                break;
            // Hero and weapon rewards, plain or gacha, show a generic icon at y 0 and no amount.
            case MailData.EITEM_TYPE.ITEM_HERO:
                _item.SetSprite("ui_icon_soldier_01");
                _item.transform.SetLocalY(0);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _heroWeaponStyle;
                _itemAmount.text = string.Empty;
                break;
            case MailData.EITEM_TYPE.ITEM_GACHA_HERO:
                _item.SetSprite("ui_icon_soldier_01");
                _item.transform.SetLocalY(0);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _heroWeaponStyle;
                _itemAmount.text = string.Empty;
                break;
            case MailData.EITEM_TYPE.ITEM_WEAPON:
                _item.SetSprite("ui_icon_weapon_01");
                _item.transform.SetLocalY(0);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _heroWeaponStyle;
                _itemAmount.text = string.Empty;
                break;
            case MailData.EITEM_TYPE.ITEM_GACHA_WEAPON:
                _item.SetSprite("ui_icon_weapon_01");
                _item.transform.SetLocalY(0);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _heroWeaponStyle;
                _itemAmount.text = string.Empty;
                break;
            case MailData.EITEM_TYPE.ITEM_TICKET:
                _item.SetSprite("ui_icon_ticket_01");
                _item.transform.SetLocalY(10);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _ticketStyle;
                _itemAmount.text = Data.ItemAmount;
                break;
            // Buff rewards leave the main amount empty and put ItemAmount into the localized
            // format on the second line; the point buff uses the same format key as the exp buff.
            case MailData.EITEM_TYPE.ITEM_EXP_BUFF:
                _item.SetSprite("ui_icon_milk_01");
                _item.transform.SetLocalY(10);
                _itemAmount.text = string.Empty;
                _itemAmount2.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_EXP_BUFF_AMOUNT"), Data.ItemAmount);
                break;
            case MailData.EITEM_TYPE.ITEM_POINT_BUFF:
                _item.SetSprite("ui_icon_heartpoint_01");
                _item.transform.SetLocalY(10);
                _itemAmount.text = string.Empty;
                _itemAmount2.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_EXP_BUFF_AMOUNT"), Data.ItemAmount);
                break;
            case MailData.EITEM_TYPE.ITEM_IRON:
                _item.SetSprite("ui_icon_iron_b");
                _item.transform.SetLocalY(10);
                // These material icons are drawn at 0.7 scale.
                _item.scale = new Vector3(0.7f, 0.7f, 1);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _heroWeaponStyle;
                _itemAmount.text = Data.ItemAmount;
                break;
            case MailData.EITEM_TYPE.ITEM_POWDER:
                _item.SetSprite("ui_icon_crystal_b_01");
                _item.transform.SetLocalY(10);
                _item.scale = new Vector3(0.7f, 0.7f, 1);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _crystalStyle;
                _itemAmount.text = Data.ItemAmount;
                break;
            case MailData.EITEM_TYPE.ITEM_PIECE:
                _item.SetSprite("ui_icon_crystal_b_02");
                _item.transform.SetLocalY(10);
                _item.scale = new Vector3(0.7f, 0.7f, 1);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _crystalStyle;
                _itemAmount.text = Data.ItemAmount;
                break;
            case MailData.EITEM_TYPE.ITEM_CRYSTAL:
                _item.SetSprite("ui_icon_crystal_b_03");
                _item.transform.SetLocalY(10);
                _item.scale = new Vector3(0.7f, 0.7f, 1);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _crystalStyle;
                _itemAmount.text = Data.ItemAmount;
                break;
            case MailData.EITEM_TYPE.ITEM_WEAPON_RESET_COUPON:
                _item.SetSprite("ui_icon_hammer_01");
                _item.transform.SetLocalY(10);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _coinStyle;
                _itemAmount.text = Data.ItemAmount;
                break;
            case MailData.EITEM_TYPE.ITEM_MAP_PIECE:
                _item.SetSprite("ui_icon_map_01");
                _item.transform.SetLocalY(10);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _coinStyle;
                _itemAmount.text = Data.ItemAmount;
                break;
            case MailData.EITEM_TYPE.ITEM_CHOICE_HERO:
                _item.SetSprite("ui_icon_soldier_03");
                _item.transform.SetLocalY(0);
                _itemAmount.text = string.Empty;
                break;
            case MailData.EITEM_TYPE.ITEM_CHOICE_WEAPON:
                _item.SetSprite("ui_icon_weapon_03");
                _item.transform.SetLocalY(0);
                _itemAmount.text = string.Empty;
                break;
            case MailData.EITEM_TYPE.ITEM_POINT:
                _item.SetSprite("ui_icon_card_01");
                _item.transform.SetLocalY(10);
                _itemAmount.GetComponent<tk2dTextBoxHelper>().StyleData = _pointStyle;
                _itemAmount.text = Data.ItemAmount;
                break;
            case MailData.EITEM_TYPE.ITEM_ABILITY_BUFF:
                // ItemAmount holds an ability buff id; its MailSendImage gives the icon, and its
                // Count fills the buff time text.
                AbilityBuffDefinition buff = LocalDatabase.Shared.GetDefinition<AbilityBuffDefinition>(Data.ItemAmount);
                _item.SetSprite(buff.MailSendImage);
                _item.transform.SetLocalY(7);
                _itemAmount.text = string.Empty;
                _itemAmount2.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MAIL_BUFF_TIME"), buff.Count);
                break;
            case MailData.EITEM_TYPE.ITEM_RING:
                _item.gameObject.SetActive(false);
                _ringOnly.gameObject.SetActive(true);
                
                _ringOnly.transform.SetLocalY(0);
                _ringOnly.transform.SetLocalX(15);

                // ItemAmount holds a ring definition id; the ring sprite is placed at x 15, y 0,
                // like the bread sprite.
                RingDefinition ring = LocalDatabase.Shared.GetDefinition<RingDefinition>(Data.ItemAmount);
                _ringOnly.SetSprite(ring.textureName);
                _itemAmount.text = string.Empty;
                break;
            case MailData.EITEM_TYPE.ITEM_COSTUME:
                _item.SetSprite("ui_icon_skin_01");
                _item.transform.SetLocalY(0);
                _itemAmount.text = string.Empty;
                break;
        }
    }

    /// <summary>
    /// Hands this row's mail to the owner; Owner is null again after OnDisable until Init runs.
    /// </summary>
    private void OnClick()
    {
        Owner.OnAccept(Data);
    }

    private void OnDisable()
    {
        // Unloads the texture that SetImage loaded and rebuilds the sprite empty.
        if (_senderImage != null && _senderImage.texture != null)
        {
            Resources.UnloadAsset(_senderImage.texture);
            _senderImage.texture = null;
            _senderImage.Clear();
        }
        Owner = null;
    }

    /// <summary>
    /// Drops the references to the style assets.
    /// </summary>
    private void OnDistroy()
    {
        _coinStyle = null;
        _crystalStyle = null;
        _honorStyle = null;
        _heartStyle = null;
        _heroWeaponStyle = null;
        _dungeonKeyStyle = null;
        _ticketStyle = null;
        _pointStyle = null;
    }

    private void SetImage(string textureName)
    {
        // The renderer stays hidden unless the texture below loads, so a failed load shows
        // nothing.
        _senderImage.renderer.enabled = false;

        if (textureName.Contains("."))
        {
            // Cuts the name at its first dot: "face.png" becomes "face" and "a.b.png" becomes "a".
            textureName = textureName.Substring(0, textureName.IndexOf("."));
        }

		// The enum value is formatted by name, so the path is the GMFace bundle name, a slash and
		// the texture name.
		object image = LANDERA.Resources.Load(string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.GMFace, textureName));
		if (image != null)
		{
			_senderImage.renderer.enabled = true;
			_senderImage.texture = (Texture2D)image;
			// Uses one pixel per unit so the sprite is built at the texture's pixel size, then
			// ForceBuild applies the new texture.
			_senderImage.spriteCollectionSize.pixelsPerMeter = 1;
			_senderImage.ForceBuild();
		}
    }


    //loadHelper
    private void Set_tk2dTextMesh(tk2dTextMesh tm, string id)
    {
        string result;

        if (TextLocaleDefinition.TryGetCurrentLocaleText(id, out result))
        {
            tm.text = result;
        }
        else
        {
            tm.text = string.Empty;

            DynamicTextLocaleDefinition.GetCurrentLocaleText(id, (string str) =>
            {
                if (string.IsNullOrEmpty(str) == false)
                {
                    tm.text = str;
                }
                else
                {
                    tm.text = string.Empty;
                }
            });
        }
    }

    /// <summary>
    /// Same lookup as the tk2dTextMesh overload, writing through the SysFontText Text property.
    /// </summary>
    private void Set_tk2dTextMesh(SysFontText tm, string id)
    {
        string result;

        if (TextLocaleDefinition.TryGetCurrentLocaleText(id, out result))
        {
            tm.Text = result;
        }
        else
        {
            tm.Text = string.Empty;

            DynamicTextLocaleDefinition.GetCurrentLocaleText(id, (string str) =>
            {
                if (string.IsNullOrEmpty(str) == false)
                {
                    tm.Text = str;
                }
                else
                {
                    tm.Text = string.Empty;
                }
            });
        }
    }

}
