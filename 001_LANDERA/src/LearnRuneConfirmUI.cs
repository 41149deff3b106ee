/*
 * Shows the result of learning or levelling a passive skill: SetPopup fills the icon, the
 * localized name, the type and title texts and the description, then starts a dialogue and adds
 * the description layout to its scroll area. The description is shown through _descStream, which
 * Update advances every frame. Awake loads the background light texture and creates the dialogue
 * once. The dialogue's OK sends tk2dEvent_Confirm back to this object, which closes this popup and
 * any open PointConfirmUI. The static ShowDialogue lets a caller skip the dialogue for one popup.
 */
using UnityEngine;

public class LearnRuneConfirmUI : Popup
{
	/// <summary>
	/// One-shot switch: when false, the next InitDialogue plays nothing and sets it back to true,
	/// so only one popup loses its dialogue.
	/// </summary>
	public static bool		ShowDialogue = true;

	[SerializeField] private tk2dUIScrollableArea	descScrollArea;
	[SerializeField] private tk2dUILayout			descLayoutItem;

	public tk2dTextMesh			skillDesc;
	public tk2dTextMesh			skillName;
	public tk2dTextMesh			skillType;
	public tk2dTextMesh			desc;
	public tk2dTextMesh			title;
	public tk2dSprite			skillIcon;
	public GameObject			passiveFrame;
	public GameObject			advanceFrame;

	public event PopupResultDelegate	OnClose;

	Dialogue					_dialogue;

	[SerializeField] AlphaTextStream _descStream;
	[SerializeField] tk2dSpriteFromTexture _light;

	void InitDialogue(bool is_critical)
	{
		if (ShowDialogue == false)
		{
			ShowDialogue = true;
		}
		else
		{
			_dialogue.gameObject.SetActive(true);
			_dialogue.Init();
			// If the player's cutscene record contains "EP6_NPC_SKILL_WAR", the CELINE variants
			// are used. is_critical picks BIGRESULT over RESULT.
			if (PlayerCutsceneData.Contains("EP6_NPC_SKILL_WAR"))
				_dialogue.Play(DialogueData.GetValue(is_critical == false ? "DIALOGUES_SKILL_RESULT_CELINE" : "DIALOGUES_SKILL_BIGRESULT_CELINE"));
			else
				_dialogue.Play(DialogueData.GetValue(is_critical == false ? "DIALOGUES_SKILL_RESULT" : "DIALOGUES_SKILL_BIGRESULT"));
		}
	}

	void InitDialogue(string id)
	{
		if (ShowDialogue == false)
		{
			ShowDialogue = true;
		}
		else
		{
			_dialogue.gameObject.SetActive(true);
			_dialogue.Init();
			_dialogue.Play(DialogueData.GetValue(id));
		}
	}

	public override void Init()
	{
		// Only the success sound plays here; the content comes from a later SetPopup call.
		AudioManager.Shared.Play("SND_SUCCESS");
	}

	public override void Exit()
	{
		// The popup leaves the manager's list before OnClose runs, and it always reports OK.
		PopupUIManager.Shared.ListPop(this);
		if (OnClose != null) OnClose(this, PopupResult.OK);
	}

	void Awake()
	{
		// The light stays hidden unless the texture load returns something, so a missing asset
		// leaves no empty sprite on screen.
		_light.renderer.enabled = false;
		object resource = LANDERA.Resources.Load(
			string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.Etc, "ui_pop_bg_light_01")
			);
		if (resource != null)
		{
			_light.renderer.enabled = true;
			_light.texture = (Texture2D)resource;
			_light.ForceBuild();
			// Sprite settings applied after ForceBuild: 1 pixel per meter, scaled 4x on X and Y,
			// and white at half alpha.
			_light.spriteCollectionSize.pixelsPerMeter = 1;
			_light.GetComponent<tk2dSprite>().scale = new Vector3(4f,4f,1);
			_light.GetComponent<tk2dSprite>().color = new Color(1,1,1,0.5f);
		}


