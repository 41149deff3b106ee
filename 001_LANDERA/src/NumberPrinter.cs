/*
 * Draws an integer as a row of digit sprites taken from a fixed list, naming each sprite from a
 * texture prefix and the digit character, then moves an anchor to align the row.
 */
using UnityEngine;
using System.Collections.Generic;

public class NumberPrinter : MonoBehaviour {
	public enum AlignMethod {
		CENTER,     // 숫자 가운데 정렬
		LEFT,       // 숫자 왼쪽 정렬
		RIGHT       // 숫자 오른쪽 정렬
	}

    public tk2dSpriteCollectionData collection;

    [SerializeField]
    GameObject anchor;
    Transform trAnchor;
    public Transform TrAnchor {
        get {
            if (trAnchor == null) {
                trAnchor = anchor.transform;
            }
            return trAnchor;
        }
    }

    float margin;

    [SerializeField]
    List<tk2dSprite> numbers = new List<tk2dSprite>();

    // Use this for initialization
    void Start()
    {
    }

	// 지역 함수 ///////////////////////

	/* brief : 숫자 세팅
	 * param : 텍스처 펫네임,출력할 숫자,정렬방식,색상
	 */
	public void SetNumber( string textureName , int number , AlignMethod method , Color color , float scale = 1f )
	{
		string str = number.ToString();

        margin = 0f;

		for(int i=0; i< numbers.Count; i++) {
            numbers[i].gameObject.SetActive(false);
        }

		// 숫자 세팅
		for(int i=0; i < str.Length; i++)
		{
			// Digits beyond the sprite list are dropped; a 5-digit number with 3 sprites shows
			// only its first three.
			if(i == numbers.Count)
				break;

            numbers[i].gameObject.SetActive(true);
			numbers[i].SetSprite( collection , string.Format("{0}_{1}" , textureName , str[i]) );
			numbers[i].transform.localScale = new Vector3(scale , scale);
			margin += numbers[i].renderer.bounds.size.x;
			// margin accumulates full digit widths while each digit is pulled 10 units further
			// left per index, and z of -i gives each digit its own depth; with 30-wide digits the
			// centers land at 15, 35 and 55.
			numbers[i].transform.localPosition = new Vector3(margin - (10*i) - numbers[i].renderer.bounds.size.x/2, 0, -i);
			numbers[i].color = color;
		}

		// 앵커 포지션 조절.
		switch(method)
		{
		case AlignMethod.CENTER:
			// 가운데
            TrAnchor.SetLocalX( -margin/2 - numbers[0].renderer.bounds.size.x/2 );
			break;
		case AlignMethod.LEFT:
			// 왼쪽
            TrAnchor.SetLocalX( -numbers[0].renderer.bounds.size.x/2 );
			break;
		case AlignMethod.RIGHT:
			// 오른쪽
            TrAnchor.SetLocalX( -margin - numbers[0].renderer.bounds.size.x/2 );
			break;
		}
	}	// SetNumber()

    void OnDestroy() {
        collection = null;
    }

}   // NumberPrinter
