/*
 * Sets the same text and a shared outline offset on every sprite in a static sprite batcher,
 * rebuilding the batch after each change. Sprites named lt, rt, lb and rb are placed at diagonal
 * corners, and "shadow" is placed below.
 */
using UnityEngine;

public class tk2dStaticSpriteBatchedText : MonoBehaviour
{
    private tk2dStaticSpriteBatcher sprBatcher;

    protected float offset = 1f;

    /// <summary>
    /// The getter reads only the first batched sprite; the setter writes every sprite, then
    /// rebuilds once.
    /// </summary>
    public string Text
    {
        get
        {
            return sprBatcher.batchedSprites[0].FormattedText;
        }
        set
        {
            foreach (var bs in sprBatcher.batchedSprites)
            {
                bs.FormattedText = value;
            }
            sprBatcher.Build();
        }
    }

    /// <summary>
    /// The field defaults to 1, but no positions change until this setter runs. Example with offset
    /// 1: lt moves to (-1, 1) and shadow to (0, 0.2). Sprites with other names are left where they
    /// are.
    /// </summary>
    public float Offset
    {
        get
        {
            return offset;
        }
        set
        {
            offset = value;
            foreach (var bs in sprBatcher.batchedSprites)
            {
                switch (bs.name)
                {
                    case "lt":
                        bs.position = new Vector3(-offset, offset, 0.0001f);
                        break;
                    case "rt":
                        bs.position = new Vector3(offset, offset, 0.0001f);
                        break;
                    case "lb":
                        bs.position = new Vector3(-offset, -offset, 0.0001f);
                        break;
                    case "rb":
                        bs.position = new Vector3(offset, -offset, 0.0001f);
                        break;
                    case "shadow":
                        bs.position = new Vector3(0, -offset + 1.2f, 0.0001f);
                        break;
                }
            }
            sprBatcher.Build();
        }
    }

    /// <summary>
    /// The batcher is cached here, so Text and Offset can only be used after Awake has run.
    /// </summary>
    private void Awake()
    {
        sprBatcher = this.gameObject.GetComponent<tk2dStaticSpriteBatcher>();
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}
