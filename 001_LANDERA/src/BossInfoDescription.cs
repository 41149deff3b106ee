/*
 * Fills a boss tooltip from a stage's boss entry. It takes the level from the first info entry and
 * the name, grade, class and face from the boss's character definition, then adds one
 * icon-and-text row per info entry. Rows come from a pool in dataList: AddItem reuses the next
 * pooled row or instantiates a prefab, and then calls Apply, which stacks the active rows and
 * sizes and places the background for the current anchor. Any left mouse release hides the tooltip
 * and clears the rows.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class BossInfoDescription : MonoBehaviour
{
    [SerializeField]
    private tk2dTextMesh name;
    [SerializeField]
    private tk2dSlicedSprite bg;
    [SerializeField]
    private tk2dSprite bgArrow;
    [SerializeField]
    private tk2dTextMesh txtGrade;
	[SerializeField]
	private tk2dTextMesh txtLevel;
    [SerializeField]
    private GameObject infoObj;
    [SerializeField]
    private tk2dSprite classType;
    [SerializeField]
    private tk2dClippedSprite faceIcon;

    [SerializeField]
    private Anchor anchor = Anchor.UpperRight;

    [SerializeField]
    private List<BossInfoDescription_Data> dataList = new List<BossInfoDescription_Data>();

    public enum Anchor
    {
        UpperLeft, UpperRight, LowerLeft, LowerRight
    }

    /// <summary>
    /// Pool cursor that counts the rows in use. Only ClearItem resets it, so calling Set again
    /// before a clear appends rows after the old ones.
    /// </summary>
    private int index;

    /// <summary>
    /// Row layout: the first row sits at y -99, and each next row is 30 lower (27 size plus 3
    /// margin).
    /// </summary>
    private readonly float startPos = -99f;
    private readonly float itemSize = 27f;
    private readonly float margin = 3f;

	public void Set( StageDefinition.BossInfo boss, Anchor anchor = Anchor.UpperRight)
    {
        {
            // InfoList must hold at least one entry. A level of 0 leaves the level text as it was.
            int level = boss.InfoList[0].level;

            if (level != 0)
            {
                txtLevel.text = string.Format("LV{0}", level);
            }
        }

        {
            // Stored before any AddItem runs, because each AddItem calls Apply, which places the
            // background by this anchor.
            this.anchor = anchor;

            BattleCharacterDefinition definition = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(boss.Id);

            // Falls back to the soul data's id when the boss id has no character definition. The
            // lines below need a definition either way.
            if (definition == null && boss.souldata != null)
            {
                definition = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(boss.souldata.id);
            }

            name.text = TextLocaleDefinition.GetCurrentLocaleText(definition.name);

            if (definition.Type == BattleUnitType.HERO)
            {
                infoObj.SetActive(true);
                txtGrade.text = definition.grade.ToString();
                classType.ChangeClassLabelByClass(definition.battleClass.unitClassType);
            }
            else
            {
                infoObj.SetActive(false);
            }

            faceIcon.SetSprite(ResourceManager.Shared.AllFaceCollection, definition.FaceImageResourceName);
        }

        for (int i = 0; i < boss.InfoList.Count; i++)
        {
            AddItem( boss.InfoList[i].icon , TextLocaleDefinition.GetCurrentLocaleText(boss.InfoList[i].desc));
        }
    }

    void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            this.gameObject.SetActive(false);
            ClearItem();
        }
    }

    public void AddItem( string icon  , string value)
    {
        BossInfoDescription_Data d;

        if (index < dataList.Count)
        {
            d = dataList[index];
            d.gameObject.SetActive(true);
        }
        else
        {
            GameObject obj = Instantiate(Resources.Load("UI/Common/BossInfoDescription_data")) as GameObject;
            d = obj.GetComponent<BossInfoDescription_Data>();
            dataList.Add(d);
        }

        d.Set( icon , value );
        // Parenting rows to the background makes them move with it when Apply repositions it.
        d.transform.parent = bg.transform;

        index++;

        Apply();
    }

    public void Apply()
    {
        int size = 0;
        float y = 0;

        foreach (BossInfoDescription_Data data in dataList)
        {
            if (data.gameObject.activeSelf)
            {
                // Example: the third active row (size 2) lands at -99 - 2 * 30 = -159. Inactive
                // pooled rows are skipped, so no gaps appear.
                y = startPos - (size * (itemSize + margin));

                data.transform.localPosition = new Vector3(0, y, -11);
                size++;
            }
        }

        // Height grows by 10 per active row, so three rows give 35 + 30 = 65. It is set before the
        // switch because the lower anchors read the new height.
        bg.dimensions = new Vector2(82f, 35 + (10 * size));

        switch (anchor)
        {
            case Anchor.UpperRight:
                bg.transform.localPosition = new Vector3(-180f, 36, -10);
                bgArrow.transform.localPosition = new Vector3(-51f, 3f, -10);
                bgArrow.scale = new Vector3(1f, 1f ,1f);
                break;
            case Anchor.UpperLeft:
                bg.transform.localPosition = new Vector3(183f, 36, -10);
                bgArrow.transform.localPosition = new Vector3(54f, 3f, -10);
                bgArrow.scale = new Vector3(-1f, 1f, 1f);
                break;
            case Anchor.LowerRight:
                // Lower anchors lift the background by its height, so with three rows it sits at y
                // 57 + 65 = 122.
                bg.transform.localPosition = new Vector3(-180f, 57 + bg.dimensions.y, -10);
                bgArrow.transform.localPosition = new Vector3(-51f, -3f, -10);
                bgArrow.scale = new Vector3(1f, 1f, 1f);
                break;
            case Anchor.LowerLeft:
                bg.transform.localPosition = new Vector3(183f, 57 + bg.dimensions.y, -10);
                bgArrow.transform.localPosition = new Vector3(54f, -3f, -10);
                bgArrow.scale = new Vector3(-1f, 1f, 1f);
                break;
        }
    }

    public void ClearItem()
    {
        // Rows stay in dataList and are only hidden, ready for reuse by AddItem.
        index = 0;

        foreach (BossInfoDescription_Data data in dataList)
        {
            data.gameObject.SetActive(false);
        }
    }

	public void OnDestroy(){
		DestroyImmediate (faceIcon);
		faceIcon = null;
	}
}
