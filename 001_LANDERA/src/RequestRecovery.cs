/*
 * Holds reward-bearing result requests from Cache until Delete sees their response, so that
 * requests still held can be re-sent and their rewards shown later. Cache accepts only a request
 * whose action is one of seven result actions and keeps it in a container keyed by the request's
 * UniqueKey. The container is loaded from an AES-encrypted JSON file in Start and written back in
 * OnApplicationQuit. Proccess re-sends each held request with HandleResponse as its only handler.
 * Each response removes its entry and turns that mode's result data into reward entries, which
 * ShowRecoveryResult shows in one popup and then empties.
 */
using WELROFEN.Security;
using UnityEngine;
using Procurios.Public;
using System.Collections;
using System.Collections.Generic;
using System;
using GSDefinition = IKeyDefinitionData;

public class RequestRecovery : MonoBehaviour
{
    /// <summary>
    /// Lazily creates a GameObject on first access and keeps it across scene loads with
    /// DontDestroyOnLoad. The component's own Start then loads the saved requests.
    /// </summary>
    static public RequestRecovery Inst
    {
        get
        {
            if (_inst == null)
            {
                var go = new GameObject("_RequestRecovery");
                GameObject.DontDestroyOnLoad(go);
                _inst = go.AddComponent<RequestRecovery>();
            }
            return _inst;
        }
    }

    void Start()
    {
        // Merges requests saved by an earlier run into the container. Anything cached before Start
        // ran stays in place, and loaded entries whose UniqueKey is already present are skipped.
        _container.Load();
    }

    void OnApplicationQuit()
    {
        // With an empty cache this overwrites the file with an empty string, so nothing is
        // reloaded next time.
        _container.Save();
    }

    public void Cache(NetCommunicator.Request request)
    {
        // Only the seven actions in _kSAVE_ACTIONS are kept. Any other request passes through
        // untouched.
        if (false == _kSAVE_ACTIONS.Contains(request.Context.Action))
            return;
        _container.Cache(request);
    }

    public void Delete(NetCommunicator.Response response)
    {
        // Uses the same filter as Cache, so responses for actions that were never cached are
        // ignored.
        if (false == _kSAVE_ACTIONS.Contains(response.request.Context.Action))
            return;
        _container.Delete(response);
    }

    public void Proccess()
    {
        // GetRequests returns null on an empty cache and otherwise a copied array. Because of the
        // copy, the loop never enumerates the dictionary that HandleResponse deletes from, even if
        // a response arrives while the loop is still running.
        NetCommunicator.Request[] requests = _container.GetRequests();
        if (null == requests)
            return;

        foreach (var request in requests)
        {
            // Dropping the existing handlers before adding HandleResponse makes HandleResponse the
            // only handler that sees the reply.
            request.Context.ClearHandler();
            request.Context.OnResponse += HandleResponse;
            request.Call(false);
        }
    }

    void HandleResponse(NetCommunicator.Response res)
    {
        // The entry is removed before parsing, so the request leaves the cache whatever the parse
        // finds.
        Delete(res);

        // Each case turns the mode's stored result object into RewardInfo entries, and
        // guardiandone reads both the battle and dungeon results. An action without a case only
        // gets deleted and adds no rewards.
        switch (res.request.Context.Action)
        {
        case "gamedone":
            ParseBattleResult();
            break;

        case "pvpdone":
            ParsePvPResult();
            break;

        case "raiddone":
            ParseRaidResult();
            break;

        case "dungeondone":
            ParseDungeonResult();
            break;

        case "guardiandone":
            ParseSecretResult();
            break;

        case "smashdone":
            ParseTWResult();
            break;

        case "subscenariodone":
            ParseSoulResult();
            break;
        }

    }

