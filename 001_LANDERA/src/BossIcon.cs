/*
 * Fills a portrait slot with level text, grade and class label for heroes, a face sprite and a row
 * of info icons, and opens a BossInfoDescription panel when tapped. The Set and SetRotateSprite
 * overloads take a stage boss entry: its first InfoList element supplies the level and its entries
 * fill the icon row. The other setters show a player unit, a training dummy or a blank slot. Only
 * the boss setters store bossInfo, which the tap handler needs before it opens the panel.
 */
using UnityEngine;

public partial class BossIcon : MonoBehaviour {

    [SerializeField]
    private BossInfoDescription.Anchor anchor;

    [SerializeField]
    private tk2dTextMesh txtGrade;
    [SerializeField]
    private tk2dTextMesh txtLevel;

    [SerializeField]
    private GameObject infoObj;
    [SerializeField]
    private tk2dSprite classType;
    [SerializeField]
    private tk2dSprite[] infoIconList;
    [SerializeField]
    private tk2dClippedSprite faceIcon;

    /// <summary>
    /// Set only by the boss-entry setters; while null, taps are ignored.
    /// </summary>
    private StageDefinition.BossInfo bossInfo = null;
    /// <summary>
    /// Created on the first tap and reused for later taps.
    /// </summary>
    private BossInfoDescription itemInfo = null;

    private bool clickEnabled = true;

    public void Set(StageDefinition.BossInfo boss)
    {
        bossInfo = boss;
        // InfoList must hold at least one entry. A level of 0 leaves whatever text txtLevel
        // already had.
        int level = boss.InfoList[0].level;
        if (level != 0) 
        {
            this.txtLevel.text = string.Format("LV{0}", level);
        }
        
        BattleCharacterDefinition def = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(boss.Id);
        // Grade and class label are shown only for heroes; other unit types hide the whole info
        // group.
        if (def.Type == BattleUnitType.HERO)
        {
            this.infoObj.SetActive(true);
            this.txtGrade.text = def.grade.ToString();
            this.classType.ChangeClassLabelByClass(def.battleClass.unitClassType);
        }
        else
        {
            this.infoObj.SetActive(false);
        }

        this.faceIcon.SetSprite(ResourceManager.Shared.AllFaceCollection, def.FaceImageResourceName);

        // One icon per InfoList entry, extra slots hidden. With four slots and two entries, slots
        // 0 and 1 get sprites and slots 2 and 3 have their renderers disabled. Entries beyond the
        // slot count are not shown.
        for (int i = 0; i < this.infoIconList.Length; ++i)
        {
            if (i < boss.InfoList.Count)
            {
                this.infoIconList[i].renderer.enabled = true;
                infoIconList[i].SetSprite(boss.InfoList[i].icon);
            }
            else
            {
                this.infoIconList[i].renderer.enabled = false;
            }
        }
    }
    public void SetRotateSprite(StageDefinition.BossInfo boss, float alpha = 26)
    {
        bossInfo = boss;
        int level = boss.InfoList[0].level;
        if (level != 0) 
        {
            this.txtLevel.text = string.Format("LV{0}", level);
        }

        BattleCharacterDefinition def = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(boss.Id);
        if (def.Type == BattleUnitType.HERO)
        {
            this.infoObj.SetActive(true);
            this.txtGrade.text = def.grade.ToString();
            this.classType.ChangeClassLabelByClass(def.battleClass.unitClassType);
        }
        else
        {
            this.infoObj.SetActive(false);
        }
        
        this.faceIcon.SetSprite(ResourceManager.Shared.AllFaceCollection, def.FaceImageResourceName);
        // Tests the rotation quaternion's y component, so the face is flipped 180 degrees about Y
        // only once and repeated calls leave it flipped.
        if (faceIcon.transform.localRotation.y == 0f)
        {
            faceIcon.transform.Rotate(new Vector3(0, 1f, 0), 180);
        }
        faceIcon.transform.SetLocalX(15);

        // Unlike Set, unused slots stay visible as the off sprite, tinted with alpha on a 0-255
        // scale, so the default 26 makes them faint.
        for (int i = 0; i < this.infoIconList.Length; ++i)
        {
            if (i < boss.InfoList.Count)
            {
                infoIconList[i].SetSprite(boss.InfoList[i].icon);
                infoIconList[i].color = Color.white;
            }
            else
            {
                infoIconList[i].SetSprite("ui_stage_icon_bossinfo_off");
                infoIconList[i].color = KyUtil.FromRGBA255(255,255,255,alpha);
            }
        }
    }

