/*
 * Serves as the scene-wide resource hub. Awake stores the one instance in a static field and
 * caches shaders by name, and Start registers it with SceneSharedObjectManager. It hands out
 * cached assets: weapon sprite collections with reference counting, FBX prefab instances, unit
 * materials per skin and shader, and prefabs kept in static tables. Purge methods drop or destroy
 * these assets. The pool setup methods fill two GameObjectPoolManagers with skill effects, default
 * VFX, UI items and foe units, and an isPooling flag makes GrabPoolObject return null while most
 * of them run. Update counts memory warnings and, outside the lobby, starts an asynchronous unload
 * of unused assets once 20 have arrived.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResourceManager : MonoBehaviour, ISceneSharedObject
{
    /// <summary>
    /// The six collection keys index both cache-flag dictionaries and are also passed to
    /// ReferenceCounter and SpriteCollectionCacheManager, so each string must match the name those
    /// managers use, spelled exactly as written here.
    /// </summary>
    const string _kBOW = "BOWcollection";
    const string _kGUN = "GUNcollection";
    const string _kHAM = "HAMMERcollection";
    const string _kORB = "ORBcollection";
    const string _kSTA = "STAFFcolldection";
    const string _kSWO = "SWORDcolldection";


	/// <summary>
	/// Used as the UserTag of pool contexts that hold foe units, which PoolingStage and
	/// PoolingGuardian create.
	/// </summary>
	public const string kFOE_UNIT = "foe.unit";
	/// <summary>
	/// Has two uses: it is the UserTag of skill effect pool contexts, and it is the Hashtable key
	/// read from sequential action pattern entries in PoolingSkill.
	/// </summary>
	public const string kSKILL = "skill";

    /// <summary>
    /// InitSharedShader passes each kSHADER name to Shader.Find and stores the result under that
    /// same name in cachedShaders. That table is the only set of names GetSharedShader can resolve.
    /// </summary>
    public const string kSHADER_PARTICLE_NORMAL = "FenvoRa/ParticleNormal";

    public const string kSHADER_PARTICLE_ADDITIVE = "FenvoRa/ParticleAdditive";

    public const string kSHADER_PARTICLE_ALPHABLENDED = "Mobile/Particles/Alpha Blended";

    public const string kSHADER_PARTICLE_OVERLAY = "Photoshop/Overlay";

    public const string kSHADER_OUTLINE_SHADOW = "FenvoRa/OutlineShadow";

    public const string kSHADER_GHOST = "Dev/Ghost";

    public const string kSHADER_GHOST_OUTLINE = "Dev/Ghost_OutlineShadow";
    
    public const string kSHADER_DIFFUSE_CUTOUT = "Dev/DiffuseCutout";

    public const string kSHADER_OUTLINE_SHADOW_TEST = "FenvoRa/OutlineShadowTest";

    public const string kSHADER_BLEND_VERTEX_COLOR_TEST = "FenvoRa/BlendVertexColorDepth_Test";

    public const string kSHADER_BLEND_VERTEX_COLOR = "FenvoRa/BlendVertexColorDepth";

    public const string kSHADER_FBX_DARK_PRINTER = "FenvoRa/FBXDarkPrinter";

    /// <summary>
    /// Awake sets it and DisposeSharedObject clears it. Awake throws while it is still set, so a
    /// second instance can only start after the first has been disposed.
    /// </summary>
    protected static ResourceManager _shared = null;

    public static ResourceManager Shared
    {
        get
        {
            return _shared;
        }
    }

    /// <summary>
    /// Awake assigns it as the DefaultPoolRoot of both pool managers.
    /// </summary>
    public Transform tmPoolLayer;

    #region Weapon Sprite Collections

    /// <summary>
    /// GetWeaponSpriteCollection returns these inspector references, and fills their
    /// spriteCollection from SpriteCollectionCacheManager the first time each one is requested on
    /// this instance.
    /// </summary>
    public tk2dSpriteCollection weaponBOWcol;

    public tk2dSpriteCollection weaponSWORDcol;

    public tk2dSpriteCollection weaponSTAFFcol;

    public tk2dSpriteCollection weaponGUNcol;

    public tk2dSpriteCollection weaponHAMMERcol;

    public tk2dSpriteCollection weaponORBcol;

    #endregion

    [SerializeField]
    private tk2dSpriteCollectionData _allFaceCollection;
    [SerializeField]
    private tk2dSpriteCollectionData _allSkillCollection;
    [SerializeField]
    private tk2dSpriteCollectionData _allRingCollection;

    /// <summary>
    /// True while the asynchronous unload coroutine runs. UnloadUnusedAssets checks it, so only one
    /// unload started here runs at a time.
    /// </summary>
    private bool _isInOperation = false;


    public Material sharedSilhouetteMaterial;

    /// <summary>
    /// This dictionary is static, so it spans every ResourceManager instance in the process. Once a
    /// key is true, ReferenceCounter.Increase is not called for it again, and nothing in this class
    /// sets it back to false.
    /// </summary>
    private static Dictionary<string, bool> _sharedCacheInfo = new Dictionary<string, bool>()
    {
        {_kBOW,false},
        {_kGUN,false},
        {_kHAM,false},
        {_kORB,false},
        {_kSTA,false},
        {_kSWO,false},
    };
    /// <summary>
    /// Belongs to one instance. A key turns true the first time its collection is handed out, so
    /// the spriteCollection assignment happens at most once per instance and key.
    /// </summary>
    private Dictionary<string, bool> _instanceCacheInfo = new Dictionary<string, bool>()
    {
        {_kBOW,false},
        {_kGUN,false},
        {_kHAM,false},
        {_kORB,false},
        {_kSTA,false},
        {_kSWO,false},
    };


    /// <summary>
    /// Keyed by "Fbx/" plus the prefab path. The values are loaded prefabs, not instances, so
    /// GetFBX creates a new copy on every call.
    /// </summary>
    protected Dictionary<string, UnityEngine.Object> fbxCacheTable = new Dictionary<string, UnityEngine.Object>();

    /// <summary>
    /// Owns the materials that GetUnitSkinMaterial creates. Both purge methods unload their
    /// textures and destroy them, so callers must not use them after a purge.
    /// </summary>
    public Dictionary<string, Material> unitMaterialTable = new Dictionary<string, Material>();

    /// <summary>
    /// defaultPoolManager holds hero skills, default VFX and UI items. stagePoolManager holds foe
    /// units and their skills, and it is purged at the start of PoolingStage and PoolingGuardian.
    /// </summary>
    public GameObjectPoolManager defaultPoolManager = new GameObjectPoolManager();
    public GameObjectPoolManager stagePoolManager = new GameObjectPoolManager();

    /// <summary>
    /// Set while PoolingDefault, PoolingUI, PoolingStage or PoolingGuardian runs. GrabPoolObject
    /// returns null while it is true.
    /// </summary>
    private bool isPooling = false;

    /// <summary>
    /// Definition names that PoolingDefaultEffect looks up in LocalDatabase; blank entries are
    /// skipped there.
    /// </summary>
    private string[] kDefaultEffects = {
        "VFX_MAGICAL_IMMUNE_SHORT_R",
        "VFX_MAGICAL_IMMUNE_SHORT",
        "VFX_PHYSICAL_IMMUNE_SHORT_R",
        "VFX_PHYSICAL_IMMUNE_SHORT",
        "VFX_SPECIAL_EFFECT",
        "VFX_PURIFY"
    };

    public void RegisterToSceneSharedObjectManager()
    {
        SceneSharedObjectManager.Register(this);
    }
    public void DisposeSharedObject()
    {
        _shared = null;
    }

    public tk2dSpriteCollectionData AllFaceCollection
    {
        get
        {
            return _allFaceCollection;
        }
    }

    public tk2dSpriteCollectionData AllSkillCollection
    {
        get
        {
            return _allSkillCollection;
        }
    }

    public tk2dSpriteCollectionData AllRingCollection
    {
        get
        {
            return _allRingCollection;
        }
    }
    #region Life Cycle

    void Awake()
    {
        // A bare Exception stops this Awake before it overwrites the instance that is already
        // registered.
        if (_shared != null)
        {
            throw new Exception();
        }
        _shared = this;
        // Fills cachedShaders and creates the silhouette material. GetUnitSkinMaterial and
        // GetSharedShader depend on this having run.
        InitSharedShader();

        // Both managers share one root transform for their pooled objects.
        defaultPoolManager.DefaultPoolRoot = tmPoolLayer;
        stagePoolManager.DefaultPoolRoot = tmPoolLayer;
    }

    void Start()
    {
        RegisterToSceneSharedObjectManager();
    }

    void Update()
    {
        // Outside the lobby, the unload starts once ReceivedMemoryWarning has been called 20
        // times. Example: the 20th warning arrives, so the next frame starts the unload and the
        // counter drops back to 0. If an unload is already running, the counter is not reset, and
        // the check repeats every frame until that unload finishes.
        if (GlobalSceneManager.Shared.CurrentSceneType != SceneType.LOBBY)
        {
            if (countMemoryWarning >= 20)
            {
                UnloadUnusedAssets();
            }
        }
    }

    public void UnloadUnusedAssets()
    {
        if (!_isInOperation)
        {
            // StartCoroutine with a string finds the method by its name, so renaming
            // Co_UnloadUnusedAssets breaks this call without a compile error.
            StartCoroutine("Co_UnloadUnusedAssets");
            // Resetting right after the start stops Update from calling again until 20 new
            // warnings arrive.
            SetFalseIsMemoryWarning();
        }
    }

    private IEnumerator Co_UnloadUnusedAssets()
    {
        // The flag stays set across the yield and is cleared only when the AsyncOperation
        // completes.
        _isInOperation = true;
        AsyncOperation ao = Resources.UnloadUnusedAssets();
        yield return ao;
        _isInOperation = false;
    }

    void OnDestroy()
    {
        // Purges both pools and drops the cached materials, shaders and monster FBX prefabs, along
        // with the inspector references. _shared is left for DisposeSharedObject to clear.
        defaultPoolManager.PurgeAll();
        defaultPoolManager = null;

        sharedSilhouetteMaterial = null;

        stagePoolManager.PurgeAll();
        stagePoolManager = null;

        PurgeCachedUnitMaterials();
        PurgeSharedShaders();
        PurgeFbxMonsters();

        _allFaceCollection = null;
        _allSkillCollection = null;
        _allRingCollection = null;

        tmPoolLayer = null;
        weaponBOWcol = weaponSWORDcol = weaponSTAFFcol = weaponGUNcol = weaponHAMMERcol = weaponORBcol = null;
    }

    #endregion

    #region Cache

    public tk2dSpriteCollection GetWeaponSpriteCollection(string weapon_category_name)
    {
        // "CAT_X" and "X" select the same collection, and an unknown name returns null. Each case
        // follows the same steps. If the field is set and this instance has not served it yet, the
        // instance flag is set, one process-wide reference is taken on the first use ever, and the
        // collection data is pulled from SpriteCollectionCacheManager. Later calls return the
        // field as it is. A null field leaves the flags false and returns null.
        switch (weapon_category_name)
        {
            case "CAT_BOW":
            case "BOW":
                // Example: the first "BOW" request in the process increases the BOWcollection
                // count. A later instance's first "CAT_BOW" request only reassigns
                // spriteCollection.
                if (weaponBOWcol != null && !_instanceCacheInfo[_kBOW])
                {
                    _instanceCacheInfo[_kBOW] = true;
                    if (!_sharedCacheInfo[_kBOW])
                    {
                        ReferenceCounter.Inst.Increase(_kBOW);
                        _sharedCacheInfo[_kBOW] = true;
                    }
                    weaponBOWcol.spriteCollection = SpriteCollectionCacheManager.Inst.Get(_kBOW);
                }
                return weaponBOWcol;

            case "CAT_SWORD":
            case "SWORD":
                if (weaponSWORDcol != null && !_instanceCacheInfo[_kSWO])
                {
                    _instanceCacheInfo[_kSWO] = true;
                    if (!_sharedCacheInfo[_kSWO])
                    {
                        ReferenceCounter.Inst.Increase(_kSWO);
                        _sharedCacheInfo[_kSWO] = true;
                    }
                    weaponSWORDcol.spriteCollection = SpriteCollectionCacheManager.Inst.Get(_kSWO);
                }
                return weaponSWORDcol;

            case "CAT_STAFF":
            case "STAFF":
                if (weaponSTAFFcol != null && !_instanceCacheInfo[_kSTA])
                {
                    _instanceCacheInfo[_kSTA] = true;
                    if (!_sharedCacheInfo[_kSTA])
                    {
                        ReferenceCounter.Inst.Increase(_kSTA);
                        _sharedCacheInfo[_kSTA] = true;
                    }
                    weaponSTAFFcol.spriteCollection = SpriteCollectionCacheManager.Inst.Get(_kSTA);
                }
                return weaponSTAFFcol;

            case "CAT_HAMMER":
            case "HAMMER":
                if (weaponHAMMERcol != null && !_instanceCacheInfo[_kHAM])
                {
                    _instanceCacheInfo[_kHAM] = true;
                    if (!_sharedCacheInfo[_kHAM])
                    {
                        ReferenceCounter.Inst.Increase(_kHAM);
                        _sharedCacheInfo[_kHAM] = true;
                    }
                    weaponHAMMERcol.spriteCollection = SpriteCollectionCacheManager.Inst.Get(_kHAM);
                }
                return weaponHAMMERcol;

            case "CAT_ORB":
            case "ORB":
                if (weaponORBcol != null && !_instanceCacheInfo[_kORB])
                {
                    _instanceCacheInfo[_kORB] = true;
                    if (!_sharedCacheInfo[_kORB])
                    {
                        ReferenceCounter.Inst.Increase(_kORB);
                        _sharedCacheInfo[_kORB] = true;
                    }
                    weaponORBcol.spriteCollection = SpriteCollectionCacheManager.Inst.Get(_kORB);
                }
                return weaponORBcol;

            case "CAT_GUN":
            case "GUN":
                if (weaponGUNcol != null && !_instanceCacheInfo[_kGUN])
                {
                    _instanceCacheInfo[_kGUN] = true;
                    if (!_sharedCacheInfo[_kGUN])
                    {
                        ReferenceCounter.Inst.Increase(_kGUN);
                        _sharedCacheInfo[_kGUN] = true;
                    }
                    weaponGUNcol.spriteCollection = SpriteCollectionCacheManager.Inst.Get(_kGUN);
                }
                return weaponGUNcol;

            default:
                return null;
        }
    }

    public GameObject GetFBX(string prefab_path)
    {
        // The cache key uses the literal prefix "Fbx/", which PurgeFbxMonsters matches on, while
        // the load path starts with UBundleManager.EJOB.Fbx. Example: "MON_01" gives the key
        // "Fbx/MON_01", which contains "/MON".
        var key = string.Format("Fbx/{0}",prefab_path);
        GameObject go = null;

        if (!fbxCacheTable.ContainsKey(key))
        {
            var prefab = LANDERA.Resources.Load(string.Format("{0}/{1}", UBundleManager.EJOB.Fbx, prefab_path));
            // A cache miss loads the prefab, instantiates it and stores the prefab. A hit
            // instantiates from the stored prefab without loading again.
            go = UnityEngine.Object.Instantiate(prefab) as GameObject;
            fbxCacheTable.Add(key, prefab);
        }
        else
        {
            go = UnityEngine.Object.Instantiate(fbxCacheTable[key]) as GameObject;
        }

        return go;
    }

    public void PurgeFbxMonsters()
    {
        // Keys are collected first and removed in a second loop, because removing from a
        // Dictionary while enumerating it throws InvalidOperationException. Only the prefab
        // references are dropped; instances already created are not touched.
        var list = new List<string>();
        foreach (var key in fbxCacheTable.Keys)
        {
            if (key.Contains("/MON"))
            {
                list.Add(key);
            }
        }
        foreach (var key in list)
        {
            fbxCacheTable.Remove(key);
        }
    }

    /// <summary>
    /// The cache key is the resource path joined with the shader name, so one skin texture can have
    /// one material per shader. For example, "SKIN/a" + "FenvoRa/FBXDarkPrinter".
    /// </summary>
    public Material GetUnitSkinMaterial(string skin_texture_name, string shader_name = null, BattleArmySide side = BattleArmySide.UNKNOWN)
    {
        var resourcePath = string.Format("SKIN/{0}", skin_texture_name);

        if(shader_name == null)
        {
            // With no shader given, Soul and Secret scenes draw right-side units with the
            // vertex-color test shader and every other side with the dark-printer shader. All
            // other scenes use dark-printer.
            if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.Soul || GlobalSceneManager.Shared.CurrentSceneType == SceneType.Secret)
            {
                if (side == BattleArmySide.RIGHT_SIDE)
                {
                    shader_name = kSHADER_BLEND_VERTEX_COLOR_TEST;
                }
                else
                {
                    shader_name = kSHADER_FBX_DARK_PRINTER;
                }
            }
            else
            {
                shader_name = kSHADER_FBX_DARK_PRINTER;
            }
            
        }

        var key = resourcePath + shader_name;

        Material mat = null;

        if (unitMaterialTable.ContainsKey(key))
        {
            mat = unitMaterialTable[key];
        }
        else
        {
            // GetSharedShader resolves only names that InitSharedShader cached, so an explicit
            // shader_name must be one of those.
            mat = new Material(GetSharedShader(shader_name));


            var assetKey = skin_texture_name;
            var index = assetKey.LastIndexOf('/');
            if (index > 0)
            {
                assetKey = assetKey.Substring(index + 1);
            }

            // The texture is loaded from "SKIN/<name>" through LANDERA.Resources. The purge
            // methods later release it with Resources.UnloadAsset.
            var tex = LANDERA.Resources.Load<Texture2D>(resourcePath);

            mat.mainTexture = tex;

            // Later calls with the same skin and shader get this same Material, so every unit
            // using the pair shares it.
            unitMaterialTable[key] = mat;
        }
        return mat;
    }

    public void PurgeCachedUnitMaterials()
    {
        // Each texture is detached before it is unloaded, and then the material is destroyed
        // immediately. After the loop the table is cleared and an unload of unused assets is
        // started; its AsyncOperation is not awaited.
        foreach (var mat in unitMaterialTable.Values)
        {
            var tex = mat.mainTexture;
            mat.mainTexture = null;
            if (tex != null)
            {
                Resources.UnloadAsset(tex);
            }
            MonoBehaviour.DestroyImmediate(mat);
        }
        unitMaterialTable.Clear();
        Resources.UnloadUnusedAssets();
    }

    public void PurgeMaterialsExclusivePlayers()
    {
        // Keeps every cached material that some renderer under a hero uses as its sharedMaterial,
        // which is the renderer's first material, and destroys the rest with their textures.
        // Example: 5 cached materials with 2 in use by heroes means 3 are destroyed and "3
        // removed" is logged.
        var battleUnits = BattleContext.Shared.GetHeroes();
        var retained = new List<Material>();
        foreach (var u in battleUnits)
        {
            var rs = u.gameObject.GetComponentsInChildren<Renderer>();
            foreach (var r in rs)
            {
                retained.Add(r.sharedMaterial);
            }
        }

        var removeTargets = new List<string>();

        // Removal is deferred to the next loop because the dictionary cannot change while it is
        // being enumerated.
        foreach (var kv in unitMaterialTable)
        {
            if (retained.IndexOf(kv.Value) != -1)
            {
                continue;
            }
            removeTargets.Add(kv.Key);
        }

        foreach (var key in removeTargets)
        {
            var mat = unitMaterialTable[key];
            var tex = mat.mainTexture;
            mat.mainTexture = null;
            if (tex != null)
            {
                Resources.UnloadAsset(tex);
                tex = null;
            }
            MonoBehaviour.DestroyImmediate(mat);
            unitMaterialTable.Remove(key);
        }
        Debug.LogWarning("[MATERIAL CLEANUP] " + removeTargets.Count + " removed");
    }
    #endregion

    #region Pool

    public GameObject GrabPoolObject(string pool_key)
    {
        // The default manager is checked first, then the stage manager, so a key present in both
        // comes from the default pool. Null is returned while pooling, when neither manager has
        // the key, or when Grab yields no item.
        if (isPooling)
        {
            return null;
        }

        GameObjectPoolManager manager = defaultPoolManager;
        if (!defaultPoolManager.ExistPoolContext(pool_key))
        {
            if (stagePoolManager.ExistPoolContext(pool_key))
            {
                manager = stagePoolManager;
            }
            else
            {
                manager = null;
            }
        }

        if (manager == null) return null;

        if (manager.ExistPoolContext(pool_key))
        {
            GameObjectPoolItem item = manager.GetOrNewPoolContext(pool_key).Grab();

            if (item != null)
            {
                return item.gameObject;
            }
        }

        return null;
    }

    public void PoolingDefault()
    {
        // Grabs are blocked for the whole setup. PVP and RPvP add the enemies' skills, RAID adds
        // the friends' skills, and each of these adds its own sister through SisterSkillHandler.
        // The final Pooling(null, 2) runs after every context has been registered.
        isPooling = true;
        var units = BattleContext.Shared.GetHeroes();
        foreach (BattleUnit u in units)
        {
            PoolingSkill(u, defaultPoolManager);
        }

        SisterSkillHandler.Pooling(defaultPoolManager , PlayerInfo.Shared.SelectedSister);

        if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP)
        {
            var enemies = PvPContext.Shared.GetEnemies();
            foreach (BattleUnit u in enemies)
            {
                PoolingSkill(u, defaultPoolManager);
            }
            SisterSkillHandler.Pooling(defaultPoolManager, PvPData.Get().sister);
        }

        if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID)
        {
            var friends = RaidContext.Shared.GetFriends();
            foreach (BattleUnit u in friends)
            {
                PoolingSkill(u, defaultPoolManager);
            }
            SisterSkillHandler.Pooling(defaultPoolManager, RaidData.Get().sister);
        }

        if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
        {
            var enemies = RPvPContext.Shared.GetEnemies();
            foreach (BattleUnit u in enemies)
            {
                PoolingSkill(u, defaultPoolManager);
            }
            SisterSkillHandler.Pooling(defaultPoolManager, RPvPData.Get().sister);
        }

        BattleDropItem.Pooling(defaultPoolManager);
        
        BattleScoredChestItem.Pooling(defaultPoolManager);

        SPManager.Pooling(defaultPoolManager);

        PoolingDefaultEffect();

        defaultPoolManager.Pooling(null, 2);
        isPooling = false;
    }

    public void PoolingDefaultEffect()
    {
        // Contexts are keyed by the VFX prefab name, so when two definitions share a prefab, the
        // later one is skipped. Each pooled item is a new wrapper GameObject named "VFX_<prefab>".
        // The instantiated prefab sits under it as a child, and a VFXObject is added to the
        // wrapper. The wrapper is what the pool hands out, and ten are made per context.
        foreach (string effect in kDefaultEffects)
        {
            if (string.IsNullOrEmpty(effect))
            {
                continue;
            }

            var vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(effect);
            var key = vfxdef.prefab;

            if (defaultPoolManager.ExistPoolContext(key))
            {
                continue;
            }

            GameObjectPoolManager.PoolContext context = defaultPoolManager.GetOrNewPoolContext(key);
            context.ResourceKey = key;
            context.UserTag = null;
            context.OnGrabItem += HandlePool_OnGrabItem;
            context.OnReleaseItem += HandlePool_OnReleaseItem;
            // vfxdef is declared inside the loop body, so each closure keeps its own definition.
            context.InstantiateFunc = (_c) => {
                var go = new GameObject("VFX_" + vfxdef.prefab);
                var instance = UnityEngine.Object.Instantiate(Resources.Load(VFXObject.GetPrefabPath(vfxdef))) as GameObject;
                instance.transform.parent = go.transform;
                instance.transform.Reset();
                var vfx = go.AddComponent<VFXObject>();

                return vfx.gameObject;
            };
            context.Pooling(10);
        }
    }
    /// <summary>
    /// Release시 호출
    /// </summary>
    private void HandlePool_OnReleaseItem(GameObject go)
    {
        go.SetActive(false);
    }

    /// <summary>
    /// Grab시 호출
    /// </summary>
    private void HandlePool_OnGrabItem(GameObject go)
    {
        go.SetActive(true);
    }

    public void PoolingUI()
    {
        // Registers the UI item pools in defaultPoolManager with grabs blocked. PoolingPracticeUI
        // registers one more UI pool without touching isPooling.
        isPooling = true;
        PartyManageUIManager.Pooling(defaultPoolManager);
        WeaponManageUI.Pooling(defaultPoolManager);
        UnitTrainUIManager.Pooling(defaultPoolManager);
        RuneUIController.Pooling(defaultPoolManager);
        MailUIManager.Pooling(defaultPoolManager);
        PartySelectUI.Pooling(defaultPoolManager);
        PartyPresetSelect.Pooling(defaultPoolManager);
        ShopUIManager.Pooling(defaultPoolManager);
        CostumeManageUI.Pooling(defaultPoolManager);
        WeaponSelectUI.Pooling(defaultPoolManager);
        OptionSelectUI.Pooling(defaultPoolManager);
        HeroSelectUI.Pooling(defaultPoolManager);
        QuestReview.Pooling(defaultPoolManager);
        VIPUI.Pooling(defaultPoolManager);
        BakeryUIManager.Pooling(defaultPoolManager);
        PresetEditorUI.Pooling(defaultPoolManager);
        isPooling = false;
    }

    public void PoolingPracticeUI()
    {
        PracticeSkillUI.Pooling(defaultPoolManager);
    }

    public void PurgeStagePool()
    {
        stagePoolManager.PurgeAll();
    }

    public void PoolingStage()
    {
        // The PVP check here reads BattleWorldManager's scene type. The purge that follows leaves
        // the stage pool with only this stage's contexts. Each distinct SpawnID gets one context,
        // and an ID repeated across waves is skipped.
        if (BattleWorldManager.CurrentSceneType == SceneType.PVP)
        {
            return;
        }

        PurgeStagePool();
        isPooling = true;
        var waves = BattleFlowManager.Shared.StageManager.Definition.waves;
        foreach (BattleStageDefinition.WaveDefinition wave in waves)
        {
            foreach (BattleSpawnDefinition se in wave.spawnEvents)
            {
                var key = se.SpawnID;

                if (stagePoolManager.ExistPoolContext(key))
                {
                    continue;
                }

                GameObjectPoolManager.PoolContext context = stagePoolManager.GetOrNewPoolContext(key);
                context.ResourceKey = se.SpawnID;
                context.UserTag = ResourceManager.kFOE_UNIT;
                context.OnGrabItem += EnemyUnitOnGrabItem;
                context.OnReleaseItem += EnemyUnitOnReleaseItem;
                // Items are foe-side units built from the definition that ResourceKey names. In
                // Soul scenes they are flagged as ghosts when created.
                context.InstantiateFunc = (_c) => {

                    BattleUnit u = BattleUnit.New(BattleWorldManager.Shared.PlayerFoeSide);

                    if (BattleWorldManager.CurrentSceneType == SceneType.Soul)
                    {
                        u.isGhost = true;
                    }

                    var definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_c.ResourceKey);
                    u.Setup(definition);

                    return u.gameObject;
                };



                // A missing definition triggers one BuildMonsterUnitDefinition call and a retry.
                // This also prepares the definition that the temporary unit below reads.
                BattleUnitDefinition cdef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(context.ResourceKey);
                if (cdef == null)
                {
                    BattleCharacterDefinition.BuildMonsterUnitDefinition();
                    cdef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(context.ResourceKey);
                }

                // A boss with monster extra data caps its context at one item.
                if (cdef != null && cdef.MonsterUnitExData != null && cdef.character.Type == BattleUnitType.BOSS)
                {
                    context.PoolingLimitCount = 1;
                }

                // A temporary unit on the UNKNOWN side is set up only so PoolingSkill can read its
                // skills, and then it is disposed. It is not added to the pool.
                BattleUnit poolingUnit = BattleUnit.New(BattleArmySide.UNKNOWN);
                var porolingDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(se.SpawnID);
                poolingUnit.Setup(porolingDefinition);
                PoolingSkill(poolingUnit, stagePoolManager);
                poolingUnit.Dispose();
                poolingUnit = null;
            }
        }

        // Filled once, after every spawn context exists.
        stagePoolManager.Pooling(null, 5);
        isPooling = false;
    }

    public void PoolingGuardian()
    {
        // Applies the per-unit steps of PoolingStage to two keys: the selected sister's guardian
        // visualID and the TWData opponent sister's visualID. If both share one visualID, the
        // second block is skipped because the context already exists. There is no PVP check here,
        // and no ghost flag is set.
        PurgeStagePool();
        isPooling = true;

        var gd = LocalDatabase.Shared.GetDefinition<GuardianData>(PlayerInfo.Shared.SelectedSister);

        string key = gd.visualID;

        if (!stagePoolManager.ExistPoolContext(key))
        {
            GameObjectPoolManager.PoolContext context = stagePoolManager.GetOrNewPoolContext(key);
            context.ResourceKey = gd.visualID;
            context.UserTag = ResourceManager.kFOE_UNIT;
            context.OnGrabItem += EnemyUnitOnGrabItem;
            context.OnReleaseItem += EnemyUnitOnReleaseItem;
            context.InstantiateFunc = (_c) =>
            {

                BattleUnit u = BattleUnit.New(BattleWorldManager.Shared.PlayerFoeSide);
                var definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_c.ResourceKey);
                u.Setup(definition);

                return u.gameObject;
            };



            BattleUnitDefinition cdef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(context.ResourceKey);
            if (cdef == null)
            {
                BattleCharacterDefinition.BuildMonsterUnitDefinition();
                cdef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(context.ResourceKey);
            }

            if (cdef != null && cdef.MonsterUnitExData != null && cdef.character.Type == BattleUnitType.BOSS)
            {
                context.PoolingLimitCount = 1;
            }

            BattleUnit poolingUnit = BattleUnit.New(BattleArmySide.UNKNOWN);
            var porolingDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(gd.visualID);
            poolingUnit.Setup(porolingDefinition);
            PoolingSkill(poolingUnit, stagePoolManager);
            poolingUnit.Dispose();
            poolingUnit = null;
        }

        //EnemyInfo

        var enemyGd = LocalDatabase.Shared.GetDefinition<GuardianData>(TWData.Get().sister);

        string enemyKey = enemyGd.visualID;

        if (!stagePoolManager.ExistPoolContext(enemyKey))
        {
            GameObjectPoolManager.PoolContext enemyContext = stagePoolManager.GetOrNewPoolContext(enemyKey);
            enemyContext.ResourceKey = enemyGd.visualID;
            enemyContext.UserTag = ResourceManager.kFOE_UNIT;
            enemyContext.OnGrabItem += EnemyUnitOnGrabItem;
            enemyContext.OnReleaseItem += EnemyUnitOnReleaseItem;
            enemyContext.InstantiateFunc = (_c) =>
            {

                BattleUnit u = BattleUnit.New(BattleWorldManager.Shared.PlayerFoeSide);
                var definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_c.ResourceKey);
                u.Setup(definition);

                return u.gameObject;
            };



            BattleUnitDefinition enemyCdef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(enemyContext.ResourceKey);
            if (enemyCdef == null)
            {
                BattleCharacterDefinition.BuildMonsterUnitDefinition();
                enemyCdef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(enemyContext.ResourceKey);
            }

            if (enemyCdef != null && enemyCdef.MonsterUnitExData != null && enemyCdef.character.Type == BattleUnitType.BOSS)
            {
                enemyContext.PoolingLimitCount = 1;
            }

            BattleUnit enemyPoolingUnit = BattleUnit.New(BattleArmySide.UNKNOWN);
            var enemyPoolingDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(enemyGd.visualID);
            enemyPoolingUnit.Setup(enemyPoolingDefinition);
            PoolingSkill(enemyPoolingUnit, stagePoolManager);
            enemyPoolingUnit.Dispose();
            enemyPoolingUnit = null;
        }

        stagePoolManager.Pooling(null, 5);
        isPooling = false;
    }

    protected void PoolingSkill(BattleUnit u, GameObjectPoolManager pool_manager)
    {
        // Passive slots are skipped. Each prefab of each remaining handler gets one context keyed
        // by its resource path, created only if this manager lacks it, so an effect shared by
        // several units is pooled once.
        int poolNum = 0;
        foreach (BattleCharacterDefinition.SkillSlotDefinition slot in u.CharacterDefinition.skills)
        {
            if (slot.type == SkillInvokeType.PASSIVE) continue;

            CharacterSkillDefinition sdef = CharacterSkillDefinition.Get(slot.keyname);
            // A missing skill definition is reported here and its slot is skipped.
            if (sdef == null)
            {
                lcLogNCrash.sendInfo(slot.keyname);
                continue;
            }

            var hdefs = sdef.GetSkillHandlerDefinitions(SkillHandlerStrengthType.ALL);
            foreach (var hDef in hdefs)
            {
                int poolRate = 1;
                if (hDef.codeHandlerProps.ContainsKey("poolNum"))
                {
                    // The stored value must be a boxed float, because unboxing an int or double
                    // this way throws InvalidCastException. The result is truncated: 2.7 gives 2,
                    // so 3 × 2 = 6 items. Without the property, 3 items are made.
                    poolRate = (int)(float)hDef.codeHandlerProps["poolNum"];
                }

                var list = new List<PoolItemParam>();
                hDef.GetPoolingPrefabs(list);

                foreach (var p in list)
                {
                    var key = p.resourcePath;
                    if (pool_manager.ExistPoolContext(p.resourcePath))
                    {
                        continue;
                    }

                    GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext(key);
                    context.UserTag = ResourceManager.kSKILL;
                    context.ResourceKey = key;
                    context.OnGrabItem += SkillOnGrabItem;
                    context.OnReleaseItem += SkillOnReleaseItem;

                    // Without a creator, the item is loaded from Resources at ResourceKey and
                    // instantiated; otherwise the creator builds it.
                    if (p.creator == null)
                    {
                        context.InstantiateFunc = (_c) =>
                        {
                            GameObject go = UnityEngine.Object.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                            return go;
                        };
                    }
                    else
                    {
                        // The closure captures this per-iteration copy, so each context calls its
                        // own item's creator.
                        PoolItemParam _p = p;
                        context.InstantiateFunc = (_c) =>
                        {
                            return _p.creator();
                        };
                    }
                    context.Pooling(3 * poolRate);
                    poolNum++;
                }

            }
        }

        // The type must match exactly, so subclasses of BattleActionSequentialPatternRunner are
        // not scanned.
        if(u.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
        {
            var runner = u.ActionManager as BattleActionSequentialPatternRunner;
            var seqs = runner.Definition.props["sequence"] as ArrayList;
            if (seqs != null)
            {
                // Every element must be a Hashtable, or the foreach cast throws. Its "skill" value
                // is either a name or an ArrayList of Hashtables that each hold their own "skill"
                // name. Example: {skill: "A"} pools A, and {skill: [{skill: "B"}, {skill: "C"}]}
                // pools B and C. Values of any other type are ignored.
                foreach (Hashtable ht in seqs)
                {
                    if(ht[kSKILL] is ArrayList)
                    {
                        var skillList = ht[kSKILL] as ArrayList;
                        foreach (Hashtable deepHt in skillList)
                        {
                            string skillname = (string)deepHt[kSKILL];
                            PoolOneSkill(skillname, pool_manager);
                        }
                    }else if(ht[kSKILL] is string)
                    {
                        string skillname = (string)ht[kSKILL];
                        PoolOneSkill(skillname, pool_manager);
                    }
                }
            }
        }
    }

    /// <summary>
    /// As in PoolingSkill, a missing definition is logged and skipped; this path uses
    /// GetPoolingPrefabsOneSkill.
    /// </summary>
    public void PoolOneSkill(string skillname, GameObjectPoolManager pool_manager)
    {

        CharacterSkillDefinition sdef = CharacterSkillDefinition.Get(skillname);

        if(sdef == null)
        {
            Debug.LogError(skillname);
            return;
        }

        // Because this method takes a skill by name, no slot type is checked. Counts follow the
        // same 3 × poolNum rule, and existing keys are skipped.
        var hdefs = sdef.GetSkillHandlerDefinitions(SkillHandlerStrengthType.ALL);
        foreach (var hDef in hdefs)
        {
            int poolRate = 1;
            if (hDef.codeHandlerProps.ContainsKey("poolNum"))
            {
                poolRate = (int)(float)hDef.codeHandlerProps["poolNum"];
            }

            var list = new List<PoolItemParam>();
            hDef.GetPoolingPrefabsOneSkill(list);

            foreach (var p in list)
            {
                var key = p.resourcePath;
                if (pool_manager.ExistPoolContext(p.resourcePath))
                {
                    continue;
                }

                GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext(key);
                context.UserTag = ResourceManager.kSKILL;
                context.ResourceKey = key;
                context.OnGrabItem += SkillOnGrabItem;
                context.OnReleaseItem += SkillOnReleaseItem;

                if (p.creator == null)
                {
                    context.InstantiateFunc = (_c) =>
                    {
                        GameObject go = UnityEngine.Object.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                        return go;
                    };
                }
                else
                {
                    PoolItemParam _p = p;
                    context.InstantiateFunc = (_c) =>
                    {
                        return _p.creator();
                    };
                }
                context.Pooling(3 * poolRate);
            }

        }
    }

    private void SkillOnReleaseItem(GameObject go)
    {
        // The components are gathered before the object is deactivated, since
        // GetComponentsInChildren without includeInactive skips inactive objects.
        ParticleSystem[] pss = go.GetComponentsInChildren<ParticleSystem>();
        foreach (var ps in pss)
        {
            ps.Clear();
            ps.Stop();
        }

        ParticleEmitter[] pes = go.GetComponentsInChildren<ParticleEmitter>();
        foreach (var pe in pes)
        {
            pe.ClearParticles();
        }

        Animation[] anies = go.GetComponentsInChildren<Animation>();
        foreach (var ani in anies)
        {
            ani.Stop();
        }
        go.SetActive(false);
    }

    private void SkillOnGrabItem(GameObject go)
    {
        // The object is activated first so the component searches below find its children.
        // Particles restart at time 0, animations run at speed 1 from time 0, sprites go back to
        // white and the transform is reset, so a tint or pose from the last use does not carry
        // over.
        go.SetActive(true);

        var context = go.GetPoolItem();

        ParticleSystem[] pss = go.GetComponentsInChildren<ParticleSystem>();
        foreach (var ps in pss)
        {
            ps.Clear();
            ps.time = 0f;
            ps.FixScaling();
        }

        ParticleEmitter[] pes = go.GetComponentsInChildren<ParticleEmitter>();
        foreach (var pe in pes)
        {
            pe.ClearParticles();
        }

        Animation[] anies = go.GetComponentsInChildren<Animation>();
        foreach (var ani in anies)
        {
            foreach (AnimationState sta in ani)
            {
                sta.speed = 1;
                sta.time = 0;
            }
        }

        tk2dSprite[] kss = go.GetComponentsInChildren<tk2dSprite>();


        foreach (var ks in kss)
        {
            ks.color = Color.white;
        }

        go.transform.Reset();
    }

    private void EnemyUnitOnReleaseItem(GameObject go)
    {
        // The pooled root must carry a BattleUnit. Its cleanup runs while the object is still
        // active, and only then is it deactivated.
        var u = go.GetComponent<BattleUnit>();
        u.CleanupForPoolRelease();


        go.SetActive(false);
    }

    private void EnemyUnitOnGrabItem(GameObject go)
    {
        // The object is activated before Reset so the unit resets in its live state.
        go.SetActive(true);
        var u = go.GetComponent<BattleUnit>();
        u.Reset();
    }

    #endregion

    #region SHADER

    /// <summary>
    /// Filled only by InitSharedShader and emptied by PurgeSharedShaders.
    /// </summary>
    private Dictionary<string, Shader> cachedShaders = new Dictionary<string, Shader>();

    public Shader GetSharedShader(string key)
    {
        // Returns null for an unknown key, and also returns a stored null when Shader.Find found
        // nothing.
        if (cachedShaders.ContainsKey(key))
        {
            return cachedShaders[key];
        }
        return null;
    }

    public Shader GetSharedShader(ParticleBlendingType blend_type)
    {
        var key = GetShaderKey(blend_type);
        return GetSharedShader(key);
    }

    public string GetShaderKey(ParticleBlendingType blend_type)
    {
        // ADDITIVE and OVERLAY map to their own shaders. Any other blend type falls back to the
        // normal particle shader.
        switch (blend_type)
        {
            case ParticleBlendingType.ADDITIVE:
                return kSHADER_PARTICLE_ADDITIVE;
            case ParticleBlendingType.OVERLAY:
                return kSHADER_PARTICLE_OVERLAY;
            default:
                return kSHADER_PARTICLE_NORMAL;
        }
    }

    protected void InitSharedShader()
    {
        // Shader.Find returns null for a shader that is not in the build, so a table entry may
        // hold null. The silhouette material's shader is not kept in the table.
        sharedSilhouetteMaterial = new Material(Shader.Find("FenvoRa/SingleVertexColor"));


        cachedShaders[kSHADER_PARTICLE_NORMAL] = Shader.Find(kSHADER_PARTICLE_NORMAL);
        cachedShaders[kSHADER_PARTICLE_ADDITIVE] = Shader.Find(kSHADER_PARTICLE_ADDITIVE);
        cachedShaders[kSHADER_PARTICLE_OVERLAY] = Shader.Find(kSHADER_PARTICLE_OVERLAY);
        cachedShaders[kSHADER_OUTLINE_SHADOW] = Shader.Find(kSHADER_OUTLINE_SHADOW);
        cachedShaders[kSHADER_PARTICLE_ALPHABLENDED] = Shader.Find(kSHADER_PARTICLE_ALPHABLENDED);
        cachedShaders[kSHADER_GHOST] = Shader.Find(kSHADER_GHOST);
        cachedShaders[kSHADER_GHOST_OUTLINE] = Shader.Find(kSHADER_GHOST_OUTLINE);
        cachedShaders[kSHADER_PARTICLE_ALPHABLENDED] = Shader.Find(kSHADER_PARTICLE_ALPHABLENDED);
        cachedShaders[kSHADER_DIFFUSE_CUTOUT] = Shader.Find(kSHADER_DIFFUSE_CUTOUT);
        cachedShaders[kSHADER_OUTLINE_SHADOW_TEST] = Shader.Find(kSHADER_OUTLINE_SHADOW_TEST);
        cachedShaders[kSHADER_BLEND_VERTEX_COLOR_TEST] = Shader.Find(kSHADER_BLEND_VERTEX_COLOR_TEST);
        cachedShaders[kSHADER_BLEND_VERTEX_COLOR] = Shader.Find(kSHADER_BLEND_VERTEX_COLOR);
        cachedShaders[kSHADER_FBX_DARK_PRINTER] = Shader.Find(kSHADER_FBX_DARK_PRINTER);
    }


    protected void PurgeSharedShaders()
    {
        cachedShaders.Clear();
    }
    #endregion
    #region etc

    public void CacheStageEnemies()
    {
        // Has the same PVP early return as PoolingStage. Each distinct SpawnID is set up once on a
        // foe-side unit, which is then disposed. The list removes duplicates only within one call,
        // so calling again repeats the work.
        if (BattleWorldManager.CurrentSceneType == SceneType.PVP)
        {
            return;
        }

        var cached = new List<String>();

        var waves = BattleFlowManager.Shared.StageManager.Definition.waves;
        foreach (BattleStageDefinition.WaveDefinition wave in waves)
        {
            foreach (BattleSpawnDefinition se in wave.spawnEvents)
            {
                if (cached.IndexOf(se.SpawnID) != -1)
                {
                    continue;
                }

                BattleUnit u = BattleUnit.New(BattleWorldManager.Shared.PlayerFoeSide);
                var definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(se.SpawnID);
                u.Setup(definition);

                u.Dispose();

                cached.Add(se.SpawnID);
            }
        }
    }

    public void CacheSkills(BattleUnit u)
    {
        // Unlike PoolingSkill, this includes passive slots, and it expects every slot's skill
        // definition to exist. Cache is called on every handler.
        foreach (BattleCharacterDefinition.SkillSlotDefinition slot in u.CharacterDefinition.skills)
        {
            CharacterSkillDefinition sdef = CharacterSkillDefinition.Get(slot.keyname);

            var hdefs = sdef.GetSkillHandlerDefinitions(SkillHandlerStrengthType.ALL);
            foreach (var hDef in hdefs)
            {
                hDef.Cache();
            }

        }
    }

    public static void ClearLoadedPrefab()
    {
        // Both tables are static, so they outlive any ResourceManager instance and are emptied
        // only here.
        prefabTable.Clear();
        prefabByPathTable.Clear();
    }

    public enum PREFAB
    {
        BattleUnit,
        HpGauge,
        SpGauge,
        PassiveDescription,
        BattleEffectText,
        SpeechPanel,
        BUFF_AGGRESIVE,
        BUFF_DEFENSIVE,
        WorldRuleDesc,
        WaveFrame,
        ActionBlock,
        DamageMetersItem
    }

    private static String GetPrefabPath(ResourceManager.PREFAB prefab)
    {
        // An enum value that is not listed returns String.Empty.
        switch (prefab)
        {
            case PREFAB.BattleUnit:
                return "Battle/BattleUnit";
            case PREFAB.HpGauge:
                return "Battle/HpGuage";
            case PREFAB.SpGauge:
                return "Battle/SpGauge";
            case PREFAB.BattleEffectText:
                return "Battle/BattleEffectText";
            case PREFAB.PassiveDescription:
                return "Battle/PassiveDescription";
            case PREFAB.SpeechPanel:
                return "Battle/SpeechPanel";
            case PREFAB.BUFF_AGGRESIVE:
                return "skill/BUFF/BUFF@AGGRESIVE";
            case PREFAB.BUFF_DEFENSIVE:
                return "skill/BUFF/BUFF@DEFENSIVE";
            case PREFAB.WorldRuleDesc:
                return "Battle/WorldRuleDesc";
            case PREFAB.WaveFrame:
                return "Battle/WaveFrame";
            case PREFAB.ActionBlock:
                return "Battle/ActionBlock";
            case PREFAB.DamageMetersItem:
                return "Battle/DamageMetersItem";
        }
        return String.Empty;
    }

    /// <summary>
    /// Static caches of loaded prefabs, one keyed by enum value and one by path.
    /// </summary>
    private static Dictionary<ResourceManager.PREFAB, UnityEngine.Object> prefabTable = new Dictionary<ResourceManager.PREFAB, UnityEngine.Object>();
    private static Dictionary<string, UnityEngine.Object> prefabByPathTable = new Dictionary<string, UnityEngine.Object>();

    public static UnityEngine.Object GetPrefab(PREFAB prefabType)
    {
        UnityEngine.Object prefab = null;
        // A miss loads the prefab and stores the result even when it is null. Later calls return
        // the stored value without reloading until ClearLoadedPrefab runs.
        if (!prefabTable.TryGetValue(prefabType, out prefab))
        {

            prefab = Resources.Load(GetPrefabPath(prefabType));
            prefabTable.Add(prefabType, prefab);
        }

        return prefab;
    }

    public static UnityEngine.Object GetPrefabByPath(string prefab_path)
    {
        UnityEngine.Object prefab = null;
        // Works like GetPrefab but keys on the raw path, so each distinct path string is loaded
        // once.
        if (!prefabByPathTable.TryGetValue(prefab_path, out prefab))
        {
            prefab = Resources.Load(prefab_path);
            prefabByPathTable.Add(prefab_path, prefab);
        }

        return prefab;
    }

    /// <summary>
    /// resourcePath is the pool key and, when creator is null, also the Resources path. userData is
    /// not read in this class.
    /// </summary>
    public struct PoolItemParam
    {
		public string resourcePath;
		public GameObjectCreateDelegate creator;
		public object userData;
    }
    public delegate GameObject GameObjectCreateDelegate();

    /// <summary>
    /// GetIsMemoryWarning exposes the flag. Update compares the counter against 20, and
    /// SetFalseIsMemoryWarning resets both.
    /// </summary>
    private bool isMemoryWarning = false;
    private int countMemoryWarning = 0;

    public void ReceivedMemoryWarning(string message)
    {
        // The message is ignored; each call adds one to the count.
        isMemoryWarning = true;
        countMemoryWarning++;
    }

    public bool GetIsMemoryWarning()
    {
        return isMemoryWarning;
    }

    public void SetFalseIsMemoryWarning()
    {
        // UnloadUnusedAssets calls this right after starting the unload coroutine.
        isMemoryWarning = false;
        countMemoryWarning = 0;
    }
    #endregion
}
