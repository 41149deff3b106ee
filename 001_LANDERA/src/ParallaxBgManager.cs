/*
 * Scene-wide background manager that holds a two-tile scrolling ground and the parallax layers
 * under it. Awake replaces any previous instance in its parent slot and duplicates the ground.
 * Start registers the manager for shared-object disposal, pushes the other children back and hooks
 * the battle state changes that move the ground in depth. AdvanceTime, driven from outside each
 * frame, steps the layers and leapfrogs the ground tiles past the camera. On destroy it unloads
 * its textures and materials and unhooks the battle event.
 */
using System.Collections.Generic;
using UnityEngine;

// make sure that 'ParallaxScrollObjectLayer' is dispatched in Awake().
public class ParallaxBgManager : MonoBehaviour, ISceneSharedObject {
    /// <summary>
    /// Holds the latest instance; Awake overwrites it and DisposeSharedObject clears it.
    /// </summary>
    protected static ParallaxBgManager _shared = null;
    public static ParallaxBgManager Shared { get { return _shared; } }

    //----------------------------------------------------
    public void RegisterToSceneSharedObjectManager() {
        SceneSharedObjectManager.Register(this);
    }
    public void DisposeSharedObject() {
        _shared = null;
    }
    //----------------------------------------------------

    public const float kGAP_GROUND = 100f;
    public const float kGROUND_LENGTH = 1200f;
    public string themeName;

    public GameObject ground;
    tk2dTiledSprite ground2;
    /// <summary>
    /// Holds the original ground and its clone, kGROUND_LENGTH apart, which AdvanceTime swaps end
    /// for end.
    /// </summary>
    GameObject[] grounds = new GameObject[2];

    public enum ScrollDirection 
    {
        TO_RIGHT,
        TO_LEFT
    }
    ScrollDirection currentScrollDirection;
    public ScrollDirection CurrentScrollDirection
    {
        get { return currentScrollDirection; }
        set { currentScrollDirection = value; }
    }

    ParallaxScrollObjectLayer[] parallaxes;
    /// <summary>
    /// Each layer keeps building copies until their x reaches this length, which the layer reads in
    /// its Start.
    /// </summary>
    float bgLength = 15000f;
    public float BgLength
    {
        set { this.bgLength = value; }
        get { return bgLength; }
    }

    // ---------------------------------------------
    void Awake()
    {
        if (_shared != null)
        {
            // Restage 등에 의하여 같은 스테이지가 다시 로딩될 수도 있으니까
            // 파괴전에 parent를 구해놓는다
            Transform parent = _shared.transform.parent;
            Vector3 localPos = _shared.transform.localPosition;

            // The older instance is destroyed right away, and this one takes over its parent and
            // local position.
            DestroyImmediate(_shared.gameObject);
            transform.parent = parent;
            transform.localPosition = localPos;
        }
        _shared = this;

        // layer 설정
        ground.SetLayerRecursively("GROUND");
        
        // 충돌체 부착
        CollideObject co = ground.GetComponent<CollideObject>();
        if (co == null) {
            co = ground.AddComponent<CollideObject>();
        }
        co.collisionType = LcCollisionType.GROUND;

        // 충돌체 컨트롤
        if (ground.collider != null) {
            BoxCollider col = ground.collider as BoxCollider;
            if (col != null) {
                // Deepens the box collider to 2300 along z, centered at 1300, so it spans z 150 to
                // 2450 locally.
                col.size = new Vector3(col.size.x, col.size.y, 2300f);
                col.center = new Vector3(col.center.x, col.center.y, 1300f);
            }   // if
        }   // if

        // ground를 2개로 
        GameObject go = (GameObject)Instantiate(ground);
        ground2 = go.GetComponent<tk2dTiledSprite>();
        ground2.transform.parent = ground.transform.parent;
        // The clone sits one ground length to the right at the same y and z, so together the two
        // tiles span 2400 units side by side.
        ground2.transform.localPosition = new Vector3(ground.transform.localPosition.x + kGROUND_LENGTH
                                                      , ground.transform.localPosition.y
                                                      , KyExtension.LocalZ(ground.gameObject));
        ground.transform.localScale = ground2.transform.localScale = Vector3.one;

        grounds[0] = ground;
        grounds[1] = ground2.gameObject;
    }   // Awake()

    void OnDestroy()
    {
        PurgeTexture();

        try {
            if (BattleController.Shared != null) {
                BattleController.Shared.OnChangedState -= HandleBattleController_OnChangedState;
            }
        }
        catch { }
    }

    void PurgeTexture() {
        List<Material> materials = new List<Material>();

        Renderer[] rdrs = base.gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer rdr in rdrs) {
            materials.AddUnique( rdr.material );
            materials.AddUnique( rdr.sharedMaterial );
            rdr.material = null;
            rdr.sharedMaterial = null;
        }

        // Each material's main texture is unloaded from memory, and the material is then destroyed
        // immediately.
        foreach (Material material in materials) {
            Texture texture = material.mainTexture;
            material.mainTexture = null;
            if (texture != null) {
                Resources.UnloadAsset( texture );
                texture = null;
            }
            DestroyImmediate(material);
        }   // foreach

