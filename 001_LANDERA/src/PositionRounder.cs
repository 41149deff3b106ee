using UnityEngine;

/// <summary>
/// 파티클 x, y 좌표를 정수로 반올림해줌
/// 파티클 픽셀 깨지는 문제 대처 수단
/// </summary>
public class PositionRounder : MonoBehaviour {
    
    void Awake()
    {
    }

	// Use this for initialization
	void Start () 
    {
	}

    public void Dispose()
    {
        
    }

	// Update is called once per frame
	void Update () {

        // Runs every frame after movement, snapping x and y to whole units; z is left unchanged,
        // e.g. 3.5 rounds to 4.
        Vector3 pos = transform.position;

        pos.x = Mathf.Round(pos.x);
        pos.y = Mathf.Round(pos.y);

        transform.position = pos;
	}
}