    public void ShowRecoveryResult()
    {
        // With no rewards nothing is shown, but the list is still cleared below.
        if (_rewards.Count > 0)
        {
            var popup = PopupUIManager.Shared.CreatePopup(PopupType.MultiRewardWithMessage).GetComponent<MultiRewardPopup>().SetTitle("TEXT_GET_REWARD_DISCONNECT_TITLE").SetDesc("TEXT_GET_REWARD_DISCONNECT_DESC");
            foreach (var reward in _rewards)
            {
                var view = MultiRewardView.New_WithMessage();
                // Bread and ring icons are drawn from the lobby's collections. A random box with
                // no texture key falls back to the wooden box sprite at half scale, moved 12 units
                // down. Every other type uses the plain SetIcon.
                if (reward.Type == EREWARD_TYPE.BREAD)
                {
                    view.SetIcon(EtcUtils.GetMultiRewardTextureName(reward.Type, reward.Value), LobbyUIManager.Shared.allBreadCollection);
                }
                else if (reward.Type == EREWARD_TYPE.RING)
                {
                    view.SetIcon(EtcUtils.GetMultiRewardTextureName(reward.Type, reward.Value), LobbyUIManager.Shared.allRingCollection);
                }
                else if (reward.Type == EREWARD_TYPE.RANDOMBOX)
                {
                    string key = EtcUtils.GetMultiRewardTextureName(reward.Type, reward.Value);
                    if (string.IsNullOrEmpty(key))
                    {
                        view.Icon.SetSprite("ui_item_woodbox_a_up");
                        view.Icon.scale = Vector3.one * 0.5f;
                        view.Icon.transform.AddLocalY(-12.0f);
                    }
                    else
                    {
                        view.SetIcon(key);
                    }
                }
                else
                {
                    view.SetIcon(EtcUtils.GetMultiRewardTextureName(reward.Type, reward.Value));
                }
                // The item name comes from GetText and is styled by reward type. Every row uses
                // the same item-get postfix text as its description.
                popup.AddView(view.SetItemName(GetText(reward.Type, reward.Value), EtcUtils.GetRewardTextStyle21Not4B(reward.Type)).SetDesc("TEXT_MESSAGE_ITEM_GET_POSTFIX", FontLinker.Get().Font2102));
            }
        }
        // Clearing here means each reward is shown only once. Rewards gathered after this call
        // wait for the next call.
        _rewards.Clear();
    }

    /// <summary>
    /// Currency-like types fill a localized prefix template with the amount, for example GOLD with
    /// value "300" formats the COIN_PREFIX text with "300". Item types look up their definition by
    /// key and return its localized name, while RING always returns the unconfirmed-ring text. An
    /// unknown key or an unlisted type returns an empty string.
    /// </summary>
    string GetText(EREWARD_TYPE type, string value)
    {
        switch (type)
        {
        case EREWARD_TYPE.JEWEL:
            return String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_CRYSTAL_PREFIX"), value);

        case EREWARD_TYPE.GOLD:
            return String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_COIN_PREFIX"), value);

        case EREWARD_TYPE.HEART:
            return String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_MEAT_PREFIX"), value);

        case EREWARD_TYPE.HONOR:
            return String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_HONOR_PREFIX"), value);

        case EREWARD_TYPE.IRON:
            return String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_IRON_PREFIX"), value);

        case EREWARD_TYPE.POWDER:
            return String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_SOUL_POWDER_PREFIX"), value);

        case EREWARD_TYPE.PIECE:
            return String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_SOUL_PIECE_PREFIX"), value);

        case EREWARD_TYPE.CRYSTAL:
            return String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_SOUL_CRYSTAL_PREFIX"), value);

        case EREWARD_TYPE.MAP:
            return String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_MAP_PIECE_PREFIX"), value);

        case EREWARD_TYPE.POINT_BUFF:
            return String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_HERO_POINT_PREFIX"), value);

        case EREWARD_TYPE.ADDSTATITEM:
            AddStatItemDefinition addStatItemDef = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>(value);
            if ( null != addStatItemDef )
                return TextLocaleDefinition.GetCurrentLocaleText(addStatItemDef.Name);
            break;

        case EREWARD_TYPE.BREAD:
            BreadDefinition breadDef = LocalDatabase.Shared.GetDefinition<BreadDefinition>(value);
            if (null != breadDef)
                return TextLocaleDefinition.GetCurrentLocaleText(breadDef.name);
            break;

        case EREWARD_TYPE.WEAPON:
            BattleWeaponDefinition weaponDef = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(value);
            if (null != weaponDef)
                return TextLocaleDefinition.GetCurrentLocaleText(weaponDef.name);
            break;

        case EREWARD_TYPE.HERO:
            BattleCharacterDefinition charDef = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(value);
            if (null != charDef)
                return TextLocaleDefinition.GetCurrentLocaleText(charDef.name);
            break;

        case EREWARD_TYPE.RANDOMBOX:
            if (GlobalSettingData.Shared.RandomboxTable.ContainsKey(value))
                return TextLocaleDefinition.GetCurrentLocaleText(GlobalSettingData.Shared.RandomboxTable[value].Text);
            break;

        case EREWARD_TYPE.RING:
            return TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_UNCONFIRMED");
        }
        return string.Empty;
    }

