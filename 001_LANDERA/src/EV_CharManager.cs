/*
 * Builds a character preview: it sorts skin textures from Resources into per-class lists, creates
 * six player class models plus the configured monster, NPC and animation-folder models under this
 * object, and registers each one by its object name in className_List, Char_List and, for player
 * classes and animation copies, Skin_List. The button handlers then step through className_List so
 * that one model is shown at a time, cycle its skins and matching hood textures, and play its
 * animations. Playback goes through an FBXCharacterController when the model has one and through
 * the plain Animation component otherwise. Texture_Load fixes the loading order: skins come first,
 * because each model load reads the first entry of a skin list. A coroutine can also slide the
 * shown model in one of four directions for a set time.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class EV_CharManager : MonoBehaviour {
	public GameObject Button;
	public GameObject FBXSettingObj;
	public EV_Manager Manager;
	public Shader UseShader;
	public tk2dTextMesh CharText;
	public tk2dTextMesh skinText;

	//몬스터 셋팅
	[SerializeField]
	public CharSet[] MonSetting;

	//전사 셋팅
	public CharSet WA_Setting; //전사 캐릭터 지정
	/// <summary>
	/// Becomes the Collection of the tk2dSprite that FBX_Load builds on this class's weapon_L_temp
	/// clone. The five collections below are used the same way.
	/// </summary>
	public tk2dSpriteCollectionData WA_Collection; //전사 collection
	//성기사 셋팅
	public CharSet PA_Setting;
	public tk2dSpriteCollectionData PA_Collection;
	//궁수
	public CharSet AR_Setting;
	public tk2dSpriteCollectionData AR_Collection;
	//사냥꾼
	public CharSet HU_Setting;
	public tk2dSpriteCollectionData HU_Collection;
	//마법사
	public CharSet WI_Setting;
	public tk2dSpriteCollectionData WI_Collection;
	//사제
	public CharSet PR_Setting;
	public tk2dSpriteCollectionData PR_Collection;

	private GameObject WA_FBX;
	private GameObject PA_FBX;
	private GameObject AR_FBX;
	private GameObject HU_FBX;
	private GameObject WI_FBX;
	private GameObject PR_FBX;
	/// <summary>
	/// The only model left active. charLeft and charRight hide it before switching, and PlayAni,
	/// skinSet and the movement code all act on it.
	/// </summary>
	public GameObject Select_FBX; //선택된 캐릭터
	private List<Texture> WA_Skin = new List<Texture>();//전사 스킨
	private List<Texture> PA_Skin = new List<Texture>();
	private List<Texture> AR_Skin = new List<Texture>();
	private List<Texture> HU_Skin = new List<Texture>();
	private List<Texture> WI_Skin = new List<Texture>();
	private List<Texture> PR_Skin = new List<Texture>();
	/// <summary>
	/// Holds a reference to one of the six class lists or to a Skin_List value, not a copy. It is
	/// null for a model that has no Skin_List entry.
	/// </summary>
	private List<Texture> Select_skin_List; //선택된 캐릭터의 스킨 리스트

	/// <summary>
	/// Cycling order for charLeft and charRight: the six classes, then the MonSetting entries, then
	/// the animation-folder copies, in load order.
	/// </summary>
	private List<string> className_List = new List<string>();
	/// <summary>
	/// Keyed by GameObject name. Dictionary.Add throws on a repeated key, so every loaded model
	/// name must be distinct.
	/// </summary>
	private Dictionary<string, GameObject> Char_List = new Dictionary<string, GameObject>();
	/// <summary>
	/// Only the player classes and the animation copies get an entry. Monster and NPC models have
	/// none.
	/// </summary>
	private Dictionary<string, List<Texture>> Skin_List = new Dictionary<string, List<Texture>>();
	/// <summary>
	/// Index into Select_skin_List. Both character switchers reset it to 0.
	/// </summary>
	private int skinNum;
	/// <summary>
	/// Index into className_List. It starts at 0, which is WARRIOR.
	/// </summary>
	private int classNum;
	/// <summary>
	/// Resources folder paths. animLoad builds one extra model for each path.
	/// </summary>
	public string[] AnimPolderPath;
	/// <summary>
	/// The last animation played with anireset true. PlayAni uses it to choose which timing entry
	/// to log, and a delayed replay from ReturnAni leaves it unchanged.
	/// </summary>
	public string play_ani_name = "idle_home";
	public EV_HoodManager HoodManager;

	public UIInput afterAni_name;
	public UIInput afterAni_delay_time;
	/// <summary>
	/// Handle to the pending delayed replay, so that ReturnAni can cancel it before it schedules
	/// another.
	/// </summary>
	private Coroutine returnAniRoutine;


	public enum EV_CharFBXType
	{
		PC,
		MON,
		NPC,
	}

	[Serializable]
	public class CharSet
	{
		public string name;
		public EV_CharFBXType FBXType;
		public string FBXName;
		public string SkinName;
	}

	/// <summary>
	/// 캐릭터 이동셋팅
	/// </summary>
	private CharMove move_code;
	public UIInput move_speed;
	public UIInput wait_time;
	public UIInput move_time;
	public tk2dTextMesh moveTex;
	

	public enum CharMove{RIGHT, LEFT, UP, DOWN}
	
	#region -- 이벤트 UI --
	#endregion


	/// <summary>
	/// 캐릭터 애니메이션을 불러온다!
	/// </summary>
	private void animLoad() {

		// Each folder path builds one more copy of the base model and strips its own clips, so
		// that only the clips from that folder stay on it. Each copy is named after its folder
		// path, so the copies' keys in Char_List and Skin_List differ.
		foreach(string path in AnimPolderPath) {
			// Loads every clip stored in this folder. These clips replace the base model's own
			// clips below.
			AnimationClip[] getAniClips = Resources.LoadAll<AnimationClip>(path);
			foreach(AnimationClip clip in getAniClips) {
				Debug.LogError(clip.name);
			}

			GameObject charFBX = Instantiate(Resources.Load<GameObject>("Fbx/PC/PC@BASE")) as GameObject;
			charFBX.name = path;
			// Assigning through .material gives this renderer its own material instance, so the
			// shader change does not affect the shared asset.
			charFBX.GetComponentInChildren<Renderer>().material.shader = UseShader;
			charFBX.GetComponentInChildren<Renderer>().material.mainTexture = WA_Skin[0];
			Animation charAni = charFBX.GetComponent<Animation>();
			// Removes every clip the base model came with, so only the folder's clips remain.
			foreach(AnimationState state in charAni) {
				Debug.Log(state.name);
				charAni.RemoveClip(state.name);
			}

			foreach(AnimationClip clip in getAniClips) {
				Debug.Log(clip.name);
				charFBX.GetComponent<Animation>().AddClip(clip, clip.name);
			}
			Transform charTransform = charFBX.transform;

			charTransform.parent = gameObject.transform;
			charTransform.localRotation = Quaternion.Euler(0, 180.0f, 0);
			charTransform.localPosition = Vector3.zero;

			// Creates one animation button per clip now on the copy, filed under the copy's name.
			this.Ani_Load(charAni, charFBX.name);

			className_List.Add(charFBX.name);
			Char_List.Add(charFBX.name, charFBX);
			// All copies share the warrior skin list, so skin cycling on them shows warrior
			// textures.
			Skin_List.Add(charFBX.name, WA_Skin);
			// Copies stay hidden until charLeft or charRight selects them.
			charFBX.SetActive(false);
		}
	}

	private void Texture_Load() {
		Texture[] t = Resources.LoadAll<Texture>("SKIN/PC/");
		for(int i = 0; i < t.Length; i++) {
			// warrior_skin
			switch(t[i].name.Substring(8, 2)) {
					case "wa" :
						WA_Skin.Add(t[i]);
						break;
					case "pa" :
						PA_Skin.Add(t[i]);
						break;
					case "ar" :
						AR_Skin.Add(t[i]);
						break;
					case "hu" :
						HU_Skin.Add(t[i]);
						break;
					case "wi" :
						WI_Skin.Add(t[i]);
						break;
					case "pr" :
						PR_Skin.Add(t[i]);
						break;
						
					// Textures with any other code are only logged and belong to no list.
					default :
						Debug.Log("not Texture...?");
						break;
			}
		}
		
		// Order matters here: the skin lists must be filled before FBX_Load and animLoad read
		// their first entries. animLoad runs after FBX_Load, so its copies follow the monsters in
		// className_List.
		Button.SetActive(false);
		this.FBX_Load();
		this.animLoad();
		HoodManager.TextureLoad();
		FBXSettingObj.SetActive(true);
	}
	
	#region -- FBXLoad --
	/// <summary>
	/// 캐릭터 FBX를 불러온다.
	/// </summary>
	private void FBX_Load(){
		Debug.Log("[CharFBX] Loading....");
		//Warrior Set----------------------------------------------------
		Debug.Log("[CharFBX] WA FBX Load");
		// FBXName comes from the inspector setting, and the prefab must exist under
		// Resources/Fbx/PC.
		WA_FBX = Resources.Load<GameObject>("Fbx/PC/"+WA_Setting.FBXName);
		if(WA_FBX != null){
			WA_FBX = Instantiate(WA_FBX) as GameObject;
			//프로젝트에 경로가 등록되어있어야함
		}
		// This name is both the Char_List key and the value that FBX_skin_Set and skinSet match
		// on.
		WA_FBX.name = "WARRIOR";
		className_List.Add(WA_FBX.name);

		Transform WA_Model = WA_FBX.transform;
		WA_Model.parent = gameObject.transform;
		WA_Model.GetComponentInChildren<Renderer>().material.shader = UseShader;
		// Each class starts on index 0 of its own skin list.
		WA_Model.GetComponentInChildren<Renderer>().material.mainTexture = WA_Skin[0];
		// The model is turned 180 degrees about Y. This is why IE_Move_Char's local-space
		// directions are mirrored.
		WA_Model.localRotation = Quaternion.Euler(new Vector3(0, 180.0f, 0));
		WA_Model.localPosition = Vector3.zero;
		this.Ani_Load(WA_FBX.GetComponent<Animation>(), WA_FBX.name);
		Char_List.Add(WA_FBX.name, WA_FBX);
		Skin_List.Add(WA_FBX.name, WA_Skin);
		
		// Parents the hood object for this class code to the model at zero local offset, then
		// renames it to the CLASS_HOOD form that skinSet searches for.
		HoodManager.getHood("wa").transform.parent = WA_Model;
		HoodManager.getHood("wa").transform.localRotation = Quaternion.Euler(Vector3.zero);
		HoodManager.getHood("wa").transform.localPosition = Vector3.zero;
		HoodManager.getHood("wa").name = "WARRIOR_HOOD";
		HoodManager.getHood("wa").GetComponentInChildren<Renderer>().material.shader = UseShader;
		
		
		// The array is taken before the clone is added, so the loop never visits the new weapon
		// child.
		Transform[] children = WA_Model.GetComponentsInChildren<Transform>();
		foreach(Transform child in children) {
			// Each child named weapon_L_temp gets a copy of itself as a child. That copy carries a
			// sprite built from this class's collection.
			if(child.name == "weapon_L_temp"){
				Transform weapon = (Instantiate(child.gameObject) as GameObject).transform;
				weapon.parent = child;
				weapon.localPosition = Vector3.zero;
				// Only the z angle differs between classes: 245 here, and 310, 320, 280, 320 and 0
				// in the later blocks.
				weapon.localRotation = Quaternion.Euler(new Vector3(0,180.0f,245.0f));
				weapon.gameObject.name = "weapon";
				tk2dSprite sprite = weapon.gameObject.AddComponent<tk2dSprite>();
				sprite.Collection = WA_Collection;
				sprite.Build();
			}
		}
		//Paladin Set---------------------------------------------------
		
		Debug.Log("[CharFBX] PA FBX Load");
		// Repeats the warrior steps using the paladin setting, skin list and collection.
		PA_FBX = Resources.Load<GameObject>("Fbx/PC/"+PA_Setting.FBXName);
		if(PA_FBX != null){
			PA_FBX = Instantiate(PA_FBX) as GameObject;
		}
		PA_FBX.name = "PALADIN";
		className_List.Add(PA_FBX.name);

		Transform PA_Model = PA_FBX.transform;
		PA_Model.parent = gameObject.transform;
		PA_Model.GetComponentInChildren<Renderer>().material.shader = UseShader;
		PA_Model.GetComponentInChildren<Renderer>().material.mainTexture = PA_Skin[0];
		PA_Model.localRotation = Quaternion.Euler(new Vector3(0, 180.0f, 0));
		PA_Model.localPosition = Vector3.zero;
		this.Ani_Load(PA_FBX.GetComponent<Animation>(), PA_FBX.name);
		Char_List.Add(PA_FBX.name, PA_FBX);
		Skin_List.Add(PA_FBX.name, PA_Skin);

		HoodManager.getHood("pa").transform.parent = PA_Model;
		HoodManager.getHood("pa").transform.localRotation = Quaternion.Euler(Vector3.zero);
		HoodManager.getHood("pa").transform.localPosition = Vector3.zero;
		HoodManager.getHood("pa").name = "PALADIN_HOOD";
		HoodManager.getHood("pa").GetComponentInChildren<Renderer>().material.shader = UseShader;
		children = PA_Model.GetComponentsInChildren<Transform>();
		foreach(Transform child in children) {
			if(child.name == "weapon_L_temp"){
				Transform weapon = (Instantiate(child.gameObject) as GameObject).transform;
				weapon.parent = child;
				weapon.localPosition = Vector3.zero;
				weapon.localRotation = Quaternion.Euler(new Vector3(0,180.0f,310.0f));
				weapon.gameObject.name = "weapon";
				tk2dSprite sprite = weapon.gameObject.AddComponent<tk2dSprite>();
				sprite.Collection = PA_Collection;
				sprite.Build();
			}
		}

		//Archer Set---------------------------------------------------
		
		Debug.Log("[CharFBX] AR FBX Load");
		// Repeats the same steps for the archer.
		AR_FBX = Resources.Load<GameObject>("Fbx/PC/"+AR_Setting.FBXName);
		if(AR_FBX != null){
			AR_FBX = Instantiate(AR_FBX) as GameObject;
		}
		AR_FBX.name = "ARCHER";
		className_List.Add(AR_FBX.name);

		Transform AR_Model = AR_FBX.transform;
		AR_Model.parent = gameObject.transform;
		AR_Model.GetComponentInChildren<Renderer>().material.shader = UseShader;
		AR_Model.GetComponentInChildren<Renderer>().material.mainTexture = AR_Skin[0];
		AR_Model.localRotation = Quaternion.Euler(new Vector3(0, 180.0f, 0));
		AR_Model.localPosition = Vector3.zero;
		this.Ani_Load(AR_FBX.GetComponent<Animation>(), AR_FBX.name);
		Char_List.Add(AR_FBX.name, AR_FBX);
		Skin_List.Add(AR_FBX.name, AR_Skin);

		HoodManager.getHood("ar").transform.parent = AR_Model;
		HoodManager.getHood("ar").transform.localRotation = Quaternion.Euler(Vector3.zero);
		HoodManager.getHood("ar").transform.localPosition = Vector3.zero;
		HoodManager.getHood("ar").name = "ARCHER_HOOD";
		HoodManager.getHood("ar").GetComponentInChildren<Renderer>().material.shader = UseShader;
		children = AR_Model.GetComponentsInChildren<Transform>();
		foreach(Transform child in children) {
			if(child.name == "weapon_L_temp"){
				Transform weapon = (Instantiate(child.gameObject) as GameObject).transform;
				weapon.parent = child;
				weapon.localPosition = Vector3.zero;
				weapon.localRotation = Quaternion.Euler(new Vector3(0,180.0f,320.0f));
				weapon.gameObject.name = "weapon";
				tk2dSprite sprite = weapon.gameObject.AddComponent<tk2dSprite>();
				sprite.Collection = AR_Collection;
				sprite.Build();
			}
		}

		//Hunter Set---------------------------------------------------
		
		Debug.Log("[CharFBX] HU FBX Load");
		// Repeats the same steps for the hunter.
		HU_FBX = Resources.Load<GameObject>("Fbx/PC/"+HU_Setting.FBXName);
		if(HU_FBX != null){
			HU_FBX = Instantiate(HU_FBX) as GameObject;
		}
		HU_FBX.name = "HUNTER";
		className_List.Add(HU_FBX.name);

		Transform HU_Model = HU_FBX.transform;
		HU_Model.parent = gameObject.transform;
		HU_Model.GetComponentInChildren<Renderer>().material.shader = UseShader;
		HU_Model.GetComponentInChildren<Renderer>().material.mainTexture = HU_Skin[0];
		HU_Model.localRotation = Quaternion.Euler(new Vector3(0, 180.0f, 0));
		HU_Model.localPosition = Vector3.zero;
		this.Ani_Load(HU_FBX.GetComponent<Animation>(), HU_FBX.name);
		Char_List.Add(HU_FBX.name, HU_FBX);
		Skin_List.Add(HU_FBX.name, HU_Skin);

		HoodManager.getHood("hu").transform.parent = HU_Model;
		HoodManager.getHood("hu").transform.localRotation = Quaternion.Euler(Vector3.zero);
		HoodManager.getHood("hu").transform.localPosition = Vector3.zero;
		HoodManager.getHood("hu").name = "HUNTER_HOOD";
		HoodManager.getHood("hu").GetComponentInChildren<Renderer>().material.shader = UseShader;
		children = HU_Model.GetComponentsInChildren<Transform>();
		foreach(Transform child in children) {
			if(child.name == "weapon_L_temp"){
				Transform weapon = (Instantiate(child.gameObject) as GameObject).transform;
				weapon.parent = child;
				weapon.localPosition = Vector3.zero;
				weapon.localRotation = Quaternion.Euler(new Vector3(0,180.0f,280.0f));
				weapon.gameObject.name = "weapon";
				tk2dSprite sprite = weapon.gameObject.AddComponent<tk2dSprite>();
				sprite.Collection = HU_Collection;
				sprite.Build();
			}
		}

		//Wizard Set---------------------------------------------------
		
		Debug.Log("[CharFBX] WI FBX Load");
		// Repeats the same steps for the wizard.
		WI_FBX = Resources.Load<GameObject>("Fbx/PC/"+WI_Setting.FBXName);
		if(WI_FBX != null){
			WI_FBX = Instantiate(WI_FBX) as GameObject;
		}
		WI_FBX.name = "WIZARD";
		className_List.Add(WI_FBX.name);

		Transform WI_Model = WI_FBX.transform;
		WI_Model.parent = gameObject.transform;
		WI_Model.GetComponentInChildren<Renderer>().material.shader = UseShader;
		WI_Model.GetComponentInChildren<Renderer>().material.mainTexture = WI_Skin[0];
		WI_Model.localRotation = Quaternion.Euler(new Vector3(0, 180.0f, 0));
		WI_Model.localPosition = Vector3.zero;
		this.Ani_Load(WI_FBX.GetComponent<Animation>(), WI_FBX.name);
		Char_List.Add(WI_FBX.name, WI_FBX);
		Skin_List.Add(WI_FBX.name, WI_Skin);

		HoodManager.getHood("wi").transform.parent = WI_Model;
		HoodManager.getHood("wi").transform.localRotation = Quaternion.Euler(Vector3.zero);
		HoodManager.getHood("wi").transform.localPosition = Vector3.zero;
		HoodManager.getHood("wi").name = "WIZARD_HOOD";
		HoodManager.getHood("wi").GetComponentInChildren<Renderer>().material.shader = UseShader;
		children = WI_Model.GetComponentsInChildren<Transform>();
		foreach(Transform child in children) {
			if(child.name == "weapon_L_temp"){
				Transform weapon = (Instantiate(child.gameObject) as GameObject).transform;
				weapon.parent = child;
				weapon.localPosition = Vector3.zero;
				weapon.localRotation = Quaternion.Euler(new Vector3(0,180.0f,320.0f));
				weapon.gameObject.name = "weapon";
				tk2dSprite sprite = weapon.gameObject.AddComponent<tk2dSprite>();
				sprite.Collection = WI_Collection;
				sprite.Build();
			}
		}

		//Priest Set---------------------------------------------------
		
		Debug.Log("[CharFBX] PR FBX Load");
		// Repeats the same steps for the priest. Its weapon has a z angle of 0.
		PR_FBX = Resources.Load<GameObject>("Fbx/PC/"+PR_Setting.FBXName);
		if(PR_FBX != null){
			PR_FBX = Instantiate(PR_FBX) as GameObject;
		}
		PR_FBX.name = "PRIEST";
		className_List.Add(PR_FBX.name);

		Transform PR_Model = PR_FBX.transform;
		PR_Model.parent = gameObject.transform;
		PR_Model.GetComponentInChildren<Renderer>().material.shader = UseShader;
		PR_Model.GetComponentInChildren<Renderer>().material.mainTexture = PR_Skin[0];
		PR_Model.localRotation = Quaternion.Euler(new Vector3(0, 180.0f, 0));
		PR_Model.localPosition = Vector3.zero;
		this.Ani_Load(PR_FBX.GetComponent<Animation>(), PR_FBX.name);
		Char_List.Add(PR_FBX.name, PR_FBX);
		Skin_List.Add(PR_FBX.name, PR_Skin);

		HoodManager.getHood("pr").transform.parent = PR_Model;
		HoodManager.getHood("pr").transform.localRotation = Quaternion.Euler(Vector3.zero);
		HoodManager.getHood("pr").transform.localPosition = Vector3.zero;
		HoodManager.getHood("pr").name = "PRIEST_HOOD";
		HoodManager.getHood("pr").GetComponentInChildren<Renderer>().material.shader = UseShader;
		children = PR_Model.GetComponentsInChildren<Transform>();
		foreach(Transform child in children) {
			if(child.name == "weapon_L_temp"){
				Transform weapon = (Instantiate(child.gameObject) as GameObject).transform;
				weapon.parent = child;
				weapon.localPosition = Vector3.zero;
				weapon.localRotation = Quaternion.Euler(new Vector3(0,180.0f,0.0f));
				weapon.gameObject.name = "weapon";
				tk2dSprite sprite = weapon.gameObject.AddComponent<tk2dSprite>();
				sprite.Collection = PR_Collection;
				sprite.Build();
			}
		}

		
		// Monster and NPC models are appended after the six classes, so they come after PRIEST in
		// the cycling order.
		EtcFBX_Load();
		Debug.Log("[CharFBX] Load Ok!");

		// Warrior becomes the first selection. This matches classNum starting at 0, because
		// WARRIOR was the first name added.
		Select_FBX = WA_FBX;
		FBX_skin_Set();

		// Hides every model registered so far, monsters included. Only the warrior is then shown
		// again.
		foreach(string className in className_List) {
			GameObject selectChar;
			if(Char_List.TryGetValue(className, out selectChar)) {
				selectChar.SetActive(false);
			}
		}
		WA_FBX.SetActive(true);
		
		// Sorts and sets up the animation buttons for the warrior, which is the initial selection.
		Manager.ButtonManager.AniButtonSort(WA_FBX.name);
		Manager.ButtonManager.setButtonTypeAni(WA_FBX.name);

	}

	/// <summary>
	/// 불러들일 FBX가 PC(케릭터) 타입인지 MONSTER(몬스터) 타입인지 지정한 후 로드!
	/// </summary>
	private void EtcFBX_Load() {

		//Monster Select
		Transform selectTransform = null;
		// Entries are handled in inspector order, so their order sets their place in the cycling
		// list.
		for(int i = 0; i < MonSetting.Length; i++) {
			Debug.Log("[CharFBX] "+ MonSetting[i].name +" FBX Load");
			GameObject loadObj = null;
			switch(MonSetting[i].FBXType) {
			case EV_CharFBXType.PC :

				break;
			
			case EV_CharFBXType.MON :

				// Monster prefabs and skins come from the MON folders, using the entry's FBXName
				// and SkinName.
				loadObj = Resources.Load<GameObject>("Fbx/MON/"+MonSetting[i].FBXName);
				if(loadObj) {
					loadObj = Instantiate(loadObj) as GameObject;
					selectTransform = loadObj.transform;
					selectTransform.GetComponentInChildren<Renderer>().material.mainTexture = Resources.Load("SKIN/MON/"+MonSetting[i].SkinName) as Texture;
				}
				
				break;

			case EV_CharFBXType.NPC :

				// NPC prefabs and skins come from the matching NPC folders.
				loadObj = Resources.Load<GameObject>("Fbx/NPC/"+MonSetting[i].FBXName);
				if(loadObj) {
					loadObj = Instantiate(loadObj) as GameObject;
					selectTransform = loadObj.transform;
					selectTransform.GetComponentInChildren<Renderer>().material.mainTexture = Resources.Load("SKIN/NPC/"+MonSetting[i].SkinName) as Texture;
				}

				break;
			}
			
			// After the switch, loadObj and selectTransform must refer to the newly created
			// object.
			loadObj.name = MonSetting[i].name;
			className_List.Add(loadObj.name);

			// Uses the same placement as the player models: a child of this object at the origin,
			// turned 180 degrees.
			selectTransform.parent = gameObject.transform;
			selectTransform.GetComponentInChildren<Renderer>().material.shader = UseShader;
			selectTransform.localRotation = Quaternion.Euler(new Vector3(0,180.0f,0));
			selectTransform.localPosition = Vector3.zero;

			this.Ani_Load(loadObj.GetComponent<Animation>(), loadObj.name);

			// No Skin_List entry is added, so selecting this model sets Select_skin_List to null.
			Char_List.Add(loadObj.name, loadObj);

		}		

	}
	#endregion

	#region 애니메이션 셋팅관련

	/// <summary>
	/// 에니메이션을 불러불러 버튼셋팅
	/// </summary>
	/// <param name="ani">Animation.</param>
	private void Ani_Load(Animation ani, string className) {
		// Iterating an Animation yields one AnimationState per clip, and each clip gets its own
		// button filed under className.
		foreach(AnimationState state in ani) {
			Manager.ButtonManager.Create_AniButton(state.name, className);
		}
	}
	
	/// <summary>
	/// 애니메이션 실행
	/// </summary>
	/// <param name="name">Animation Name.</param>
	public void PlayAni(string name, bool anireset = true) {
		// Does nothing when no model is selected.
		if(Select_FBX != null) {
			FBXCharacterController fbc =Select_FBX.GetComponent<FBXCharacterController>();
			Animation ani = Select_FBX.GetComponent<Animation>();
			// The controller path is used when the model has an FBXCharacterController. Otherwise
			// the plain Animation component plays the clip directly.
			if(fbc != null) {
				fbc.SetIdleFace();
				// Plays the clip through the controller with these fixed arguments.
				fbc.PlayLoop(name, 0.1f, 9999, 0.7f, 1);

				// A replay from IE_Return_Ani passes false, so play_ani_name still names the
				// animation chosen before it.
				if(anireset) {
					play_ani_name = name;	//수호자의일격 기본 애니메이션시 이곳에서 가져옴
				}

				// Only logs the timing values of the entry that matches play_ani_name. Playback is
				// not affected.
				for(int i = 0; i < fbc.timings.Length; i++) {
					
					if(fbc.timings[i].aniName == play_ani_name) {
						Debug.Log(name);
						for(int j =0; j< fbc.timings[i].timesSec.Length; j++) {
							Debug.Log("timming"+(j+1)+": "+fbc.timings[i].timesSec[j]);
						}
					}
					
				}

				// GetComponentsInChildren includes the root, so the selected model's own
				// controller is called here too, along with any nested controllers.
				FBXCharacterController[] allFbc = Select_FBX.GetComponentsInChildren<FBXCharacterController>();
				for(int i = 0; i < allFbc.Length; i++) {
					allFbc[i].Play(name, null,null, true );
				}

			}else{
				// Stopping first makes the clip restart from the beginning even if it is already
				// playing.
				ani.Stop();
				ani.Play(name);
				if(anireset) {
					play_ani_name = name;
				}
			}
		}
	}
	/// <summary>
	/// 캐릭터 선택시 스킨 셋팅
	/// </summary>
	public void FBX_skin_Set() {
		// Any name other than the six class names leaves Select_skin_List unchanged.
		switch(Select_FBX.name) {
		case "WARRIOR":
			Select_skin_List = WA_Skin;
			break;
		
		case "PALADIN":
			Select_skin_List = PA_Skin;
			break;

		case "ARCHER":
			Select_skin_List = AR_Skin;
			break;

		case "HUNTER":
			Select_skin_List = HU_Skin;
			break;

		case "WIZARD":
			Select_skin_List = WI_Skin;
			break;

		case "PRIEST":
			Select_skin_List = PR_Skin;
			break;
		}

		


	}
	#endregion
	

	#region 버튼 이벤트
	/// <summary>
	/// 스킨변경 <-
	/// </summary>
	private void skinLeft() {
		if(Select_skin_List != null) {
			// Wraps to the last skin. With 3 skins, skinNum goes 0 → 2 → 1 → 0.
			if(skinNum <= 0) {
				skinNum = Select_skin_List.Count-1;
			}else{
				skinNum--;
			}
			
			skinSet();
		}else{
			skinText.text = string.Empty;
		}
	}

	/// <summary>
	/// 스킨변경 ->
	/// </summary>
	private void skinRight() {
		if(Select_skin_List != null) {
			// Wraps to the first skin. With 3 skins, skinNum goes 2 → 0.
			if(skinNum >= Select_skin_List.Count-1) {
				skinNum = 0;
			}else{
				skinNum++;
			}
			
			skinSet();
		}else{
			skinText.text = string.Empty;
		}
	}
	/// <summary>
	/// 스킨 입히기!
	/// </summary>
	private void skinSet() {
		// Requires skinNum to be a valid index into Select_skin_List.
		Select_FBX.GetComponentInChildren<Renderer>().material.mainTexture = Select_skin_List[skinNum];
		skinText.text = Select_skin_List[skinNum].name;
		// Drops the first eight characters. A name such as "abcdefghwa_01" gives "wa_01", which is
		// then used as the hood texture key.
		string TextName = Select_skin_List[skinNum].name.Substring(8,Select_skin_List[skinNum].name.Length-8); //name.substring(첫번째자리, 나머지자리);

		Debug.Log("search name : " + TextName);
		// The child name is the class name plus "_HOOD", which matches the names FBX_Load gives
		// the hoods, such as "WARRIOR_HOOD". Models without a hood child only get the body skin.
		GameObject SelectHoodObj = Select_FBX.GetChild(Select_FBX.name+"_HOOD");
		if(SelectHoodObj == null) {
			return;
		}
		
		// The hood texture is found by the stripped skin name, so each skin can have its own
		// matching hood.
		Texture SelectHoodTexture = HoodManager.getTexture(TextName);
		if(SelectHoodTexture != null) {
			Debug.Log(SelectHoodTexture.name);


			// When a matching texture exists, every direct child of the hood is shown and every
			// renderer under it gets the texture.
			for(int i = 0; i < SelectHoodObj.transform.childCount; i++) {
				SelectHoodObj.transform.GetChild(i).gameObject.SetActive(true);
			}
			Renderer[] selectObjRenderer = SelectHoodObj.GetComponentsInChildren<Renderer>();
			for(int i = 0; i < selectObjRenderer.Length; i++) {
				selectObjRenderer[i].material.mainTexture = SelectHoodTexture;
			}
		}else{
			// When no texture matches, the hood's children are hidden, so the skin is shown
			// without a hood.
			for(int i = 0; i < SelectHoodObj.transform.childCount; i++) {
				SelectHoodObj.transform.GetChild(i).gameObject.SetActive(false);
			}
			Debug.Log("noneTexture");
		}
	}

	/// <summary>
	/// 캐릭터 변경 <-
	/// </summary>
	private void charLeft() {
		// Each newly selected model starts on its first skin.
		skinNum = 0;
		// Wraps to the last entry, so stepping left from WARRIOR lands on the last loaded model.
		if(classNum <= 0) {
			classNum = className_List.Count -1;
		}else{
			classNum--;
		}
		GameObject select;
		// Only the key lookup is checked. The previous model is hidden only once a model is found.
		if(Char_List.TryGetValue(className_List[classNum], out select)) {
			Select_FBX.SetActive(false);

			Select_FBX = select;
			Select_FBX.SetActive(true);


			List<Texture> skin_List;
			// Models without a Skin_List entry, such as monsters and NPCs, keep their loaded
			// texture, and skinText is not updated.
			if(Skin_List.TryGetValue(Select_FBX.name, out skin_List)) {
				Select_skin_List = skin_List;
				skinSet();
			}else{
				Select_skin_List = null;
			}
			CharText.text = Select_FBX.name;
			// Passes the new name to Manager so the animation setup matches the shown model.
			Manager.CharAniSetting(Select_FBX.name);
		}else{
			Debug.LogError("[Char Setting] Error");
		}
	}

	/// <summary>
	/// 캐릭터 버튼 ->
	/// </summary>
	private void charRight() {
		skinNum = 0;
		// Wraps to 0 after the last entry. Otherwise it mirrors charLeft step for step.
		if(classNum >= className_List.Count -1) {
			classNum = 0;
		}else{
			classNum++;
		}

		GameObject select;
		if(Char_List.TryGetValue(className_List[classNum], out select)) {
			Select_FBX.SetActive(false);
			
			Select_FBX = select;
			Select_FBX.SetActive(true);
			
			List<Texture> skin_List;
			if(Skin_List.TryGetValue(Select_FBX.name, out skin_List)) {
				Select_skin_List = skin_List;
				skinSet();
			}else{
				Select_skin_List = null;
			}
			CharText.text = Select_FBX.name;
			Manager.CharAniSetting(Select_FBX.name);
		}else{
			Debug.LogError("[Char Setting] Error");
		}
	}

	#endregion

	#region -- 애니메이션 변경 관련 --
	/// <summary>
	/// after ani button <- 이후 애니메잉션 이 끝뒤 다시 원래 셋팅을 재생시킨다.
	/// </summary>
	public void ReturnAni() {
		// Convert.ToSingle parses the field text and throws a FormatException if the text is not a
		// number.
		float time = Convert.ToSingle(afterAni_delay_time.value);
		string ani_name = afterAni_name.value;
		// A delay of 0 schedules nothing.
		if(time != 0) {
			// Cancels a pending replay, so only the most recent request fires.
			if(returnAniRoutine != null) {
				StopCoroutine(returnAniRoutine);
			}
			returnAniRoutine = StartCoroutine(IE_Return_Ani(time, ani_name));
		}
	}
	/// <summary>
	/// Waits the given number of seconds, then plays ani_name on the model that is selected at that
	/// moment.
	/// </summary>
	private IEnumerator IE_Return_Ani(float time, string ani_name) {
		FBXCharacterController fbc = Select_FBX.GetComponent<FBXCharacterController>();

		yield return new WaitForSeconds(time);

		// Passing false keeps play_ani_name on the animation played before this one.
		PlayAni(ani_name, false);
	}

    #endregion
    #region -- 이펙트 이벤트 인풋 --
    #endregion


    #region ---- 캐릭터 이동 관련 ----

    /// <summary>
    /// Cycles RIGHT → LEFT → UP → DOWN → RIGHT and shows the new direction's name in moveTex.
    /// </summary>
    private void SetCharMoveType() {
		switch(move_code) {
		case CharMove.RIGHT:
			move_code = CharMove.LEFT;
			break;
		
		case CharMove.LEFT:
			move_code = CharMove.UP;
			break;

		case CharMove.UP:
			move_code = CharMove.DOWN;
			break;

		case CharMove.DOWN:
			move_code = CharMove.RIGHT;
			break;
		}

		moveTex.text = move_code.ToString();
	}
	private void ResetCharPos() {
		// Stopping by name affects coroutines started with the string name "IE_Move_Char". The
		// model is then snapped back to the origin.
		StopCoroutine("IE_Move_Char");
		Select_FBX.transform.localPosition = Vector3.zero;
	}
	private IEnumerator IE_Move_Char() {
		// The wait_time field is parsed as seconds. Non-numeric text throws.
		yield return new WaitForSeconds(Convert.ToSingle(wait_time.value));

		if(Select_FBX != null) {
			
			float n_time = 0.0f;
			float time = 0.0f;
			// m_wait_time holds the time of the previous step. Because it is set in the same frame
			// as the first loop pass, that first pass measures 0 and moves nothing.
			float m_wait_time = Time.time;
			float m_moveTime = Convert.ToSingle(move_time.value);
			float m_speed = Convert.ToSingle(move_speed.value);
			Select_FBX.transform.localPosition = Vector3.zero;
			// n_time totals the measured step times, so the loop stops once about move_time
			// seconds have passed.
			while(n_time < m_moveTime) {
				// Elapsed time since the previous step. For example, with speed 2 a step of 0.02 s
				// moves 0.04 units.
				time = Time.time - m_wait_time;
				switch(move_code) {
				case CharMove.RIGHT:
					// Translate works in local space by default, and the model is turned 180
					// degrees. So local -right moves it toward the parent's +right, and the same
					// mirroring applies to LEFT.
					Select_FBX.transform.Translate(-Vector3.right*time*m_speed);
					break;
				
				case CharMove.LEFT:
					Select_FBX.transform.Translate(Vector3.right*time*m_speed);
					break;
					
				case CharMove.UP:
					Select_FBX.transform.Translate(Vector3.up*time*m_speed);
					break;
					
				case CharMove.DOWN:
					Select_FBX.transform.Translate(-Vector3.up*time*m_speed);
					break;
				}
				
				// Resets the reference time so the next step measures only its own interval.
				m_wait_time = Time.time;
				n_time += time;
				// A 0.01 s wait ends at the first frame after that time passes, so real steps
				// usually follow the frame rate.
				yield return new WaitForSeconds(0.01f);
			}
			
		}
	}

	#endregion
}
