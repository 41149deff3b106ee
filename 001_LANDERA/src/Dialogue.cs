/*
 * Runs a talk-box dialogue with character units, an optional scrolling topic menu and a fade
 * curtain shown during menu changes. Play or PlayWithMenues first resets state with Clear, then
 * stores the DialogueData and finish callback. ShowDialogue then branches on the play type: it
 * plays one random line, or plays lines in order as NextHandler advances. Each line passes through
 * SetDialogueActions, which drives the units, character focus depth, talk box text and voice. Menu
 * rows come from a shared GameObject pool and are reused by index. Choosing a topic keeps the
 * running dialogue in _prevData, so NextHandler can return to it and reopen the menu when the
 * topic ends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Dialogue : MonoBehaviour
{
	private const string _kDIALOGUE_MENU_UI_POOL_KEY	= "dialogue.menu.ui.pool";
	/// <summary>
	/// Number of menu rows created up front when the pool context is first made.
	/// </summary>
	private const int _kDIALOGUE_MENU_UI_POOL_COUNT		= 5;
	
	#region public = editor connect
	[SerializeField] private DialogueTalkBox _talkBox;
	[SerializeField] private tk2dUIScrollableArea _scrollArea;
	[SerializeField] private DialogueUnitPivots _unitPivot;
	[SerializeField] private GameObject _titleLayer; // Cutscene title have to inactive 
	[SerializeField] private tk2dTextMesh _title;
	[SerializeField] private GameObject _curtain;
	[SerializeField] private tk2dSlicedSprite _bookmark;
	[SerializeField] private tk2dTextMesh _bookmarkText;
	// add some trigger (below talkbox)
	[SerializeField] private tk2dUIItem _OkTrigger;
	[SerializeField] private GameObject[] _enterTriggers;

	[SerializeField] private GameObject _wideBlind;
	[SerializeField] private tk2dSlicedSprite _menuBackground;
	[SerializeField] private tk2dSlicedSprite _talkBoxBackground;
	#endregion
	
	#region private field
	/// <summary>
	/// Character units keyed by actor name; GetUnit creates them on first use, and RemoveAllUnits
	/// destroys them.
	/// </summary>
	private Dictionary<string, DialogueUnit> _units = new Dictionary<string, DialogueUnit>();
	/// <summary>
	/// Sister groups available for the current category; each becomes one group row at the top of
	/// the menu.
	/// </summary>
	private List<SisterDialogueGroupData> _list;
	private List<DialogueCategoryData> _categoryies = new List<DialogueCategoryData>();
	/// <summary>
	/// Unlocked categories that belong to no available group; they are listed after the group rows.
	/// </summary>
	private List<DialogueCategoryData> _remainData = new List<DialogueCategoryData>();

	/// <summary>
	/// _progressData is the dialogue now playing; _prevData is the one to return to once a chosen
	/// topic ends.
	/// </summary>
	private DialogueData _progressData;
	private DialogueData _prevData;
	private string _categoryType;

	/// <summary>
	/// Index of the next line to play in straight mode; it is incremented after each line is
	/// started.
	/// </summary>
	private int _talkIndex;
	private VoidDelegate _onFinished;

	private Curtain _blind;
	/// <summary>
	/// Voice key of the last line, kept so that StopPrevVoice can stop it before the next line or
	/// on disable.
	/// </summary>
	private string _prevVoiceKey;
	/// <summary>
	/// Time since the current text finished, used only while fast-forwarding to decide when to
	/// auto-advance.
	/// </summary>
	private float _timer;
	/// <summary>
	/// Set by SetTitle, so the title layer is hidden when a topic is chosen and shown again when
	/// the menu returns.
	/// </summary>
	private bool _onTitle;
	#endregion

	#region Prop
	/// <summary>
	/// A value type, so an entry in _focusList is replaced as a whole rather than edited in place.
	/// </summary>
	internal struct FocusContainer
	{
		public GameObject	FocusTarget;
		public float		OriginZ;
	}

	private Dictionary<string, FocusContainer> _focusList = new Dictionary<string, FocusContainer>();

	private bool IsFinishedText
	{ 
		get { return _talkBox.IsDone; }
	}
	
	/// <summary>
	/// Runs the finish callback at most once per assignment, because the field is nulled after the
	/// call.
	/// </summary>
	public void OnFinished()
	{
		if (_onFinished != null)
		{
			_onFinished();
		}
		_onFinished = null;
	}
	
	/// <summary>
	/// Counts the rows in the layout container, not whether the menu is visible, so a hidden menu
	/// with rows still counts.
	/// </summary>
	public bool HasMenu
	{
		get { return _scrollArea.ContentLayoutContainer.ItemCount > 0; }
	}
	
	private bool IsActiveMenu
	{
		get { return _scrollArea.gameObject.activeSelf; }
	}
	
	/// <summary>
	/// Random dialogues never have a next line. For straight ones, with 3 lines, _talkIndex
	/// reaching 3 makes this false.
	/// </summary>
	private bool HasNext
	{
		get 
		{
			if(_progressData.PlayType == DialogueData.EPLAY_TYPE.RANDOM)
				return false;
			return _progressData.DialogueHandler.Count > _talkIndex;
		}
	}
	#endregion
	
	#region public method
	private void SetMenuActivate(bool active)
	{
		if (_scrollArea.gameObject.activeSelf != active)
		{
			_scrollArea.gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// Turns the OK trigger on and routes its click, by message name, to the given target.
	/// </summary>
	public void SetOkTrigger(GameObject target, string methodName)
	{
		if (_OkTrigger != null)
		{
			_OkTrigger.gameObject.SetActive(true);
			_OkTrigger.sendMessageTarget = target;
			_OkTrigger.SendMessageOnClickMethodName = methodName;
		}
	}

	public GameObject GetOnTriggerObject()
	{ 
		return _OkTrigger.gameObject;
	}
	
	public void SetWideMode(bool active)
	{
		_wideBlind.SetActive(active);
	}
	
	/// <summary>
	/// Loads the Dialogue prefab from Resources and parents it under the given transform without
	/// changing its local layout.
	/// </summary>
	public static Dialogue Create(Transform parent)
	{
		GameObject go = Instantiate(Resources.Load("UI/Dialogue/Dialogue")) as GameObject;
		go.transform.parent = parent;
		return go.GetComponent<Dialogue>();
	}
	#endregion
	
	#region private method
	/// <summary>
	/// In lobby, title or unknown scenes the talk box is lowered by the screen margin times the
	/// ratio. Elsewhere, on screens narrower than the guide, the whole dialogue is scaled down
	/// evenly in X and Y.
	/// </summary>
	private void ResizeToScreen()
	{
		SceneType type = GlobalSceneManager.Shared.CurrentSceneType;
		if (type == SceneType.LOBBY || type == SceneType.TITLE || type == SceneType.UNKNOWN)
		{
			float adjust = UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio;
			_talkBox.transform.AddLocalY(-adjust);
		}
		else if (ScreenHelper.Shared.IsNarrowThanGuide)
		{
			float scaleValue = ScreenHelper.Shared.ScaleMultiplierForGuide;
			transform.localScale = new Vector3(scaleValue, scaleValue, 1f);
		}
	}

	/// <summary>
	/// The title stays hidden until SetTitle is called with a text id.
	/// </summary>
	private void Awake()
	{
		if (_titleLayer != null)
			_titleLayer.SetActive(false);
	}
	
	private void Start()
	{
		ResizeToScreen();
	}
	
	/// <summary>
	/// Shows a topic menu for the category while the given dialogue plays as its background talk.
	/// If data is null, the callback runs at once and nothing else happens.
	/// </summary>
	public void PlayWithMenues(DialogueData data, string categoryType, VoidDelegate onFinished)
	{
		if (data == null)
		{
			if (Config.IsDebug)
				Debug.Log(string.Format("Dialoguedata is null"));
			if (onFinished != null)
				onFinished();
			return;
		}
		
		// Clear nulls the callback and progress fields, so it has to run before they are assigned
		// below.
		Clear();
		
		_categoryType = categoryType;
		_onFinished = onFinished;
		_progressData = data;
		_categoryies = DialogueCategoryData.GetDataByType(categoryType);

		_list = SisterDialogueGroupData.GetAvailableList(categoryType);
		_remainData = new List<DialogueCategoryData>();
		
		// Only unlocked categories are listed on their own, and a category whose key appears in
		// any available group is left out here because it is reached through that group's row. For
		// example, a key found in group A's list does not get its own row.
		foreach (DialogueCategoryData c in _categoryies)
		{
			if (DialogueEventController.Shared.CheckUnlockDialogue(c.DialogueId))
			{
				bool exist = false;
				
				foreach (SisterDialogueGroupData s in _list)
				{
					if (s.Group.Contains(c.GetDefinitionKeyName()))
					{
						exist = true;
						break;
					}
				}

				if (!exist)
					_remainData.Add(c);
			}
		}
		
		SetMenuActivate(true);
		SetMenu();
		ShowDialogue();
	}
	
	/// <summary>
	/// Plays a dialogue with no menu; a null data runs the callback immediately.
	/// </summary>
	public void Play(DialogueData data, VoidDelegate onFinished = null)
	{
		if (data == null)
		{
			if (Config.IsDebug)
				Debug.Log(string.Format("Dialoguedata is null"));
			if (onFinished != null)
				onFinished();
			return;
		}
		
		if (Config.IsDebug)
			Debug.Log(data.ToString());
		
		Clear();
		
		_onFinished = onFinished;
		_progressData = data;
		
		// Passing 0 returns every menu row to the pool, so no rows from an earlier menu session
		// stay behind.
		ReleaseUnusedItems(0);
		SetMenuActivate(false);
		ShowDialogue();
	}
	
	/// <summary>
	/// Random mode turns off the enter-trigger sounds and the talk box enter flag, then shows one
	/// line. Straight mode turns them on and advances through NextHandler.
	/// </summary>
	private void ShowDialogue()
	{
		switch (_progressData.PlayType)
		{
		case DialogueData.EPLAY_TYPE.RANDOM:
			foreach (GameObject g in _enterTriggers)
				g.GetComponent<tk2dUIAudioDefinitionItem>().enabled = false;
			_talkBox.OnEnter = false;
			PlayRandomIndex();
			break;
		case DialogueData.EPLAY_TYPE.STRAIGHT:
			foreach (GameObject g in _enterTriggers)
				g.GetComponent<tk2dUIAudioDefinitionItem>().enabled = true;
			_talkBox.OnEnter = true;
			NextHandler();
			break;
		}
	}

	/// <summary>
	/// Rows are filled in order, group rows first and then the remaining categories, because
	/// GetPoolItem only appends at the end. With 2 groups and 3 remaining, rows 0 to 4 are used and
	/// any rows from 5 upward are released.
	/// </summary>
	private void SetMenu()
	{
		Pooling(ResourceManager.Shared.defaultPoolManager);

		SetMenuActivate(true);

		int count = 0;
		int size = 0;

		//파일 그룹 리스트.
		size = _list.Count;
		for (int i = 0; i < size; ++i)
		{
			tk2dUILayout l = GetPoolItem(i);
			DialogueMenu m = l.GetComponent<DialogueMenu>();
			m.SetGroupView(_list[i], this);
			++count;
		}

		size = _remainData.Count;
		for (int i = 0; i < size; ++i)
		{
			tk2dUILayout l = GetPoolItem(count);
			DialogueMenu m = l.GetComponent<DialogueMenu>();
			m.SetNormalView(_remainData[i], this, false);
			++count;
		}

		ReleaseUnusedItems(count);
		
		if (_scrollArea != null)
			_scrollArea.scrollBar.Value = 0;
		
		// With no groups and no remaining topics, the menu is hidden again, so HasMenu being false
		// lets NextHandler finish the dialogue.
		if (!HasMenu)
			SetMenuActivate(false);
	}
	
	/// <summary>
	/// Row 0 becomes the back button and the group's topics take rows 1 to n, so n + 1 rows are
	/// kept.
	/// </summary>
	private void SetGroupMenu(SisterDialogueGroupData groupData)
	{
		Pooling(ResourceManager.Shared.defaultPoolManager);
		
		SetMenuActivate(true);
		tk2dUILayout l = GetPoolItem(0);
		DialogueMenu m = l.GetComponent<DialogueMenu>();
		m.SetBackButton(this);
		
		List<DialogueCategoryData> available = groupData.GetAvailableGroupList();
		
		int count = 0;
		for (int i = 0; i < available.Count; ++i)
		{
			l = GetPoolItem(i + 1);
			m = l.GetComponent<DialogueMenu>();
			m.SetNormalView(available[i], this, true);
			++count;
		}
		
		ReleaseUnusedItems(count + 1);
		
		if (_scrollArea != null)
			_scrollArea.scrollBar.Value = 0;
	}
	
	/// <summary>
	/// The curtain is created once, on first use, under the menu background at three times its
	/// size, and is then reused for every menu change.
	/// </summary>
	private Curtain Blind
	{
		get
		{
			if (_blind == null)
				_blind = Curtain.Create(_menuBackground.transform, -100f, (int)(_menuBackground.dimensions.x * 3f), (int)(_menuBackground.dimensions.y * 3f), 3);
			return _blind;
		}
	}

	public void OnSelectedMenu(DialogueCategoryData data)
	{
		RemoveAllUnits();
		
		_prevData = _progressData;
		_progressData = data.GetDialogue();
		_talkIndex = 0;
		SetMenuActivate(false);
		DialogueData.DialogueActions actions = _progressData.DialogueHandler[_talkIndex++];
		SetDialogueActions(actions);
		if (_onTitle)
			_titleLayer.SetActive(false);
	}
	
	/// <summary>
	/// Input is turned off before the curtain appears. The group menu is built while the curtain
	/// covers the screen, and input returns only after the curtain has disappeared.
	/// </summary>
	public void OnSelectedGroup(SisterDialogueGroupData sisGroupData, DialogueData defaultData)
	{
		if (defaultData != null)
		{
			_prevData = _progressData;
			_progressData = defaultData;
		}
		
		ShowDialogue();
		
		tk2dUIManager.Instance.InputEnabled = false;
		Blind.SetOnAppear(() =>
		{
			SetGroupMenu(sisGroupData);
			Blind.Off();
		});
		
		Blind.SetOnDisappear(() =>
		{
			tk2dUIManager.Instance.InputEnabled = true;
		});
		
		Blind.On();
	}
	
	/// <summary>
	/// The category's default dialogue takes precedence over the saved previous one. When a default
	/// exists, _prevData is dropped so NextHandler does not switch back to it.
	/// </summary>
	public void OnSelectedBack()
	{
		DialogueData defData = DialogueCategoryData.GetDefultDialogue(_categoryType);
		
		if (defData != null)
		{
			_prevData = null;
			_progressData = defData;
		}
		else if (_prevData != null)
		{
			_progressData = _prevData;
		}
		
		ShowDialogue();
		
		tk2dUIManager.Instance.InputEnabled = false;
		Blind.SetOnAppear(() =>
		{
			SetMenu();
			Blind.Off();
		});
		
		Blind.SetOnDisappear(() =>
		{
			tk2dUIManager.Instance.InputEnabled = true;
		});
		
		Blind.On();
	}
	
	/// <summary>
	/// One step per call. An unfinished line is completed first; otherwise the next line plays;
	/// when lines run out, the menu reopens if it has rows, or the finish callback runs.
	/// </summary>
	private void NextHandler()
	{
		// if not end talk, end text
		if (!IsFinishedText)
		{
			// The units are jumped to their end state together with the text, so the screen
			// matches the completed line.
			_talkBox.GoToEnd();
			foreach (var unit in _units)
			{
				unit.Value.GoToEnd();
			}
		}
		// if has no next talk
		else if (!HasNext)
		{
			if (HasMenu)
			{
				if (!IsActiveMenu)
				{
					// This returns from a chosen topic to the dialogue that was playing before it,
					// so the menu's own lines play again, once.
					if (_prevData != null)
					{
						_progressData = _prevData;
						_talkIndex = 0;
						_prevData = null;
					}
					
					SetMenuActivate(true);
					if (_onTitle)
						_titleLayer.SetActive(true);
					StopPrevVoice();

					ShowDialogue();
				}
			}
			else
			{
				OnFinished();
			}
		}
		// has Next play or change progress data
		else
		{
			SetMenuActivate(false);
			_talkBox.OnEnter = (_onFinished == null && !HasMenu && !HasNext) ? false : true;

			PlayAt(_progressData, _talkIndex++);
		}
	}

	private void PlayRandomIndex()
	{
		// The upper bound of the integer Range is exclusive, so with 4 lines the index is 0 to 3.
		int index = UnityEngine.Random.Range(0, _progressData.DialogueHandler.Count);
		PlayAt(_progressData, index);
	}

	private void PlayAt(DialogueData data, int index)
	{
		if(data == null)
			return;
		
		DialogueData.DialogueActions actions = data.DialogueHandler[index];
		SetDialogueActions(actions);
	}
	
	/// <summary>
	/// A line with no handlers leaves all units in place but completes them. Otherwise each named
	/// actor acts, and every unit not named in this line is deactivated.
	/// </summary>
	private void SetDialogueActions(DialogueData.DialogueActions actions)
	{
		if (actions.Handlers.Count == 0)
		{
			foreach (var unit in _units)
			{
				unit.Value.GoToEnd();
			}
		}
		else
		{
			List<string> exeped = new List<string>();
			
			foreach (var ack in actions.Handlers.Values)
			{
				exeped.Add(ack.Name);
				GetUnit(ack.Name).Action(ack);
			}
			
			foreach (var unit in _units)
			{
				if (!exeped.Contains(unit.Key))
				{
					unit.Value.gameObject.SetActive(false);
				}
			}
		}
		
		// if has focus
		foreach (string key in actions.ChaFocusOn)
		{
			// Focus targets are looked up among the siblings' parent by key. Each target's
			// original Z is saved, then it is placed 10 below the curtain's world Z.
			GameObject go = transform.parent.gameObject.GetChild(key);
			if (go != null)
			{
				SaveFocus(key, go);
				if (_curtain != null)
					go.transform.SetZ(_curtain.transform.position.z - 10f);
			}
			else
			{
				Debug.LogWarning("[FOCUS ON] can not found : " + key);
			}
		}
		
		// if has out from focus
		foreach (string key in actions.ChaFocusOff)
		{
			GameObject go = transform.parent.gameObject.GetChild(key);
			if (go != null)
			{
				ResetFocus(key);
			}
			else
			{
				Debug.LogWarning("[FOCUS OFF] can not found : " + key);
			}
		}


		//talkBox action!
		if (actions.TalkerName.ToUpper() == "PLAYER_NAME")
			_talkBox.SetName(PlayerInfo.Shared.NickName);
		else
			_talkBox.SetName(TextLocaleDefinition.GetCurrentLocaleText(actions.TalkerName));
		_talkBox.SetContent(TextLocaleDefinition.GetCurrentLocaleText(actions.TalkerDesc), true);
		
		// The previous voice is stopped before the new key is stored; otherwise the old key would
		// be lost and its clip could not be stopped.
		StopPrevVoice();
		if (!string.IsNullOrEmpty(actions.TalkerVoice))
		{
			_prevVoiceKey = actions.TalkerVoice;
			AudioManager.Shared.Play(actions.TalkerVoice, true);
		}
	}

	private void SaveFocus(string key, GameObject go)
	{
		if (go == null)
			return;

		if (_focusList.ContainsKey(key))
			_focusList[key] = new FocusContainer() { FocusTarget = go, OriginZ = go.transform.position.z };
		else
			_focusList.Add(key, new FocusContainer() { FocusTarget = go, OriginZ = go.transform.position.z });
	}

	/// <summary>
	/// Puts the target back at the Z saved by SaveFocus; unknown keys are ignored.
	/// </summary>
	private void ResetFocus(string key)
	{
		if (_focusList.ContainsKey(key))
		{
			_focusList[key].FocusTarget.transform.SetZ(_focusList[key].OriginZ);
			_focusList.Remove(key);
		}
	}
	
	/// <summary>
	/// The dictionary is only read inside the loop and cleared after it, so the enumeration is not
	/// disturbed.
	/// </summary>
	private void ResetAllFocus()
	{
		foreach (string key in _focusList.Keys)
		{
			_focusList[key].FocusTarget.transform.SetZ(_focusList[key].OriginZ);
		}

		_focusList.Clear();
	}
	
	private void StopPrevVoice()
	{
		if (!string.IsNullOrEmpty(_prevVoiceKey))
			AudioManager.Shared.Stop(_prevVoiceKey);
	}
	
	private bool HasAction(string actorKey, Hashtable h)
	{
		return h.Contains(DIALOGUE_KEYWORD.ACTION(actorKey));
	}
	
	/// <summary>
	/// Destroys the units and resets the playback fields; PlayWithMenues fills the category lists
	/// again afterwards.
	/// </summary>
	public void Clear()
	{
		RemoveAllUnits();
		
		_categoryies.Clear();
		_onFinished = null;
		_progressData = null;
		_prevData = null;
		_talkIndex = 0;
		_categoryType = null;
	}
	
	/// <summary>
	/// On disable, unit animations are completed, the voice is stopped and focused characters are
	/// returned to their original depth.
	/// </summary>
	private void OnDisable()
	{
		foreach (var unit in _units)
		{
			unit.Value.GoToEnd();
		}
		StopPrevVoice();

		ResetAllFocus();
	}

	private void OnDestroy()
	{
		foreach (var unit in _units)
		{
			// Unity's overloaded null check skips units whose objects have already been destroyed.
			if (unit.Value != null)
			{
				unit.Value.Release();
			}
		}
	}
	
	public void RemoveAllUnits()
	{
		foreach (var unit in _units)
		{
			unit.Value.Release();
			Destroy(unit.Value.gameObject);
		}
		_units.Clear();
	}
	
	/// <summary>
	/// Creates a unit under the unit pivot the first time an actor name appears, and reactivates it
	/// on every call because SetDialogueActions may have hidden it.
	/// </summary>
	private DialogueUnit GetUnit(string key)
	{
		if (!_units.ContainsKey(key))
		{
			// create unit
			DialogueUnit u = DialogueUnit.New(key, _unitPivot.transform);
			_units.Add(key, u);
		}
		
		_units[key].gameObject.SetActive(true);
		
		return _units[key];
	}
	
	/// <summary>
	/// Writes the left, center and right pivot positions into DialogueUnit's static Sides array,
	/// which every Dialogue instance shares.
	/// </summary>
	public void Init()
	{
		DialogueUnit.Sides[0] = _unitPivot.GetLocalPos(DialogueUnit.EUNIT_SIDE.LEFT);
		DialogueUnit.Sides[1] = _unitPivot.GetLocalPos(DialogueUnit.EUNIT_SIDE.CENTER);
		DialogueUnit.Sides[2] = _unitPivot.GetLocalPos(DialogueUnit.EUNIT_SIDE.RIGHT);
	}
	
	public void Exit()
	{
		RemoveAllUnits();
		OnFinished();
	}
	
	/// <summary>
	/// Texts under 10 characters wait 1 second; longer texts wait 0.1 second per character, so 25
	/// characters wait 2.5 seconds.
	/// </summary>
	private float GetMinimumWaitTime()
	{
		return (_talkBox.Content.Length < 10) ? 1f : _talkBox.Content.Length * 0.1f;
	}
	
	private void Update()
	{
		// While fast-forwarding, a line advances once its text is done, no intro, basic or
		// additional voice is playing and the wait time has passed. The timer resets while text is
		// still typing.
		if (CutsceneFlowController.OnFastFoward)
		{	
			if (IsFinishedText)
			{
				_timer += Time.deltaTime;
				if (!AudioManager.Shared.IsPlaying(AudioType.VoiceIntro, AudioType.VoiceBasic, AudioType.VoiceAddition)
					&& _timer > GetMinimumWaitTime())
				{
					NextHandler();
				}
			}
			else
				_timer = 0f;
		}
		// The talk box is advanced every frame, whether or not fast-forward is on.
		_talkBox.AdvancedTime(Time.deltaTime);
	}
	
	/// <summary>
	/// The search ignores case, but each Replace matches exactly, so only the {PLAYER_NAME} and
	/// {player_name} spellings are substituted. "UserName" is used when no nickname exists.
	/// </summary>
	private string ConvertKeyword(string input)
	{
		if (input.ToUpper().Contains("{PLAYER_NAME}"))
		{
			if (PlayerInfo.Shared != null && !string.IsNullOrEmpty(PlayerInfo.Shared.NickName))
				input = input.Replace("{PLAYER_NAME}", PlayerInfo.Shared.NickName);
			else
				input = input.Replace("{PLAYER_NAME}", "UserName");
			
			if (PlayerInfo.Shared != null && !string.IsNullOrEmpty(PlayerInfo.Shared.NickName))
				input = input.Replace("{player_name}", PlayerInfo.Shared.NickName);
			else
				input = input.Replace("{player_name}", "UserName");
		}
		
		return input;
	}
	
	public void SetTitle(string textId)
	{
		if (_titleLayer == null || string.IsNullOrEmpty(textId))
			return;
		_onTitle = true;
		_titleLayer.SetActive(true);
		_title.text = ConvertKeyword(TextLocaleDefinition.GetCurrentLocaleText(textId));
	}
	
	public void SetBookMark(string text)
	{
		_bookmark.gameObject.SetActive(true);
		
		// Texts of up to 4 characters keep the base width 41, and each extra character adds 5. For
		// 7 characters the width is 56, and the label is placed at -(49)/2*3 = -72 with integer
		// division.
		int bookWidth = text.Length - 4;
		if (bookWidth < 0)
			bookWidth = 0;
		
		_bookmark.dimensions = new Vector2(41 + (bookWidth * 5), _bookmark.dimensions.y);
		_bookmarkText.transform.SetLocalX(-(41 + (bookWidth * 5) - 7) / 2 * 3);
		_bookmarkText.text = text;
	}
	#endregion

	#region pooling obj
	/// <summary>
	/// The pool context is created only once per manager. It loads the DialogueMenu prefab from
	/// Resources and preloads 5 rows.
	/// </summary>
	public static void Pooling(GameObjectPoolManager pool_manager)
	{
		if (pool_manager.ExistPoolContext(_kDIALOGUE_MENU_UI_POOL_KEY) == false)
		{
			var pc = pool_manager.GetOrNewPoolContext(_kDIALOGUE_MENU_UI_POOL_KEY, null, null);
			pc.ResourceKey	= "UI/Dialogue/DialogueMenu";
			pc.UserTag		= null;

			pc.OnGrabItem += HandlePool_OnGrabItem;
			pc.OnReleaseItem += HandlePool_OnReleaseItem;

			// define callback
			pc.InstantiateFunc = (GameObjectPoolManager.PoolContext _c) =>
			{
				GameObject go = Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
				return go;
			};

			// pooling
			pc.Pooling(_kDIALOGUE_MENU_UI_POOL_COUNT);
		}
	}
	
	/// <summary>
	/// A released row is detached from the layout's hierarchy and deactivated until it is grabbed
	/// again.
	/// </summary>
	private static void HandlePool_OnReleaseItem(GameObject go) 
	{
		go.transform.parent = null;
		go.SetActive(false);
	}
	
	private static void HandlePool_OnGrabItem(GameObject go) 
	{
		go.SetActive(true);
	}
	
	/// <summary>
	/// Returns the existing row at this index, or grabs a new row from the pool and appends it.
	/// Returns null when there is no scroll area.
	/// </summary>
	private tk2dUILayout GetPoolItem(int index)
	{
		if (_scrollArea == null)
			return null;
			
		tk2dUILayout l;
		if (_scrollArea.ContentLayoutContainer.layoutItems.Count <= index)
		{
			l = ResourceManager.Shared.GrabPoolObject(_kDIALOGUE_MENU_UI_POOL_KEY).GetComponent<tk2dUILayout>();
			_scrollArea.ContentLayoutContainer.AddLayout(l, tk2dUILayoutItem.FixedSizeLayoutItem());
			l.transform.SetLocalZ(0);
		}
		else
		{
			l = _scrollArea.ContentLayoutContainer.layoutItems[index].layout;
		}
		
		return l;
	}
	
	private void ReleaseUnusedItems(int total)
	{
		if (_scrollArea == null)
			return;
			
		// Rows are removed from the end down to the total, so each removal leaves the indices
		// still to be visited unchanged.
		for (int i = _scrollArea.ContentLayoutContainer.layoutItems.Count - 1; i >= total; --i)
		{
			tk2dUILayout l = _scrollArea.ContentLayoutContainer.layoutItems[i].layout;
			_scrollArea.ContentLayoutContainer.RemoveLayout(l);
			l.gameObject.ReleasePoolItem();
		}
	}
	#endregion
}