    public void SetRotateSprite(StageDefinition.BossInfo boss, SoulListData.SoulEnemyData data)
    {
        bossInfo = boss;
        // Writes the soul data onto the passed boss entry itself, so the caller's object carries
        // it afterwards.
        this.bossInfo.souldata = data;
        int level = boss.InfoList[0].level;
        if (level != 0) 
        {
            this.txtLevel.text = string.Format("LV{0}", level);
        }

        BattleCharacterDefinition def = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(boss.Id);
        // If the boss ID has no character definition, the soul enemy's ID is looked up instead.
        if(def == null)
        {
            def = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(data.id);
        }

        if (def.Type == BattleUnitType.HERO)
        {
            this.infoObj.SetActive(true);
            this.txtGrade.text = def.grade.ToString();
            this.classType.ChangeClassLabelByClass(def.battleClass.unitClassType);
        }
        else
        {
            this.infoObj.SetActive(false);
        }

        this.faceIcon.SetSprite(ResourceManager.Shared.AllFaceCollection, def.FaceImageResourceName);
        if (faceIcon.transform.localRotation.y == 0f)
        {
            faceIcon.transform.Rotate(new Vector3(0, 1f, 0), 180);
        }
        faceIcon.transform.SetLocalX(15);

        for (int i = 0; i < this.infoIconList.Length; ++i)
        {
            if (i < boss.InfoList.Count)
            {
                infoIconList[i].SetSprite(boss.InfoList[i].icon);
                infoIconList[i].color = Color.white;
            }
            else
            {
                infoIconList[i].SetSprite("ui_stage_icon_bossinfo_off");
                infoIconList[i].color = KyUtil.FromRGBA255(255,255,255,38);
            }
        }
    }

    /// <summary>
    /// Shows a player unit, with the level taken from its extra data. bossInfo is left as it was,
    /// so taps open the panel only if a boss setter ran earlier.
    /// </summary>
    public void Set(BattleUnitDefinition unit)
    {
        this.infoObj.SetActive(true);

        this.txtLevel.text = string.Format("LV {0}", unit.PlayerUnitExData.level);
        this.txtGrade.text = unit.character.grade.ToString();
        this.classType.ChangeClassLabelByClass(unit.character.battleClass.unitClassType);
        this.faceIcon.SetSprite(ResourceManager.Shared.AllFaceCollection, unit.GetUnitFaceTexture());
        // This flip is unconditional, so each call turns the face another 180 degrees.
        faceIcon.transform.Rotate(new Vector3(0, 1f, 0), 180);
        faceIcon.transform.SetLocalX(15);

        for (int i = 0; i < this.infoIconList.Length; ++i)
        {
            this.infoIconList[i].renderer.enabled = false;
        }
    }

    /// <summary>
    /// Hides every info icon and stops taps from opening the panel.
    /// </summary>
    public void SetInfoObj(bool active)
    {
        for (int i = 0; i < this.infoIconList.Length; ++i)
        {
            this.infoIconList[i].renderer.enabled = false;
        }

        clickEnabled = false;
    }

    public void SetSlime()
    {
        this.infoObj.SetActive(false);

        this.txtLevel.text = string.Format("LV ??");

        // Shows the fixed NPC_WOODENDUMMY face with an unknown level and every icon slot as a
        // faint off sprite.
        BattleCharacterDefinition def = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>("NPC_WOODENDUMMY");
        this.faceIcon.SetSprite(ResourceManager.Shared.AllFaceCollection, def.FaceImageResourceName);
        faceIcon.transform.Rotate(new Vector3(0, 1f, 0), 180);
        faceIcon.transform.SetLocalX(15);
        
        for (int i = 0; i < this.infoIconList.Length; ++i)
        {
            infoIconList[i].SetSprite("ui_stage_icon_bossinfo_off");
            infoIconList[i].color = KyUtil.FromRGBA255(255,255,255,26);
        }
    }

    /// <summary>
    /// Blank slot: placeholder face sprite in a fixed tint, unknown level and no info icons.
    /// </summary>
    public void SetEmpty(Color color)
    {
        this.infoObj.SetActive(false);
        this.txtLevel.text = string.Format("LV ??"); 
        this.faceIcon.SetSprite(ResourceManager.Shared.AllFaceCollection, "ui_collection_icon_03");
        this.faceIcon.color = KyUtil.FromRGBA255(116,107,85,255);
        faceIcon.transform.Rotate(new Vector3(0, 1f, 0), 180);
        faceIcon.transform.SetLocalX(15);

        for (int i = 0; i < this.infoIconList.Length; ++i)
        {
            this.infoIconList[i].renderer.enabled = false;
        }
    }

    private void tk2dEvent_Click()
    {
        if (this.bossInfo == null)
        {
            return;
        }

        if(clickEnabled == false)
        {
            return;
        }

        // Loads the panel prefab from Resources on the first tap, parents it under this icon at a
        // fixed local offset and keeps it for reuse.
        if (this.itemInfo == null)
        {
            this.itemInfo = (Instantiate(Resources.Load("UI/Common/BossInfoDescription")) as GameObject).GetComponent<BossInfoDescription>();
            this.itemInfo.transform.parent = this.transform;
            this.itemInfo.transform.Reset();
            itemInfo.transform.localPosition = new Vector3(6f, -18f, -250f);
        }

        this.itemInfo.gameObject.SetActive(true);
        this.itemInfo.Set(bossInfo, anchor);
    }
    void OnDestroy()
    {
        // Destroys the face sprite component immediately rather than at the end of the frame.
        DestroyImmediate(faceIcon);
        faceIcon=null;
    }
}
