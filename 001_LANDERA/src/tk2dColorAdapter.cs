using UnityEngine;

/// <summary>
/// Helper tk2dSprite color 가 editor 에서 설정한 color 대로 적용되지 않는 버그가 있음
/// 이를 방지하기 위한 스크립트
/// </summary>
[ExecuteInEditMode]
public class tk2dColorAdapter : MonoBehaviour
{

    /// <summary>
    /// Editor-set colours on a tk2d sprite can fail to apply, so this component forces its own
    /// colour onto the sprite.
    /// </summary>
    private tk2dBaseSprite sprite;
    public Color color = Color.white;

    // Use this for initialization
    void Start()
    {
        sprite = GetComponent<tk2dBaseSprite>();
        if (sprite != null)
            sprite.color = color;
    }

    // Update is called once per frame
    void Update()
    {
        // Checked every frame, and in edit mode as well, so any colour written elsewhere is
        // replaced by this component's colour.
        if (sprite != null && sprite.color != color)
            sprite.color = color;
    }
}
