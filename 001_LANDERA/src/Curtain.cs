/*
 * Builds a grid of block objects under a parent window and animates them in as a covering curtain
 * or out again. Create instantiates the curtain prefab and calls Init, which sizes the grid from
 * the window dimensions and spawns every block hidden at zero scale. On and Off then tween all
 * blocks with LeanTween. The first finished scale tween fires the matching one-shot callback
 * registered through SetOnAppear or SetOnDisappear.
 */
using UnityEngine;

/// <summary>
/// 막 생성 클래스
/// </summary>
public class Curtain : MonoBehaviour
{
    /// <summary>
    /// Multiplier between the size argument and the block spacing; On divides by it again to get
    /// the block scale.
    /// </summary>
    const int _kPIXEL_UNITS = 3;

    /// <summary> 막 배열 변수 </summary>
    GameObject[,] _blocks;

    /// <summary>
    /// Duration given to every LeanTween rotation and scale in On and Off.
    /// </summary>
    public float PlayTime = 0.5f;

    /// <summary> 가로의 블럭 갯수 </summary>
    public int _numOfX;
    /// <summary> 세로의 블럭 갯수 </summary>
    public int _numOfY;
    /// <summary> 블럭의 크기 </summary>
    public int _size;

    /// <summary>
    /// One-shot callbacks: OnAppear and OnDisappear clear them after invoking, so the completion
    /// handler attached to every block fires each at most once per Set call.
    /// </summary>
    VoidDelegate _onAppear;
    VoidDelegate _onDisappear;

    public void OnAppear()
    {
        if (_onAppear != null)
        {
            _onAppear();
            _onAppear = null;
        }
    }

    public void SetOnAppear(VoidDelegate del)
    {
        _onAppear = del;
    }

    public void OnDisappear()
    {
        if (_onDisappear != null)
        {
            _onDisappear();
            _onDisappear = null;
        }
    }

    public void SetOnDisappear(VoidDelegate del)
    {
        _onDisappear = del;
    }

    /// <summary>
    /// crutain 생성하기
    /// </summary>
    /// <param name="parent">상위 타겟의 transform</param>
    /// <param name="zDepth">상위 창보다 위치할 zDepth</param>
    /// <param name="width">창 가로</param>
    /// <param name="height">창 세로</param>
    /// <param name="size">블럭 사이즈</param>
    /// <returns>crutain Component</returns>
    public static Curtain Create(Transform parent, float zDepth, int width, int height, int size = _kPIXEL_UNITS)
    {
        // The size parameter defaults to the same constant, so a call without it gets a block
        // spacing of 9.
        var go = Instantiate(Resources.Load("UI/Common/Curtain")) as GameObject;
        go.transform.parent = parent;
        go.transform.Reset();
        go.transform.localPosition = new Vector3(1.5f, 1.5f, 0f);
        go.transform.SetLocalZ(zDepth);

        var curtain = go.GetComponent<Curtain>();
        curtain.Init(width, height, size);

        return curtain;
    }

    /// <summary>
    /// 초기화하기
    /// </summary>
    private void Init(int width, int height, int size)
    {
        // Spacing is size times 3, and the counts use integer division, so any remainder stays
        // uncovered. For a 640 by 960 window and size 3, spacing is 9, giving 71 by 106 blocks. A
        // window narrower than the spacing gets no blocks, so no callback ever fires.
        _size = size * _kPIXEL_UNITS;
        _numOfX = width / _size;
        _numOfY = height / _size;
        _blocks = new GameObject[_numOfX, _numOfY];

        var offsetSizeX = _numOfX % 2 == 1 ? 0 : _size / 2f;
        var offsetSizeY = _numOfY % 2 == 1 ? 0 : _size / 2f;

        float conY = _numOfY / 2;
        float conX = _numOfX / 2;

        var loadObject = Resources.Load("UI/Common/Block");
        for (int i = 0; i < _numOfX; i++)
        {
            for (int j = 0; j < _numOfY; j++)
            {
                var go = Instantiate(loadObject) as GameObject;
                go.transform.parent = gameObject.transform;
                go.transform.Reset();
                // Blocks run from conX spacings on the positive side toward negative x as i grows;
                // with 3 columns and spacing 9, conX is 1 and the offset is 0, so x is 9, 0 and
                // -9.
                go.transform.localPosition = new Vector3(offsetSizeX - _size * (-conX + i), offsetSizeY - _size * (-conY + j), 0);
                go.transform.Rotate(Vector3.forward, 90f);
                // Starting rotated 90 degrees at zero scale keeps blocks invisible until On turns
                // them back to 0 degrees and grows them.
                go.transform.localScale = Vector3.zero;

                _blocks[i, j] = go;
            }
        }
    }

    /// <summary>
    /// 막 보여주기
    /// </summary>
    public void On()
    {
        for (int i = 0; i < _numOfX; i++)
        {
            for (int j = 0; j < _numOfY; j++)
            {
                var go = _blocks[i, j];
                LeanTween.rotateAroundLocal(go, Vector3.forward, -90f, PlayTime);
                // The scale target uses integer math, so _size / 3 gives back the original size
                // argument, for example 3.
                LeanTween.scale(go, Vector3.one * (_size / _kPIXEL_UNITS), PlayTime).setOnComplete(OnAppear);
            }
        }
    }

    /// <summary>
    /// 막 제거하기
    /// </summary>
    public void Off()
    {
        for (int i = 0; i < _numOfX; i++)
        {
            for (int j = 0; j < _numOfY; j++)
            {
                var go = _blocks[i, j];
                // Integer j / 2 staggers the turn by pairs of rows: rows 0 and 1 do not rotate,
                // rows 2 and 3 turn -90 degrees, and rows 4 and 5 turn -180.
                LeanTween.rotateAroundLocal(go, Vector3.forward, -90f * (j / 2), PlayTime);
                LeanTween.scale(go, Vector3.zero, PlayTime).setOnComplete(OnDisappear);
            }
        }
    }
}
