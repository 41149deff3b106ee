/*
 * Builds a character viewer: it spawns every entry in CharacterList as an inactive model and shows
 * one at a time, with swappable skins, cloaks and animations. Load_Char must run first. It fills
 * GameObjectList in the same order as CharacterList, so select_num indexes both. It also sorts the
 * player-class skin textures into per-class, per-grade lists. The select_num, select_grade and
 * select_skin_num fields carry the current choice. Class, texture and grade handlers change them
 * and then call setFBX, which activates the chosen model, applies the skin and cloak, and updates
 * the labels on the ECT_Manager. PlayAni, getTiming and the IE_move coroutine all act on the model
 * currently selected.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ECT_CharManager : MonoBehaviour
{
    /// <summary>
    /// Chooses the Resources folder that FBX_Init loads the model from. It also decides whether the
    /// skin comes from a fixed file (MONSTER, NPC) or from the class skin lists at selection time
    /// (PC).
    /// </summary>
    [System.Serializable]
    public enum CHARACTER_TYPE
    {
        ///
        /// Player character
        ///
        PC,
        ///
        /// Monster
        ///
        MONSTER,
        ///
        /// Npc character
        ///
        NPC
    }

    /// <summary>
    /// Settings for one viewer entry. The hidden fields are filled at runtime by FBX_Init and
    /// setFBX. Because this is a struct kept in an array, code writes through
    /// CharacterList[index].Field. Writing to a local copy would not change the stored entry.
    /// </summary>
    [System.Serializable]
    public struct ECT_ObjectStat
    {
        /// <summary>
        /// Also used as the class key: setFBX and the texture handlers switch on it, and its value
        /// is shown in the class label.
        /// </summary>
        public string Character_Name;
        public CHARACTER_TYPE Char_Type;
        /// <summary>
        /// Resource name under the Fbx folder of the entry's type; it also names the wrapper object
        /// that holds the model.
        /// </summary>
        public string FBX_Name;
        public string Texture_Name;
        /// <summary>
        /// An empty value means no cloak is spawned, so Manteau stays null and every cloak step is
        /// skipped.
        /// </summary>
        public string manteau_Name;
        public string manteau_Texture_Name;
        [HideInInspector]
        public Texture2D FBX_Tex;
        [HideInInspector]
        public Texture2D manteau_Tex;
        [HideInInspector]
        public GameObject CharFBX;
        [HideInInspector]
        public GameObject Manteau;

    }

    /// <summary>
    /// Receives the animation name lists, scroll list updates, search requests, and holds the UI
    /// labels that setFBX writes to.
    /// </summary>
    public ECT_Manager Manager;
    /// <summary>
    /// Template cloned once per entry as the wrapper parent. Moving and rotating happen on this
    /// wrapper, not on the model.
    /// </summary>
    public GameObject Empty_GameObject;
    ///
    /// Only for fbx testing on ECT Assets. manteau property is created and used dynamically by FBX build for testing
    ///     - if you want to create and use manteau properly, add on CharacterList's inspector
    public ECT_ObjectStat[] CharacterList;
    /// <summary>
    /// Filled by Load_Char with one wrapper per CharacterList entry at the same index.
    /// </summary>
    [HideInInspector]
    public GameObject[] GameObjectList;

    public UIInput SearchName;

    /// <summary>
    /// Index into both CharacterList and GameObjectList; the class handlers wrap it around.
    /// </summary>
    protected int select_num;
    /// <summary>
    /// Position inside the list for the current class and grade. It is set back to 0 on each grade
    /// change, but not on a class change.
    /// </summary>
    protected int select_skin_num;
    /// <summary>
    /// Index 0 to 6 into the per-class texture arrays. It starts at 1, and 0 is the catch-all
    /// grade.
    /// </summary>
    protected int select_grade = 1;

    /// <summary>
    /// Each class array has seven lists indexed by grade. PC_Tex_Init fills slots 1 to 6 by a digit
    /// in the texture name, and slot 0 takes every other character.
    /// </summary>
    private List<Texture2D>[] WA_Tex = new List<Texture2D>[7];
    private List<Texture2D>[] PA_Tex = new List<Texture2D>[7];
    private List<Texture2D>[] AR_Tex = new List<Texture2D>[7];
    private List<Texture2D>[] HU_Tex = new List<Texture2D>[7];
    private List<Texture2D>[] WI_Tex = new List<Texture2D>[7];
    private List<Texture2D>[] PR_Tex = new List<Texture2D>[7];
    /// <summary>
    /// Cloak textures whose name contains "manteau", searched by setFBX to match the current skin.
    /// </summary>
    private List<Texture2D> Manteau_Tex = new List<Texture2D>();

    /// <summary>
    /// Entry point that must run before any other member here. The seven lists per class are
    /// created before PC_Tex_Init adds to them, and GameObjectList is sized to match CharacterList.
    /// </summary>
    public void Load_Char()
    {
        for (int i = 0; i < 7; i++)
        {
            WA_Tex[i] = new List<Texture2D>();
            PA_Tex[i] = new List<Texture2D>();
            AR_Tex[i] = new List<Texture2D>();
            HU_Tex[i] = new List<Texture2D>();
            WI_Tex[i] = new List<Texture2D>();
            PR_Tex[i] = new List<Texture2D>();
        }
        GameObjectList = new GameObject[CharacterList.Length];
        for (int a = 0; a < CharacterList.Length; a++)
        {
            // Each call instantiates, wraps and hides one entry, and stores its wrapper at the
            // same index.
            FBX_Init(a, out GameObjectList[a]);
        }
        PC_Tex_Init();
    }
    /// <summary>
    /// Fills the cloak list and the six per-class grade lists from Resources, using fixed character
    /// positions in each texture name.
    /// </summary>
    private void PC_Tex_Init()
    {
        // Every texture under accessory/texture is loaded, but only names containing "manteau" are
        // kept.
        Texture2D[] manteau = Resources.LoadAll<Texture2D>("accessory/texture");
        for(int i = 0; i < manteau.Length; i++)
        {
            if(manteau[i].name.Contains("manteau"))
            {
                Manteau_Tex.Add(manteau[i]);
            }
        }
        // Each skin under SKIN/PC is sorted by two fixed positions in its name. The two-letter
        // code at positions 8 to 9 picks the class array, and the character at position 11 picks
        // the grade slot. For example, in a name like "xxxxxxx_wa_3..." the texture goes into
        // WA_Tex[3], and with "_wa_x" it goes into WA_Tex[0]. Codes outside the six listed are
        // ignored.
        Texture2D[] temp_tex = Resources.LoadAll<Texture2D>("SKIN/PC");
        for (int i = 0; i < temp_tex.Length; i++)
        {
            switch (temp_tex[i].name.Substring(8, 2))
            {
                case "wa":
                    {
                        switch (temp_tex[i].name.Substring(11, 1))
                        {
                            case "1":
                                WA_Tex[1].Add(temp_tex[i]);
                                break;
                            case "2":
                                WA_Tex[2].Add(temp_tex[i]);
                                break;
                            case "3":
                                WA_Tex[3].Add(temp_tex[i]);
                                break;
                            case "4":
                                WA_Tex[4].Add(temp_tex[i]);
                                break;
                            case "5":
                                WA_Tex[5].Add(temp_tex[i]);
                                break;
                            case "6":
                                WA_Tex[6].Add(temp_tex[i]);
                                break;
                            default:
                                WA_Tex[0].Add(temp_tex[i]);
                                break;
                        }
                    }
                    break;
                case "pa":
                    {
                        switch (temp_tex[i].name.Substring(11, 1))
                        {
                            case "1": 
                                PA_Tex[1].Add(temp_tex[i]);
                                break;
                            case "2":
                                PA_Tex[2].Add(temp_tex[i]);
                                break;
                            case "3":
                                PA_Tex[3].Add(temp_tex[i]);
                                break;
                            case "4":
                                PA_Tex[4].Add(temp_tex[i]);
                                break;
                            case "5":
                                PA_Tex[5].Add(temp_tex[i]);
                                break;
                            case "6":
                                PA_Tex[6].Add(temp_tex[i]);
                                break;
                            default:
                                PA_Tex[0].Add(temp_tex[i]);
                                break;
                        }
                    }
                    break;
                case "ar":
                    {
                        switch (temp_tex[i].name.Substring(11, 1))
                        {
                            case "1":
                                AR_Tex[1].Add(temp_tex[i]);
                                break;
                            case "2":
                                AR_Tex[2].Add(temp_tex[i]);
                                break;
                            case "3":
                                AR_Tex[3].Add(temp_tex[i]);
                                break;
                            case "4":
                                AR_Tex[4].Add(temp_tex[i]);
                                break;
                            case "5":
                                AR_Tex[5].Add(temp_tex[i]);
                                break;
                            case "6":
                                AR_Tex[6].Add(temp_tex[i]);
                                break;
                            default:
                                AR_Tex[0].Add(temp_tex[i]);
                                break;
                        }
                    }
                    break;
                case "hu":
                    {
                        switch (temp_tex[i].name.Substring(11, 1))
                        {
                            case "1":
                                HU_Tex[1].Add(temp_tex[i]);
                                break;
                            case "2":
                                HU_Tex[2].Add(temp_tex[i]);
                                break;
                            case "3":
                                HU_Tex[3].Add(temp_tex[i]);
                                break;
                            case "4": 
                                HU_Tex[4].Add(temp_tex[i]);
                                break;
                            case "5":
                                HU_Tex[5].Add(temp_tex[i]);
                                break;
                            case "6":
                                HU_Tex[6].Add(temp_tex[i]);
                                break;
                            default:
                                HU_Tex[0].Add(temp_tex[i]);
                                break;
                        }
                    }
                    break;
                case "wi":
                    {
                        switch (temp_tex[i].name.Substring(11, 1))
                        {
                            case "1":
                                WI_Tex[1].Add(temp_tex[i]);
                                break;
                            case "2":
                                WI_Tex[2].Add(temp_tex[i]);
                                break;
                            case "3":
                                WI_Tex[3].Add(temp_tex[i]);
                                break;
                            case "4":
                                WI_Tex[4].Add(temp_tex[i]);
                                break;
                            case "5":
                                WI_Tex[5].Add(temp_tex[i]);
                                break;
                            case "6":
                                WI_Tex[6].Add(temp_tex[i]);
                                break;
                            default:
                                WI_Tex[0].Add(temp_tex[i]);
                                break;
                        }
                    }
                    break;
                case "pr":
                    {
                        switch (temp_tex[i].name.Substring(11, 1))
                        {
                            case "1":
                                PR_Tex[1].Add(temp_tex[i]);
                                break;
                            case "2":
                                PR_Tex[2].Add(temp_tex[i]);
                                break;
                            case "3":
                                PR_Tex[3].Add(temp_tex[i]);
                                break;
                            case "4":
                                PR_Tex[4].Add(temp_tex[i]);
                                break;
                            case "5":
                                PR_Tex[5].Add(temp_tex[i]);
                                break;
                            case "6":
                                PR_Tex[6].Add(temp_tex[i]);
                                break;
                            default:
                                PR_Tex[0].Add(temp_tex[i]);
                                break;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
    /// <summary>
    /// Spawns one entry's model from its type folder and optionally attaches a cloak. It lists the
    /// model's animations for the manager, then puts the model under a fresh wrapper at the origin,
    /// turned 180 degrees about Y. It swaps every renderer's shader and leaves wrapper and cloak
    /// inactive. The wrapper is returned through saveGameObject.
    /// </summary>
    private void FBX_Init(int objStatCount, out GameObject saveGameObject)
    {
        GameObject CharacterFBX = null;
        GameObject manteau = null;
        switch (CharacterList[objStatCount].Char_Type)
        {
            case CHARACTER_TYPE.PC:
                {
                    // PC entries load no FBX_Tex here. Their skin is chosen later by setFBX from
                    // the class lists.
                    CharacterFBX = Instantiate(Resources.Load<GameObject>("Fbx/PC/" + CharacterList[objStatCount].FBX_Name)) as GameObject;
                    CharacterList[objStatCount].CharFBX = CharacterFBX;
                    if (CharacterList[objStatCount].manteau_Name != string.Empty)
                    {
                        manteau = Instantiate(Resources.Load<GameObject>("accessory/" + CharacterList[objStatCount].manteau_Name)) as GameObject;
                        // Parenting the cloak to the model keeps it moving and rotating with the
                        // model. It is also why the shader loop below reaches the cloak.
                        manteau.transform.parent = CharacterFBX.transform;
                        manteau.name = "Manteau";
                        CharacterList[objStatCount].Manteau = manteau;
                    }
                }
                break;
            case CHARACTER_TYPE.MONSTER:
                {
                    CharacterFBX = Instantiate(Resources.Load<GameObject>("Fbx/MON/" + CharacterList[objStatCount].FBX_Name)) as GameObject;
                    CharacterList[objStatCount].CharFBX = CharacterFBX;
                    // MONSTER and NPC entries take their skin and cloak texture from the names in
                    // the inspector. setFBX reapplies these stored textures in its default branch.
                    CharacterList[objStatCount].FBX_Tex = Resources.Load<Texture2D>("SKIN/Mon/" + CharacterList[objStatCount].Texture_Name);
                    if (CharacterList[objStatCount].manteau_Name != string.Empty)
                    {
                        manteau = Instantiate(Resources.Load<GameObject>("accessory/" + CharacterList[objStatCount].manteau_Name)) as GameObject;
                        manteau.transform.parent = CharacterFBX.transform;
                        manteau.name = "Manteau";
                        CharacterList[objStatCount].Manteau = manteau;
                        CharacterList[objStatCount].manteau_Tex = Resources.Load<Texture2D>("accessory/texture/" + CharacterList[objStatCount].manteau_Texture_Name);
                    }
                }
                break;
            case CHARACTER_TYPE.NPC:
                {
                    CharacterFBX = Instantiate(Resources.Load<GameObject>("Fbx/NPC/" + CharacterList[objStatCount].FBX_Name)) as GameObject;
                    CharacterList[objStatCount].CharFBX = CharacterFBX;
                    CharacterList[objStatCount].FBX_Tex = Resources.Load<Texture2D>("SKIN/NPC/" + CharacterList[objStatCount].Texture_Name);
                    if (CharacterList[objStatCount].manteau_Name != string.Empty)
                    {
                        manteau = Instantiate(Resources.Load<GameObject>("accessory/" + CharacterList[objStatCount].manteau_Name)) as GameObject;
                        manteau.transform.parent = CharacterFBX.transform;
                        manteau.name = "Manteau";
                        CharacterList[objStatCount].Manteau = manteau;
                        CharacterList[objStatCount].manteau_Tex = Resources.Load<Texture2D>("accessory/texture/" + CharacterList[objStatCount].manteau_Texture_Name);
                    }
                }
                break;
            default:
                break;
        }

        List<string> aniList = new List<string>();
        // Every AnimationState in the model's Animation component is read by clip name. The list
        // goes to the manager together with the entry's name.
        Animation ani = CharacterList[objStatCount].CharFBX.GetComponent<Animation>();
        foreach (AnimationState key in ani)
        {
            aniList.Add(key.clip.name);            
        }
        Manager.AniButton_Create(CharacterList[objStatCount].Character_Name, aniList);

        GameObject tempObj = Instantiate(Empty_GameObject) as GameObject;
        tempObj.transform.parent = this.transform;
        tempObj.transform.localPosition = Vector3.zero;
        // The model is parented after the wrapper sits at the local origin. The model's own local
        // position is then zeroed, so every entry appears at the same spot and faces the viewer.
        CharacterFBX.transform.parent = tempObj.transform;
        CharacterFBX.transform.localRotation = Quaternion.Euler(new Vector3(0, 180.0f, 0));
        CharacterFBX.transform.localPosition = Vector3.zero;

        saveGameObject = tempObj;
        saveGameObject.name = CharacterList[objStatCount].FBX_Name;

        // Taken over the wrapper after parenting, so both the model and its cloak renderers get
        // the shader looked up by name. Reading .material gives each renderer its own material
        // copy, so later mainTexture changes in setFBX affect only that renderer.
        Renderer[] render = saveGameObject.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < render.Length; i++)
        {
            render[i].material.shader = Shader.Find("FenvoRa/UnLitColor");
        }

        if (manteau)
        {
            // Cloaks start hidden. For player classes, setFBX shows one only when a matching cloak
            // texture exists.
            manteau.SetActive(false);
        }

        // All entries start inactive, and setFBX activates the selected one.
        saveGameObject.SetActive(false);


    }

    /// <summary>
    /// Hides every wrapper, then shows the one at select_num. For the six class names it applies
    /// the skin at [select_grade][select_skin_num] from that class's list and stores it in the
    /// entry. Other names reapply the stored FBX_Tex and manteau_Tex. The class and texture labels
    /// are then updated from the entry. Callers pass Character_Name, and the grade and skin indices
    /// must lie inside the chosen list.
    /// </summary>
    public void setFBX(string className)
    {
        // Turning all wrappers off first means exactly the selected one stays active, whatever was
        // shown before.
        for (int i = 0; i < GameObjectList.Length; i++)
        {
            GameObjectList[i].SetActive(false);
        }
        GameObjectList[select_num].SetActive(true);

        string searchtexture = string.Empty;
        switch (className)
        {
            case "Warrior":
                {
                    CharacterList[select_num].CharFBX.GetComponentInChildren<Renderer>().material.mainTexture = WA_Tex[select_grade][select_skin_num];
                    CharacterList[select_num].FBX_Tex = WA_Tex[select_grade][select_skin_num];
                    // Storing the name lets TextureText show it and gives the key for the cloak
                    // search.
                    CharacterList[select_num].Texture_Name = WA_Tex[select_grade][select_skin_num].name;

                    // The cloak texture must contain the skin name followed by "_manteau". For
                    // example, skin "abc" matches a cloak texture named "abc_manteau" or any name
                    // containing that.
                    searchtexture = CharacterList[select_num].FBX_Tex.name + "_manteau";
                    // With an empty cloak list this loop never runs and the cloak keeps its
                    // previous visibility. A PC class entry without a Manteau skips the loop.
                    for (int i = 0; CharacterList[select_num].Manteau && i < Manteau_Tex.Count; i++)
                    {
                        // A match shows the cloak, records and applies the texture, and stops the
                        // loop. Each miss hides the cloak first, so if nothing matches the cloak
                        // ends hidden.
                        if(Manteau_Tex[i].name.Contains(searchtexture))
                        {
                            CharacterList[select_num].Manteau.SetActive(true);
                            CharacterList[select_num].manteau_Tex = Manteau_Tex[i];
                            CharacterList[select_num].Manteau.GetComponentInChildren<Renderer>().material.mainTexture = Manteau_Tex[i];

                            break;
                        }
                        CharacterList[select_num].Manteau.SetActive(false);
                    }
                }
                break;
            case "Paladin":
                {
                    // Same steps as the Warrior branch, using the Paladin lists.
                    CharacterList[select_num].CharFBX.GetComponentInChildren<Renderer>().material.mainTexture = PA_Tex[select_grade][select_skin_num];
                    CharacterList[select_num].FBX_Tex = PA_Tex[select_grade][select_skin_num];
                    CharacterList[select_num].Texture_Name = PA_Tex[select_grade][select_skin_num].name;

                    searchtexture = CharacterList[select_num].FBX_Tex.name + "_manteau";
                    for (int i = 0; CharacterList[select_num].Manteau && i < Manteau_Tex.Count; i++)
                    {
                        if(Manteau_Tex[i].name.Contains(searchtexture))
                        {
                            CharacterList[select_num].Manteau.SetActive(true);
                            CharacterList[select_num].manteau_Tex = Manteau_Tex[i];
                            CharacterList[select_num].Manteau.GetComponentInChildren<Renderer>().material.mainTexture = Manteau_Tex[i];

                            break;
                        }
                        CharacterList[select_num].Manteau.SetActive(false);
                    }
                }
               
                break;
            case "Archer":
                {
                    // Same steps as the Warrior branch, using the Archer lists.
                    CharacterList[select_num].CharFBX.GetComponentInChildren<Renderer>().material.mainTexture = AR_Tex[select_grade][select_skin_num];
                    CharacterList[select_num].FBX_Tex = AR_Tex[select_grade][select_skin_num];
                    CharacterList[select_num].Texture_Name = AR_Tex[select_grade][select_skin_num].name;

                    searchtexture = CharacterList[select_num].FBX_Tex.name + "_manteau";
                    for (int i = 0; CharacterList[select_num].Manteau && i < Manteau_Tex.Count; i++)
                    {
                        if(Manteau_Tex[i].name.Contains(searchtexture))
                        {
                            CharacterList[select_num].Manteau.SetActive(true);
                            CharacterList[select_num].manteau_Tex = Manteau_Tex[i];
                            CharacterList[select_num].Manteau.GetComponentInChildren<Renderer>().material.mainTexture = Manteau_Tex[i];

                            break;
                        }
                        CharacterList[select_num].Manteau.SetActive(false);
                    }
                }
               
                break;
            case "Hunter":
                {
                    // Same steps as the Warrior branch, using the Hunter lists.
                    CharacterList[select_num].CharFBX.GetComponentInChildren<Renderer>().material.mainTexture = HU_Tex[select_grade][select_skin_num];
                    CharacterList[select_num].FBX_Tex = HU_Tex[select_grade][select_skin_num];
                    CharacterList[select_num].Texture_Name = HU_Tex[select_grade][select_skin_num].name;

                    searchtexture = CharacterList[select_num].FBX_Tex.name + "_manteau";
                    for (int i = 0; CharacterList[select_num].Manteau && i < Manteau_Tex.Count; i++)
                    {
                        if(Manteau_Tex[i].name.Contains(searchtexture))
                        {
                            CharacterList[select_num].Manteau.SetActive(true);
                            CharacterList[select_num].manteau_Tex = Manteau_Tex[i];
                            CharacterList[select_num].Manteau.GetComponentInChildren<Renderer>().material.mainTexture = Manteau_Tex[i];

                            break;
                        }
                        CharacterList[select_num].Manteau.SetActive(false);
                    }
                }
               
                break;
            case "Wizard":
                {
                    // Same steps as the Warrior branch, using the Wizard lists.
                    CharacterList[select_num].CharFBX.GetComponentInChildren<Renderer>().material.mainTexture = WI_Tex[select_grade][select_skin_num];
                    CharacterList[select_num].FBX_Tex = WI_Tex[select_grade][select_skin_num];
                    CharacterList[select_num].Texture_Name = WI_Tex[select_grade][select_skin_num].name;

                    searchtexture = CharacterList[select_num].FBX_Tex.name + "_manteau";
                    for (int i = 0; CharacterList[select_num].Manteau && i < Manteau_Tex.Count; i++)
                    {
                        if(Manteau_Tex[i].name.Contains(searchtexture))
                        {
                            CharacterList[select_num].Manteau.SetActive(true);
                            CharacterList[select_num].manteau_Tex = Manteau_Tex[i];
                            CharacterList[select_num].Manteau.GetComponentInChildren<Renderer>().material.mainTexture = Manteau_Tex[i];

                            break;
                        }
                        CharacterList[select_num].Manteau.SetActive(false);
                    }
                }
                
                break;
            case "Priest":
                {
                    // Same steps as the Warrior branch, using the Priest lists.
                    CharacterList[select_num].CharFBX.GetComponentInChildren<Renderer>().material.mainTexture = PR_Tex[select_grade][select_skin_num];
                    CharacterList[select_num].FBX_Tex = PR_Tex[select_grade][select_skin_num];
                    CharacterList[select_num].Texture_Name = PR_Tex[select_grade][select_skin_num].name;

                    searchtexture = CharacterList[select_num].FBX_Tex.name + "_manteau";
                    for (int i = 0; CharacterList[select_num].Manteau && i < Manteau_Tex.Count; i++)
                    {
                        if(Manteau_Tex[i].name.Contains(searchtexture))
                        {
                            CharacterList[select_num].Manteau.SetActive(true);
                            CharacterList[select_num].manteau_Tex = Manteau_Tex[i];
                            CharacterList[select_num].Manteau.GetComponentInChildren<Renderer>().material.mainTexture = Manteau_Tex[i];

                            break;
                        }
                        CharacterList[select_num].Manteau.SetActive(false);
                    }
                }
               
                break;
            default:
                {
                    // Names that are not player classes keep the textures loaded by FBX_Init. Only
                    // the texture is reapplied, and the cloak's visibility is left as it is.
                    CharacterList[select_num].CharFBX.GetComponentInChildren<Renderer>().material.mainTexture = CharacterList[select_num].FBX_Tex;
                    if (CharacterList[select_num].Manteau)
                    {
                        CharacterList[select_num].Manteau.GetComponentInChildren<Renderer>().material.mainTexture = CharacterList[select_num].manteau_Tex;
                    }
                }
                break;
        }
        // The labels read the entry after the switch, so they show the texture name just stored
        // for class entries.
        Manager.UI_Manager.ClassText.text = CharacterList[select_num].Character_Name;
        Manager.UI_Manager.TextureText.text = CharacterList[select_num].Texture_Name;
    }

    /// <summary>
    /// Restarts the named animation on every FBXCharacterController under the selected wrapper, so
    /// a model and its cloak play together.
    /// </summary>
    public void PlayAni(string aniName)
    {
        Debug.Log(GameObjectList[select_num].name);
        FBXCharacterController[] ani = GameObjectList[select_num].GetComponentsInChildren<FBXCharacterController>();
        foreach (FBXCharacterController ani_key in ani)
        {
            // Each controller is stopped before Play, so the clip starts from its beginning.
            ani_key.Stop();
            ani_key.Play(aniName, null, null, true);
        }
    }
    /// <summary>
    /// Same as PlayAni(string), but it plays the default clip of the first Animation found under
    /// the selected wrapper.
    /// </summary>
    public void PlayAni()
    {
        FBXCharacterController[] ani = GameObjectList[select_num].GetComponentsInChildren<FBXCharacterController>();
        string temp = GameObjectList[select_num].GetComponentInChildren<Animation>().clip.name;
        foreach (FBXCharacterController ani_key in ani)
        {
            ani_key.Stop();
            ani_key.Play(temp, null, null, true);
        }
    }

    public string getSelectName()
    {
        return CharacterList[select_num].Character_Name;
    }
    /// <summary>
    /// Returns seven timing values for the default clip of the selected model, with -1 marking
    /// unused slots. The values come from the first FBXCharacterController's timings entry whose
    /// aniName equals that clip name.
    /// </summary>
    public float[] getTiming()
    {
        float[] saveTimes = new float[7];
        for (int i = 0; i < saveTimes.Length; i++)
        {
            // -1 marks slots that the clip's timing data does not reach.
            saveTimes[i] = -1;
        }
        string aniTemp = GameObjectList[select_num].GetComponentInChildren<Animation>().clip.name;
        FBXCharacterController FBXTiming_temp = GameObjectList[select_num].GetComponentInChildren<FBXCharacterController>();
        for (int i = 0; i < FBXTiming_temp.timings.Length; i++)
        {
            // Every matching entry is copied, so when several match, a later one overwrites the
            // earlier one slot by slot.
            if (FBXTiming_temp.timings[i].aniName == aniTemp)
            {
                for (int j = 0; j < 7; j++)
                {
                    // Stops once j passes the last index of timesSec. With three times, slots 0 to
                    // 2 are filled and 3 to 6 stay -1; times beyond seven are dropped.
                    if(FBXTiming_temp.timings[i].timesSec.Length -1 < j)
                    {
                        break;
                    }
                    saveTimes[j] = FBXTiming_temp.timings[i].timesSec[j];
                }
            }
        }
        return saveTimes;
    }

    /// <summary>
    /// Sends the search text to the manager only while the input field has focus, together with the
    /// selected entry's name.
    /// </summary>
    public void Search()
    {
        if(SearchName.isSelected)
        {
            Manager.ScrollButtonSearch(CharacterList[select_num].Character_Name, SearchName.value);
        }
    }
    /// <summary>
    /// Text inputs read by IE_move: speed in units per second, delay before moving, and how long to
    /// move, both in seconds.
    /// </summary>
    public UIInput MoveSpeed, MoveDelay, MoveTime;
    /// <summary>
    /// Restarts the move from the origin. The coroutine is started by its string name, so the
    /// string form of StopCoroutine can stop a previous run before the position reset.
    /// </summary>
    public void CharMove()
    {
        StopCoroutine("IE_move");
        CharPosReset();
        StartCoroutine("IE_move");
    }
    void CharInputReset()
    {
        MoveDelay.value = "0";
        MoveTime.value = "0";
    }
    void CharPosReset()
    {
        // Sets the wrapper back to its parent's origin, where FBX_Init placed it.
        GameObjectList[select_num].transform.localPosition = Vector3.zero;
    }
    /// <summary>
    /// Waits for the delay, then moves the selected wrapper along its local right axis in fixed
    /// steps about 0.02 seconds apart. It stops once the measured elapsed time reaches moveTime.
    /// The three inputs must hold numbers that Convert.ToSingle can parse.
    /// </summary>
    IEnumerator IE_move()
    {
        float UP_Time = Time.time;
        float IE_Time = 0;
        float moveSpeed = System.Convert.ToSingle(MoveSpeed.value);
        float moveDelay = System.Convert.ToSingle(MoveDelay.value);
        float moveTime = System.Convert.ToSingle(MoveTime.value);

        // UP_Time is reset after the wait, so the delay does not count toward moveTime.
        yield return new WaitForSeconds(moveDelay);
        UP_Time = Time.time;
        while (IE_Time < moveTime)
        {
            // UP_Time briefly holds the real time since the last step, which is added to IE_Time,
            // and then becomes the new timestamp.
            UP_Time = Time.time - UP_Time;
            IE_Time += UP_Time;
            // Each step moves moveSpeed * 0.02 units whatever the real interval was. With speed 5
            // and time 1, there are at most about 50 steps, or 5 units; a longer real wait per
            // step means fewer steps and less distance.
            GameObjectList[select_num].transform.Translate(Vector3.right * moveSpeed * 0.02f);
            UP_Time = Time.time;
            yield return new WaitForSeconds(0.02f);
        }
    }

    /// <summary>
    /// Moves to the next entry and wraps from the last to 0. The grade and skin indices are kept,
    /// then the model and the manager's scroll list are refreshed.
    /// </summary>
    private void ClassRight()
    {
        if (select_num < CharacterList.Length - 1)
        {
            select_num++;
        }
        else
        {
            select_num = 0;
        }
        setFBX(CharacterList[select_num].Character_Name);
        Manager.ScrollListChange(CharacterList[select_num].Character_Name);

    }
    /// <summary>
    /// Moves to the previous entry and wraps from 0 to the last. It otherwise matches ClassRight.
    /// </summary>
    private void ClassLeft()
    {
        if (select_num > 0)
        {
            select_num--;
        }
        else
        {
            select_num = CharacterList.Length - 1;
        }
        setFBX(CharacterList[select_num].Character_Name);
        Manager.ScrollListChange(CharacterList[select_num].Character_Name);
    }

    /// <summary>
    /// Steps forward through the current class's skins for the selected grade, wrapping to 0 after
    /// the last. With three skins, index 2 goes to 0. For names that are not classes the index is
    /// unchanged, and setFBX then reapplies the stored textures.
    /// </summary>
    private void TextureRight()
    {
        switch (CharacterList[select_num].Character_Name)
        {
            case "Warrior":
                {
                    if (select_skin_num < WA_Tex[select_grade].Count - 1)
                    {
                        select_skin_num++;
                    }
                    else
                    {
                        select_skin_num = 0;
                    }
                }
                break;
            case "Paladin":
                {
                    if (select_skin_num < PA_Tex[select_grade].Count - 1)
                    {
                        select_skin_num++;
                    }
                    else
                    {
                        select_skin_num = 0;
                    }
                }
                break;
            case "Archer":
                {
                    if (select_skin_num < AR_Tex[select_grade].Count - 1)
                    {
                        select_skin_num++;
                    }
                    else
                    {
                        select_skin_num = 0;
                    }
                }
                break;
            case "Hunter":
                {
                    if (select_skin_num < HU_Tex[select_grade].Count - 1)
                    {
                        select_skin_num++;
                    }
                    else
                    {
                        select_skin_num = 0;
                    }
                }
                break;
            case "Wizard":
                {
                    if (select_skin_num < WI_Tex[select_grade].Count - 1)
                    {
                        select_skin_num++;
                    }
                    else
                    {
                        select_skin_num = 0;
                    }
                }
                break;
            case "Priest":
                {
                    if (select_skin_num < PR_Tex[select_grade].Count - 1)
                    {
                        select_skin_num++;
                    }
                    else
                    {
                        select_skin_num = 0;
                    }
                }
                break;
            default:
                break;
        }
        setFBX(CharacterList[select_num].Character_Name);
    }
    /// <summary>
    /// Steps back through the current class's skins for the selected grade, wrapping from 0 to the
    /// last index. With three skins, index 0 goes to 2.
    /// </summary>
    private void TextureLeft()
    {
        switch (CharacterList[select_num].Character_Name)
        {
            case "Warrior":
                {
                    if (select_skin_num > 0)
                    {
                        select_skin_num--;
                    }
                    else
                    {
                        select_skin_num = WA_Tex[select_grade].Count - 1;
                    }
                }
                break;
            case "Paladin":
                {
                    if (select_skin_num > 0)
                    {
                        select_skin_num--;
                    }
                    else
                    {
                        select_skin_num = PA_Tex[select_grade].Count - 1;
                    }
                }
                break;
            case "Archer":
                {
                    if (select_skin_num > 0)
                    {
                        select_skin_num--;
                    }
                    else
                    {
                        select_skin_num = AR_Tex[select_grade].Count - 1;
                    }
                }
                break;
            case "Hunter":
                {
                    if (select_skin_num > 0)
                    {
                        select_skin_num--;
                    }
                    else
                    {
                        select_skin_num = HU_Tex[select_grade].Count - 1;
                    }
                }
                break;
            case "Wizard":
                {
                    if (select_skin_num > 0)
                    {
                        select_skin_num--;
                    }
                    else
                    {
                        select_skin_num = WI_Tex[select_grade].Count - 1;
                    }
                }
                break;
            case "Priest":
                {
                    if (select_skin_num > 0)
                    {
                        select_skin_num--;
                    }
                    else
                    {
                        select_skin_num = PR_Tex[select_grade].Count - 1;
                    }
                }
                break;
            default:
                break;
        }
        setFBX(CharacterList[select_num].Character_Name);
    }
    /// <summary>
    /// Each grade handler sets the grade slot and resets the skin index to 0, because the grade
    /// lists can differ in length. It then redraws through setFBX.
    /// </summary>
    private void Grade1()
    {
        select_grade = 1;
        select_skin_num = 0;
        setFBX(CharacterList[select_num].Character_Name);
    }
    private void Grade2()
    {
        select_grade = 2;
        select_skin_num = 0;
        setFBX(CharacterList[select_num].Character_Name);
    }
    private void Grade3()
    {
        select_grade = 3;
        select_skin_num = 0;
        setFBX(CharacterList[select_num].Character_Name);
    }
    private void Grade4()
    {
        select_grade = 4;
        select_skin_num = 0;
        setFBX(CharacterList[select_num].Character_Name);
    }
    private void Grade5()
    {
        select_grade = 5;
        select_skin_num = 0;
        setFBX(CharacterList[select_num].Character_Name);
    }
    private void Grade6()
    {
        select_grade = 6;
        select_skin_num = 0;
        setFBX(CharacterList[select_num].Character_Name);
    }
    /// <summary>
    /// Selects slot 0, which holds the class skins whose grade character is not a digit from 1 to
    /// 6.
    /// </summary>
    private void Grade0()
    {
        select_grade = 0;
        select_skin_num = 0;
        setFBX(CharacterList[select_num].Character_Name);
    }
}