		// The dialogue is created only once. Its OK trigger calls tk2dEvent_Confirm on this
		// GameObject, so confirming the dialogue closes the popup.
		if (_dialogue == null)
		{
			_dialogue = Dialogue.Create(transform);
			_dialogue.transform.localPosition = new Vector3(0, 0, 0);
			_dialogue.SetWideMode(true);
			_dialogue.SetOkTrigger(this.gameObject, "tk2dEvent_Confirm");
		}
	}

	void OnDestroy()
	{
		// Releases the texture that Awake loaded and clears the sprite so it no longer refers to
		// the unloaded asset.
		if (_light != null && _light.texture != null)
		{
			Resources.UnloadAsset(_light.texture);
			_light.texture = null;
			_light.Clear();
		}
	}

	void Update()
	{
		_descStream.AdvancedTime(Time.deltaTime);
	}

	/// <summary>
	/// Rank-up variant: the type text and the title are fixed, and the dialogue depends only on
	/// is_critical.
	/// </summary>
	public void SetPopup(PassiveSkillDefinition passive, bool is_critical)
	{
		skillIcon.SetSprite(ResourceManager.Shared.AllSkillCollection, passive.Icon);
		
		desc.text = (passive.Type == PassiveSkillDefinition.ETYPE.ULTIMATE) ? TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_INFO_SPECIAL_1") : TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_INFO_SPECIAL_2");
		skillName.text = TextLocaleDefinition.GetCurrentLocaleText(passive.Name);

		string descText = skillDesc.FormatText(TextLocaleDefinition.GetCurrentLocaleText(passive.Desc));

		skillDesc.text = descText;
		// skillDesc keeps the formatted string but its renderer is hidden; _descStream gets the
		// same string and displays it.
		skillDesc.renderer.enabled = false;

		_descStream.SetText(descText);

		skillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_SKILL_COND_SPECIAL_1");
		passiveFrame.SetActive(true);
		advanceFrame.SetActive(false);
		title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_TITLE");

		InitDialogue(is_critical);
		addListItem(descScrollArea, descLayoutItem);
	}

	/// <summary>
	/// Rune variant: Level 1 counts as a new unlock, and any other level counts as a level-up.
	/// </summary>
	public void SetPopup(PassiveSkillDefinition passive)
	{
		skillIcon.SetSprite(ResourceManager.Shared.AllSkillCollection,passive.Icon);

		desc.text = passive.Type == PassiveSkillDefinition.ETYPE.ULTIMATE ? TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_INFO_SPECIAL_1") : TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_INFO_SPECIAL_2");
		skillName.text = TextLocaleDefinition.GetCurrentLocaleText(passive.Name);

		string descText = skillDesc.FormatText(TextLocaleDefinition.GetCurrentLocaleText(passive.Desc));

		skillDesc.text = descText;
		skillDesc.renderer.enabled = false;
		_descStream.SetText(descText);
		skillType.text = TextLocaleDefinition.GetCurrentLocaleText(passive.Level == 1 ? "TEXT_RUNE_LEVELUP_DESC_UNLOCK" : "TEXT_RUNE_LEVELUP_DESC_LEVELUP");
		passiveFrame.SetActive(true);
		advanceFrame.SetActive(false);
		if(passive.Level == 1) 
			title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_GETNEWSKILL_TITLE");
		else
			title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_LEVELUP_TITLE");
		
		// Dialogue choice: Level 1 gives UNLOCK. Otherwise, a level equal to FindMaxLevel gives
		// MAXLEVEL, and anything else gives LEVELUP. For example, level 3 with a max of 3 gives
		// MAXLEVEL. The cutscene flag switches to the CELINE ids.
		if(PlayerCutsceneData.Contains("EP6_NPC_SKILL_WAR"))
			InitDialogue(passive.Level == 1 ? "DIALOGUES_SKILL_UNLOCK_CELINE" : PassiveSkillDefinition.FindMaxLevel(passive) == passive.Level ? "DIALOGUES_SKILL_MAXLEVEL_CELINE" : "DIALOGUES_SKILL_LEVELUP_CELINE");
		else
			InitDialogue(passive.Level == 1 ? "DIALOGUES_SKILL_UNLOCK" : PassiveSkillDefinition.FindMaxLevel(passive) == passive.Level ? "DIALOGUES_SKILL_MAXLEVEL" : "DIALOGUES_SKILL_LEVELUP");
		addListItem(descScrollArea, descLayoutItem);
	}

	/// <summary>
	/// Adds the layout as a fixed-size item at z -1, then measures the content again so the scroll
	/// range covers the new description.
	/// </summary>
	private void addListItem(tk2dUIScrollableArea scrollAbleArea, tk2dUILayout item)
	{
		scrollAbleArea.ContentLayoutContainer.AddLayout(item, tk2dUILayoutItem.FixedSizeLayoutItem());
		item.transform.SetLocalZ(-1f);

		scrollAbleArea.ContentLength = scrollAbleArea.MeasureContentLength();
	}
	/// <summary>
	/// Exit runs first and fires OnClose; then the shared PointConfirmUI, if one exists, is closed
	/// as well.
	/// </summary>
	void tk2dEvent_Confirm()
	{
		Exit();

		if (PointConfirmUI.Shared != null)
		{
			PointConfirmUI.Shared.Exit();
		}
	}
}