        materials.Clear();
        materials = null;
    }

    // Use this for initialization
    void Start()
    {
        RegisterToSceneSharedObjectManager();

        // 배경 0층을 아래로 깔아준다
        for (int i=0, count = transform.childCount; i<count; ++i) {
            Transform tr = transform.GetChild(i);
            if (tr == ground.transform || tr == ground2.transform) {
                continue;
            }
            tr.SetLocalZ( tr.LocalZ() + kGAP_GROUND );
        }   // for

        // 그림자를 보여주지 않도록 하자
        parallaxes = base.gameObject.GetComponentsInChildren<ParallaxScrollObjectLayer>();
        foreach (ParallaxScrollObjectLayer parallax in parallaxes) {
            Renderer[] rdrs = parallax.gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer rdr in rdrs) {
                rdr.castShadows = false;
                rdr.receiveShadows = false;
                rdr.useLightProbes = false;
            }
        }

        // 모드에 따른 배경 조정
        if (BattleController.Shared != null) {
            BattleController.Shared.OnChangedState += HandleBattleController_OnChangedState;
        }
    }   // Start()

    /// <summary>
    /// Uses the same z as the RUNNING state, for callers that need it outside the battle state
    /// flow.
    /// </summary>
    public void ShowGroundNormalMode() {
        foreach (GameObject go in grounds) {
            go.SetLocalZ(-1800f);
        }
    }

    void HandleBattleController_OnChangedState(BattleController con, BattleController.State newstate, BattleController.State oldstate)
    {
        switch (newstate)
        {
            // READY_STAGE brings the ground tiles to z 0, and RUNNING puts them at -1800.
            case BattleController.State.READY_STAGE:
                foreach (GameObject go in grounds) {
                    go.SetLocalZ(0f);
                }
                break;

            case BattleController.State.RUNNING:
                foreach (GameObject go in grounds) {
                    go.SetLocalZ(-1800f);
                }
                break;
        }   // switch
    }   // HandleBattleController_OnChangedState

    public void AdvanceTime(float dt_sec)
    {
        if (MovingCamera.Shared != null)
        {
            // While the camera is fixed nothing advances, not even the parallax layers.
            if ( MovingCamera.Shared.IsFixedPosition) {
                return;
            }
            else {
                // A zero delta leaves the previous direction in place, so the last scroll
                // direction is kept when the camera stops.
                if (MovingCamera.Shared.MoveDelta.x > 0)
                    CurrentScrollDirection = ScrollDirection.TO_RIGHT;
                if (MovingCamera.Shared.MoveDelta.x < 0)
                    CurrentScrollDirection = ScrollDirection.TO_LEFT;
            }
        }

        if (parallaxes != null) {
            foreach (ParallaxScrollObjectLayer go in parallaxes) {
                go.AdvanceTime(dt_sec);
            }
        }

        if (MovingCamera.Shared == null) {
            return;
        }

        switch ( CurrentScrollDirection )
        {
            case ScrollDirection.TO_RIGHT:
                foreach ( GameObject go in grounds ) {
                    // A tile's position is treated as its left edge. Moving right, a tile at x 0
                    // whose right end at 1200 falls left of the screen's xMin jumps 2400 to x
                    // 2400, ahead of its partner at 1200.
                    if (go.transform.localPosition.x + ParallaxBgManager.kGROUND_LENGTH < MovingCamera.Shared.CameraScreen.xMin) {
                        go.transform.localPosition = new Vector3(go.transform.localPosition.x + 2 * ParallaxBgManager.kGROUND_LENGTH
                                                                 , go.transform.localPosition.y, go.LocalZ()
                                                                 );
                    }
                }
                break;

            case ScrollDirection.TO_LEFT:
                foreach ( GameObject go in grounds ) {
                    // Moving left, a tile whose left edge passes the screen's xMax jumps 2400
                    // back, in front of its partner.
                    if (go.transform.localPosition.x > MovingCamera.Shared.CameraScreen.xMax) {
                        go.transform.localPosition = new Vector3(go.transform.localPosition.x - 2 * ParallaxBgManager.kGROUND_LENGTH
                                                                 , go.transform.localPosition.y, go.LocalZ()
                                                                 );
                    }
                }
                break;
        }
    }   // AdvanceTime()

    public void Show() {
        gameObject.transform.localPosition = Vector3.zero;
        
        try {
            // If Start has not yet collected the layers, the exception is swallowed and only the
            // root is reset.
            foreach (ParallaxScrollObjectLayer parallax in parallaxes) {
                parallax.gameObject.SetLocalY(0f);
            }
        }
        catch { }
    }

    public void Hide() {
        // Hides by moving the whole background far below view rather than deactivating it.
        gameObject.SetLocalY(-50000f);
    }

    public void HideInFevermode() {
        try {
            foreach (ParallaxScrollObjectLayer parallax in parallaxes) {
                // Fever mode drops only the parallax layers and leaves the ground in place.
                parallax.gameObject.SetLocalY(-50000f);
            }
        }
        catch { }
    }

}   // ParallaxBgManager
