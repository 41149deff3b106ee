/*
 * Shows the breads fetched from the oven as a reward popup, then hands control back to the bakery
 * screen. The caller sets result and manager, then calls Setup. Setup turns the result keys into a
 * sorted list of BreadDefinitions, stacks one BakeryRewardItem row per bread in the scroll area,
 * plays the result dialogue and subscribes Exit to the manager's OnExit. Exit, reached from the
 * dialogue's OK trigger or OnExit, pops the popup and refreshes the manager. It then plays an NPC
 * animation chain and holds manager.isAnimation true until the chain ends. Dispose removes the
 * subscription.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BakeryRewardConfirmManager : Popup
{
    // fields
    #region fields...
    [SerializeField] tk2dSpriteFromTexture _light;
    /// <summary>
    /// Scroll area that holds the reward rows; its ContentLength doubles as the next row's offset.
    /// </summary>
    [SerializeField] tk2dUIScrollableArea _saDetail;
    [SerializeField] private Dialogue _dialogue;    //!< Dialogue.

    /// <summary>
    /// Bread key to count, filled by the caller before Setup; SortingItems and Setup both read it.
    /// </summary>
    public Dictionary<string, int> result = null;
    public BakeryUIManager manager = null;

    /// <summary>
    /// Row height plus _yMargin gives the 87-unit step between rows.
    /// </summary>
    float _yLength = 84f;
    float _yMargin = 3;
    
    List<BreadDefinition> list = new List<BreadDefinition>();

    #endregion

    // methods
    #region methods...
    public override void Init()
    {
    }

    /// <summary>
    /// Pops itself first, then rebuilds the manager's rows and dialogue, then plays imback,
    /// thankyouafter and idle in sequence; isAnimation only returns to false in the last callback.
    /// </summary>
    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
        manager.Setup();
        manager.DialogueRefresh();
        manager.isAnimation = true;
        manager.npc_bakery.FacedSide = VillageFacedSide.FACED_RIGHT;
        manager.npc_bakery.Fbx.Play("imback", delegate(object o1){
			manager.npc_bakery.Fbx.Play("thankyouafter",delegate(object o2){
				manager.npc_bakery.Fbx.Play("idle",null,null,true);
				manager.isAnimation = false;
			},null,true);
		},null,false);
    }

    void Awake()
    {
        // The light stays hidden unless its texture loads.
        _light.renderer.enabled = false;

        object loadedAsset = LANDERA.Resources.Load(string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.Etc, "ui_pop_bg_light_01"));
        if(loadedAsset != null)
        {
            _light.renderer.enabled = true;
            _light.texture = (Texture2D)loadedAsset;
            _light.ForceBuild();
            // pixel!
            _light.spriteCollectionSize.pixelsPerMeter = 1f;
            _light.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 0.5f);
            _light.GetComponent<tk2dSprite>().scale = new Vector3(4f, 4f, 1f);
        }
        
        // Only creates a dialogue when none is assigned in the scene; its OK button invokes Exit
        // by name.
        if(_dialogue == null)
        {
            _dialogue = Dialogue.Create(this.transform);
            _dialogue.SetWideMode(true);
            _dialogue.transform.localPosition = Vector3.zero;
            _dialogue.SetOkTrigger(gameObject, "Exit");
        }
    }

    void OnDestroy()
    {
        // Releases the texture that Awake loaded.
        if (_light != null && _light.texture != null)
        {
            Resources.UnloadAsset(_light.texture);
            _light.texture = null;
            _light.Clear();
        }
    }
    
    /// <summary>
    /// Same sequence as Exit but without DialogueRefresh.
    /// </summary>
    public void Exit_Tuto(){
		PopupUIManager.Shared.ListPop(this,true);
        manager.Setup();
        manager.isAnimation = true;
        manager.npc_bakery.FacedSide = VillageFacedSide.FACED_RIGHT;
        manager.npc_bakery.Fbx.Play("imback", delegate(object o1){
			manager.npc_bakery.Fbx.Play("thankyouafter",delegate(object o2){
				manager.npc_bakery.Fbx.Play("idle",null,null,true);
				manager.isAnimation = false;
			},null,true);
		},null,false);
	}

	public override void Dispose() {
		base.Dispose ();
		// If manager was never assigned, the unsubscribe throws and the empty catch discards it.
		try {
			manager.OnExit -= Exit;
		} catch {}
	}

    /// <summary>
    /// Requires result and manager to be set; each sorted bread gets one instantiated row showing
    /// its count from result.
    /// </summary>
    public void Setup()
    {
        SortingItems();

        foreach (BreadDefinition def in list)
        {
            GameObject item = Instantiate(Resources.Load("UI/Shop/BakeryRewardItem")) as GameObject;
			BakeryRewardItem rewardItem = item.GetComponent<BakeryRewardItem>();
            rewardItem.Init(def, result[def.keyname]);
            AddItem(rewardItem);
        }

        SetDialogue();
        manager.OnExit += Exit;
        manager.ResetPositionZ();
    }

    /// <summary>
    /// The first pass orders by grade, highest first, so grades [1,3,2] become [3,2,1]. The second
    /// pass swaps only equal grades, ordering names within a grade from last to first.
    /// </summary>
    void SortingItems()
    {
        foreach (string key in result.Keys)
        {
            BreadDefinition def = LocalDatabase.Shared.GetDefinition<BreadDefinition>(key);
            list.Add(def);
        }

        for (int i = 0; i < list.Count; i++)
        {
            for (int j = i + 1; j < list.Count; j++)
            {
                if (list[i].grade < list[j].grade)
                {
                    KyUtil.SwapList(list, i, j);
                }
            }
        }

        for (int i = 0; i < list.Count; i++)
        {
            for (int j = i + 1; j < list.Count; j++)
            {
                if (list[i].grade == list[j].grade && String.Compare(list[i].name, list[j].name) < 0)
                {
                    KyUtil.SwapList(list, i, j);
                }
            }
        }
    }

    void SetDialogue()
    {
        if (!_dialogue.gameObject.activeSelf)
        {
            _dialogue.gameObject.SetActive(true);
        }
        DialogueData def = LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_BREAD_RESULT");
        _dialogue.Play(def, null);
    }

    /// <summary>
    /// Each row sits at minus the current ContentLength, which then grows by 87: rows land at y 0,
    /// -87, -174.
    /// </summary>
    void AddItem(BakeryRewardItem item)
    {
		item.transform.parent = _saDetail.contentContainer.transform;
		item.transform.localPosition = GetNextLanguageLocalPosition();
		_saDetail.ContentLength += _yLength + _yMargin;

    }

    Vector3 GetNextLanguageLocalPosition()
    {
		return new Vector3(0, -_saDetail.ContentLength, -1f);
    }
    #endregion
}
