using UnityEngine;

//create a tk2dSlicedSprite with length
//compare with applied dynamictext.width or tk2dTextVox.boundsCenter.size
//minus difference of width.

public class TmpSpriteSizer : MonoBehaviour {

    //! 모든 길이에 변형을 주는 기준이 될 TextMesh를 지정한다.
    [SerializeField] private tk2dTextMesh defaultTextMesh;
    
    //! 모든 길이에 변형을 주는 기준이 될 String. "제대로된 기존 크기"가 될 String을 지정한다.
    //계산에 쓰일 Estimated String.
    [SerializeField] private string defaultSizeString;

    //! 위 String을 근거로 길이에 변형을 줄 Target들을 입력한다.
    [SerializeField] private tk2dSlicedSprite[] arrTargets;
    

    // Use this for initialization
    void Start()
    {
        
        if (defaultTextMesh == null)
        {
            defaultTextMesh = GetComponent<tk2dTextMesh>();
        }

        // Sprites shrink or grow by the difference in half-widths between the current text and the
        // reference string.
        if (defaultSizeString != defaultTextMesh.text)
        { 
        
            float offset = defaultTextMesh.GetEstimatedMeshBoundsForString(defaultTextMesh.text).extents.x 
                - defaultTextMesh.GetEstimatedMeshBoundsForString(defaultSizeString).extents.x;

            foreach (tk2dSlicedSprite sprite in arrTargets)
            {
                Vector2 originalSize = sprite.dimensions;
                // Width change is divided by 3 to turn text units into sprite dimensions; a
                // 30-unit longer half-width shrinks the sprite by 10, while shorter text widens
                // it.
                sprite.dimensions = new Vector2(originalSize.x - offset/3, originalSize.y);

                // Width is clamped at zero so very long text cannot produce a negative sprite.
                if (sprite.dimensions.x < 0.0f)
                {
                    sprite.dimensions = new Vector2(0.0f, sprite.dimensions.y);
                }

            }
        }

        Destroy(this);

    }
}
