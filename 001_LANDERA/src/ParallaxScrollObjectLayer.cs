/*
 * One parallax layer. In Start it turns its authored children into templates, tiles copies of the
 * whole set side by side until the background length is covered, and destroys the originals. Each
 * frame the manager's AdvanceTime shifts the layer by the camera's x movement scaled by
 * cameraMove.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParallaxScrollObjectLayer : MonoBehaviour {
    /// <summary>
    /// Snapshot of one authored child: position, transform and sprite scale, sprite color, and the
    /// source object to clone.
    /// </summary>
    public class LayoutData {
        public Vector3  pos;
        public float    marginFromPrev;
        public Vector2  spriteScale;
        public Vector2  scale;
        public GameObject   goSrc;
        public Color    color;

        public static LayoutData Build(GameObject target) {
            LayoutData data = new LayoutData {
                  pos               = target.transform.localPosition + new Vector3(600f, 0f, 0f)
                , scale             = target.transform.localScale.GetXY()
            };

            tk2dSprite sprite = target.GetComponent<tk2dSprite>();
            if (sprite != null) {
                data.spriteScale    = sprite.scale.GetXY();
                data.color          = sprite.color;
            }

            data.goSrc              = target;

            return data;
        }       // Build()
    }   // LayoutData

    /// <summary>
    /// Looks the component up on the parent at each access.
    /// </summary>
    public ParallaxBgManager BgManager { get { return transform.parent.gameObject.GetComponent<ParallaxBgManager>(); } }

    public const float kREPEAT_SCREEN_WIDTH = 1200f;

    public float selfMove = 0f;         // 자기 자신의 이동 픽셀. 오른쪽으로 갈 때를 기준으로 + -로 설정해준다
    public float cameraMove = 0f;

    public bool isOnlyOne = false;
    Rect currentRepeatScreenRect;
    List<LayoutData> objSet = new List<LayoutData>();

    void Awake()
    {
    }   // Awake()

    // Use this for initialization
    void Start()
    {
        BuildScrollObjects();
    }   // Start()

    public void AdvanceTime(float dt_sec) {
        AdvanceScroll(dt_sec, MovingCamera.Shared.MoveDelta.x);
    }

    void BuildScrollObjects()
    {
        int n = transform.childCount;
        for (int i = 0; i < n; ++i)
        {
            GameObject item = transform.GetChild(i).gameObject;
            objSet.Add(LayoutData.Build( item ));
        }

        Transform[] trs = transform.GetChildren1Depth();
        foreach (Transform tr in trs) {
            // Detaching the originals keeps them apart from the copies that get parented to this
            // transform; they still serve as clone sources until they are destroyed below.
            tr.parent = null;
        }   // foreach

        float screen_max_x = ParallaxBgManager.Shared.BgLength;
        if (objSet.Count > 0) {
            float now_begin_x = float.NegativeInfinity;
            // Each set starts where the previous one ended; with isOnlyOne a single set is built,
            // and with no children nothing is. The loop stops once the start reaches BgLength,
            // 15000 by default.
            do {
                now_begin_x = CreateObjectSet(now_begin_x);
            }
            while (now_begin_x < screen_max_x && isOnlyOne == false);
        }

        foreach (Transform tr in trs) {
            DestroyImmediate(tr.gameObject);
        }   // foreach
        trs = null;
    }   // BuildScrollObjects()

    /// <summary>
    /// 하나의 obj set을 생성한다
    /// </summary>
    /// <param name="begin_x">생성 시작 좌표</param>
    float CreateObjectSet(float begin_x)
    {
        if (begin_x == float.NegativeInfinity) {
            // 첫 시작이면...
            begin_x = kREPEAT_SCREEN_WIDTH / 2f * (-1);
        }

        float next_begin_x = float.NegativeInfinity;
        for (int obj_no = 0; obj_no < objSet.Count; ++obj_no)
        {
            LayoutData data = objSet[obj_no];

            var go = (GameObject)Instantiate(data.goSrc);
            go.transform.parent = transform;
            // x is floored to a whole unit; e.g. a begin of 500 plus a stored 700 gives 1200.
            go.transform.localPosition = new Vector3(Mathf.Floor(begin_x + data.pos.x), data.pos.y, data.pos.z);
            go.transform.localScale = data.scale.ToXYN(1f);

            float temp_begin_x = go.transform.localPosition.x;
            tk2dSprite sprite = go.GetComponent<tk2dSprite>();
            if (sprite != null) {
                // fix sprite's size for platform optimization
                sprite.scale = data.spriteScale.ToXYN(1f);
                sprite.color = data.color;

                // A set ends at the furthest right edge among its copies: the copy's x plus the
                // sprite's bounds max.x, or just the copy's x when it has no sprite.
                temp_begin_x += sprite.GetBounds().max.x;
            }   // if
            if (temp_begin_x > next_begin_x) {
                next_begin_x = temp_begin_x;
            }
        }

        return next_begin_x;
    }   // CreateObjectSet()


    void AdvanceScroll(float dt_sec, float cam_delta)
    {
        Vector2 pos = base.gameObject.LocalXY();
        // A cameraMove of 0.5 with a 10-unit camera step moves the layer 5 units in the same
        // direction.
        pos.x += cam_delta * cameraMove;
        base.transform.localPosition = pos.ToXYN(base.gameObject.LocalZ());
    }   // AdvanceScroll()

}   // ParallaxScrollObjectLayer