    /// <summary>
    /// Walks every chest list of the stored battle result. Item ids go through the AddTo helpers,
    /// which skip empty ids, and gold, map and honor amounts are added only when they are above
    /// zero. GainGoldAmount becomes its own GOLD entry, so one battle can produce several GOLD rows
    /// that are never summed.
    /// </summary>
    void ParseBattleResult()
    {
        var result = BattleResultData.Get();
        if (null == result)
            return;

        foreach (var breadResult in result.BreadChestResults)
            AddToBread(breadResult.breadId);

        foreach (var heroResult in result.HeroChestResults)
            AddToHero(heroResult.heroId);

        foreach (var ringResult in result.RingChestResults)
        {
            AddToRing(ringResult.ringId);
            if (ringResult.goldAmount > 0)
                _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.GOLD, Value = ringResult.goldAmount.ToString() });
        }

        foreach (var weaponResult in result.WeaponChestResults)
        {
            AddToWeapon(weaponResult.weaponId);
            if (weaponResult.goldAmount > 0)
                _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.GOLD, Value = weaponResult.goldAmount.ToString() });
        }

        foreach (var secretResult in result.SecretChestResults)
        {
            AddToFruit(secretResult.fruitId);
            if (secretResult.mapAmount > 0)
                _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.MAP, Value = secretResult.mapAmount.ToString() });
        }

        // A treasure chest can give a bread and a weapon together, plus gold and honor.
        foreach (BattleResultData.TreasureChestResult tsResult in result.TreasureChestResults)
        {
            AddToBread(tsResult.breadId);
            AddToWeapon(tsResult.weaponId);
            if (tsResult.goldAmount > 0)
                _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.GOLD, Value = tsResult.goldAmount.ToString() });
            if (tsResult.honor > 0)
                _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.HONOR, Value = tsResult.honor.ToString() });
        }

        if (result.GainGoldAmount > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.GOLD, Value = result.GainGoldAmount.ToString() });
    }

    void ParsePvPResult()
    {
        var result = PvPResultData.Get();
        if (null == result)
            return;

        // Honor is the gain between the two readings: before 120 and current 150 gives 30. A loss
        // or no change adds nothing, and the float is stored through ToString.
        float honor = result.CurrentHonor - result.BeforeHonor;
        if (honor > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.HONOR, Value = honor.ToString() });
        if (result.RewardHeart > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.HEART, Value = result.RewardHeart.ToString() });
    }

    void ParseRaidResult()
    {
        var result = RaidResult.Get();
        if (null == result)
            return;

        // Each myReward entry can add gold, a ring and a weapon.
        foreach (var reward in result.myReward)
        {
            if (reward.goldAmount > 0)
                _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.GOLD, Value = reward.goldAmount.ToString() });
            AddToRing(reward.ringId);
            AddToWeapon(reward.weaponId);
        }
    }

    void ParseDungeonResult()
    {
        var result = DungeonResultData.Get();
        if (null == result)
            return;

        // The grade lists hold keys that the AddTo helpers resolve, and Fruit is a single optional
        // key. Each numeric amount is added only when it is positive. RandomBox is kept as its raw
        // key, which GetText and ShowRecoveryResult look up in RandomboxTable.
        foreach (var key in result.HeroGrade)
            AddToHero(key);

        foreach (var key in result.WeaponGrade)
            AddToWeapon(key);

        foreach (var key in result.BreadGrade)
            AddToBread(key);

        AddToFruit(result.Fruit);

        if (result.crystal > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.CRYSTAL, Value = result.crystal.ToString() });
        if (result.Gold > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.GOLD, Value = result.Gold.ToString() });
        if (result.Honor > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.HONOR, Value = result.Honor.ToString() });
        if (result.iron > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.IRON, Value = result.iron.ToString() });
        if (result.Jewel > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.JEWEL, Value = result.Jewel.ToString() });
        if (result.Map > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.MAP, Value = result.Map.ToString() });
        if (result.piece > 0 )
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.PIECE, Value = result.piece.ToString() });
        if (result.powder > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.POWDER, Value = result.powder.ToString() });
        if (!String.IsNullOrEmpty(result.RandomBox))
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.RANDOMBOX, Value = result.RandomBox });
    }

    void ParseSecretResult()
    {
        // Runs both parsers because a guardian result is read from both the battle and dungeon
        // data. Their rewards are appended in that order.
        ParseBattleResult();
        ParseDungeonResult();
    }

    void ParseTWResult()
    {
        var result = TWRewardData.Get();
        if (null == result)
            return;

        // A smash result carries at most one reward, already typed by the server data, and a type
        // of NONE adds nothing.
        if (result.rewardType != EREWARD_TYPE.NONE)
            _rewards.Add(new RewardInfo { Type = result.rewardType, Value = result.val.ToString() });
    }

    /// <summary>
    /// Has the same shape as the dungeon parser but reads SoulResultData, which has no Fruit or Map
    /// and uses capitalised field names.
    /// </summary>
    void ParseSoulResult()
    {
        var result = SoulResultData.Get();
        if (null == result)
            return;

        foreach (var key in result.HeroGrade)
            AddToHero(key);

        foreach (var key in result.WeaponGrade)
            AddToWeapon(key);

        foreach (var key in result.BreadGrade)
            AddToBread(key);

        if (result.Crystal > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.CRYSTAL, Value = result.Crystal.ToString() });
        if (result.Gold > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.GOLD, Value = result.Gold.ToString() });
        if (result.Honor > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.HONOR, Value = result.Honor.ToString() });
        if (result.Iron > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.IRON, Value = result.Iron.ToString() });
        if (result.Jewel > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.JEWEL, Value = result.Jewel.ToString() });
        if (result.Piece > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.PIECE, Value = result.Piece.ToString() });
        if (result.Powder > 0)
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.POWDER, Value = result.Powder.ToString() });
        if (!String.IsNullOrEmpty(result.RandomBox))
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.RANDOMBOX, Value = result.RandomBox });
    }

    /// <summary>
    /// Resolves the key in two steps: first as a BattleUnitDefinition, taking its character's key,
    /// then as a BattleCharacterDefinition. Either way Value ends up as a character key, which
    /// GetText later looks up as a BattleCharacterDefinition. An empty or unknown key adds nothing.
    /// </summary>
    void AddToHero(string key)
    {
        if (string.IsNullOrEmpty(key))
            return;

        BattleUnitDefinition unit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(key);
        if (null != unit)
        {
            // GSDefinition is the IKeyDefinitionData alias from the using directives, and it is
            // used here to read the definition key name.
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.HERO, Value = (unit.character as GSDefinition).GetDefinitionKeyName() });
            return;
        }

        BattleCharacterDefinition character = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(key);
        if (null != character)
        {
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.HERO, Value = character.GetDefinitionKeyName() });
            return;
        }
    }

    /// <summary>
    /// Uses the same two-step lookup: an owned weapon maps to its weaponDefinition key, otherwise
    /// the key is tried as a BattleWeaponDefinition.
    /// </summary>
    void AddToWeapon(string key)
    {
        if (string.IsNullOrEmpty(key))
            return;

        OwnedWeaponDefinition ow = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(key);
        if (null != ow)
        {
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.WEAPON, Value = (ow.weaponDefinition as GSDefinition).GetDefinitionKeyName() });
            return;
        }

        BattleWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(key);
        if (null != weapon)
        {
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.WEAPON, Value = weapon.GetDefinitionKeyName() });
            return;
        }
    }

    /// <summary>
    /// An owned bread maps to its breadDefinition key, otherwise the key is tried as a
    /// BreadDefinition. The stored key is what GetText and the bread icon lookup use.
    /// </summary>
    void AddToBread(string key)
    {
        if (string.IsNullOrEmpty(key))
            return;

        OwnedBreadDefinition ob = LocalDatabase.Shared.GetDefinition<OwnedBreadDefinition>(key);
        if (null != ob)
        {
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.BREAD, Value = (ob.breadDefinition as GSDefinition).GetDefinitionKeyName() });
            return;
        }

        BreadDefinition bread = LocalDatabase.Shared.GetDefinition<BreadDefinition>(key);
        if (null != bread)
        {
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.BREAD, Value = bread.GetDefinitionKeyName() });
            return;
        }
    }

    /// <summary>
    /// Fruit rewards are stat items. An AddStatItemData maps to its Definition's key, otherwise the
    /// key is tried as an AddStatItemDefinition, and the entry is typed ADDSTATITEM.
    /// </summary>
    void AddToFruit(string key)
    {
        if (string.IsNullOrEmpty(key))
            return;

        AddStatItemData ad = LocalDatabase.Shared.GetDefinition<AddStatItemData>(key);
        if (null != ad)
        {
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.ADDSTATITEM, Value = (ad.Definition as GSDefinition).GetDefinitionKeyName() });
            return;
        }

        AddStatItemDefinition def = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>(key);
        if (null != def)
        {
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.ADDSTATITEM, Value = def.GetDefinitionKeyName() });
            return;
        }
    }

    /// <summary>
    /// An owned ring maps to its ringDefinition key, otherwise the key is tried as a
    /// RingDefinition. GetText ignores this key for rings, but the icon lookup uses it.
    /// </summary>
    void AddToRing(string key)
    {
        if (string.IsNullOrEmpty(key))
            return;

        OwnedRingDefinition or = LocalDatabase.Shared.GetDefinition<OwnedRingDefinition>(key);
        if (null != or)
        {
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.RING, Value = (or.ringDefinition as GSDefinition).GetDefinitionKeyName() });
            return;
        }

        RingDefinition ring = LocalDatabase.Shared.GetDefinition<RingDefinition>(key);
        if (null != ring)
        {
            _rewards.Add(new RewardInfo { Type = EREWARD_TYPE.RING, Value = ring.GetDefinitionKeyName() });
            return;
        }
    }

    #region 변수

    static private RequestRecovery _inst;

    /// <summary>
    /// These are exactly the actions HandleResponse has cases for. An action added here also needs
    /// a matching case there for its rewards to be parsed.
    /// </summary>
    private readonly HashSet<string> _kSAVE_ACTIONS = new HashSet<string> {
        "gamedone", "pvpdone", "raiddone", "dungeondone", "guardiandone", "smashdone", "subscenariodone"
    };
    private RequestContainer _container = new RequestContainer();

    /// <summary>
    /// Value holds an amount as text for currency types, and a definition or random-box key for
    /// item types.
    /// </summary>
    struct RewardInfo
    {
        public EREWARD_TYPE Type;
        public string Value;
    }
    /// <summary>
    /// HandleResponse adds to this across any number of responses, and ShowRecoveryResult empties
    /// it.
    /// </summary>
    private List<RewardInfo> _rewards = new List<RewardInfo>();

    #endregion //-------------------------------------------------------------

    /// <summary>
    /// Maps each request by Context.UniqueKey and handles the file form: a JSON array of objects
    /// with param, action, req_index and tag, AES-encrypted and stored as the file recon with the
    /// bytes extension.
    /// </summary>
    class RequestContainer
    {
        #region 변수

        private const string _kKEY_PARAM = "param";
        private const string _kKEY_ACTION = "action";
        private const string _kKEY_REQ_INDEX = "req_index";
        private const string _kKEY_TAG = "tag";
        private const string _kFILE_NAME = "recon";
        private const string kAES_KEY = "AES_KEY_PLACEHOLDER";
        private const string kAES_IV = "AES_IV_PLACEHOLDER";

        private Dictionary<string, NetCommunicator.Request> _cache = new Dictionary<string, NetCommunicator.Request>();

        #endregion //-------------------------------------------------------------

        public void Cache(NetCommunicator.Request request)
        {
            // The first request under a key is kept. A later one with the same UniqueKey is
            // ignored rather than replacing it.
            string key = request.Context.UniqueKey;
            if (_cache.ContainsKey(key) == false)
                _cache.Add(key, request);
        }

        public void Delete(NetCommunicator.Response response)
        {
            string key = response.request.Context.UniqueKey;
            if (_cache.ContainsKey(key))
                _cache.Remove(key);
        }

        public NetCommunicator.Request[] GetRequests()
        {
            // Returns null rather than an empty array when there is nothing to resend, so callers
            // must check for null.
            if (_cache.Count <= 0)
                return null;

            NetCommunicator.Request[] requests = new NetCommunicator.Request[_cache.Count];
            _cache.Values.CopyTo(requests, 0);
            return requests;
        }

        public void Load()
        {
            string data = LocalDataSaveManager.Shared.FileLoadToString(_kFILE_NAME, true, LocalDataSaveManager.EFILE_EXTENSION.bytes);
            if (!string.IsNullOrEmpty(data))
            {
                // Each step stops on failure: no file, an empty decrypt result, or JSON that is
                // not an array leaves the cache unchanged.
                string decrypted = Cryptography.Inst.AESDecrypt256(data);
                if (!String.IsNullOrEmpty(decrypted))
                {
                    ArrayList arr = JSON.JsonDecode(decrypted) as ArrayList;
                    if (null != arr)
                        Parse(arr);
                }
            }
        }

        public void Save()
        {
            ArrayList arr = new ArrayList();
            foreach (var req in _cache.Values)
            {
                Hashtable item = new Hashtable();
                // param is written only when present, so Parse leaves it null on reload.
                if (null != req.Parameters)
                    item[_kKEY_PARAM] = req.Parameters;
                item[_kKEY_ACTION] = req.Context.Action;
                item[_kKEY_REQ_INDEX] = req.Context.RequestIndex;
                item[_kKEY_TAG] = req.Context.TagID;
                arr.Add(item);
            }

            // An empty cache writes an empty string without encryption, and Load treats that as no
            // data.
            string stringToSave = arr.Count > 0 ? JSON.JsonEncode(arr) : String.Empty;
            LocalDataSaveManager.Shared.FileWrite(_kFILE_NAME, String.IsNullOrEmpty(stringToSave) ? stringToSave : Cryptography.Inst.AESEncrypt256(stringToSave), true, LocalDataSaveManager.EFILE_EXTENSION.bytes);
        }

        void Parse(ArrayList arr)
        {
            if (null == arr)
                return;

            // Each element is cast to Hashtable. Keys missing from an entry keep the defaults:
            // null param, empty action and tag, index 0.
            foreach (Hashtable item in arr)
            {
                Hashtable param = null;
                string action = string.Empty;
                string tag = string.Empty;
                long reqIndex = 0;

                foreach (string key in item.Keys)
                {
                    switch (key)
                    {
                    case _kKEY_PARAM:
                        param = (item[key] as Hashtable);
                        break;
                    case _kKEY_ACTION:
                        action = item[key] as string;
                        break;
                    case _kKEY_REQ_INDEX:
                        // The value is unboxed as float and then widened to long, so the decoded
                        // number must be a boxed float. A float holds every whole number exactly
                        // only up to 16,777,216.
                        reqIndex = (long)((float)item[key]);
                        break;
                    case _kKEY_TAG:
                        tag = item[key] as string;
                        break;
                    }
                }


                // Rebuilt from the saved action, parameters and tag. RequestIndex is set before
                // UniqueKey is read, so any part of the key that depends on it matches the saved
                // request.
                NetCommunicator.Request request = NetCommunicator.NewRequest(action, param, tag);
                request.Context.RequestIndex = reqIndex;
                string key_ = request.Context.UniqueKey;
                // An entry already in the cache wins over the loaded copy.
                if (_cache.ContainsKey(key_) == false)
                    _cache.Add(key_, request);
            }
        }
    }
}
