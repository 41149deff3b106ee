/*
 * Confirmation popup with title, description, name, result text, an icon or a spawned unit, a star
 * rating and an optional dialogue line. Callers chain the setters, each of which returns this, and
 * register a callback with SetOnConfirm. The confirm button reaches tk2dEvent_Confirm, wired
 * either in the inspector or by Awake, which closes the popup and then runs the callback once.
 * Awake also loads an optional light background, which OnDestroy unloads.
 */
using UnityEngine;

public class ConfirmWithPortrait : Popup {
	#region Inspector members
	[SerializeField] private tk2dSpriteCollectionData _allFace;
	[SerializeField] private tk2dSpriteCollectionData _allBread;
	[SerializeField] private tk2dSpriteCollectionData _allAddstat;
	#endregion
	#region Public members
	public tk2dSpriteCollectionData AllFaceCollection { get { return _allFace; } }
	public tk2dSpriteCollectionData AllBreadCollection { get { return _allBread; } }
	public tk2dSpriteCollectionData AllAddstatCollection { get { return _allAddstat; } }
	public tk2dSprite Icon { get { return _icon; } }
	#endregion
	#region Private members
	private VoidDelegate _onConfirm;
	[SerializeField] private tk2dTextMesh _title;
	[SerializeField] private tk2dTextMesh _desc;
	[SerializeField] private tk2dTextMesh _name;
	[SerializeField] private tk2dTextMesh _result;
	[SerializeField] private tk2dTextMesh _result4b;
	[SerializeField] private Dialogue _dialogue;
	[SerializeField] private tk2dSprite _icon;
	[SerializeField] private StarSetting _star;
	[SerializeField] private Transform _unitParent;
	private VillageUnit _unit;
	[SerializeField] private tk2dSpriteFromTexture _light;
	#endregion
	#region Public interface
	public override void Init () {
	}
	public override void Exit () {
		PopupUIManager.Shared.ListPop(this);
	}
	void Awake(){
		_light.renderer.enabled=false;
		// The path is the bundle type name plus the asset name. If the asset loads, the background
		// is shown at half opacity and four times scale; otherwise its renderer stays off.
		object lightBg = LANDERA.Resources.Load(string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.Etc, "ui_pop_bg_light_01"));
		if(lightBg!=null){
			_light.renderer.enabled=true;
			_light.texture = (Texture2D) lightBg;
			_light.spriteCollectionSize.pixelsPerMeter = 1;
			_light.ForceBuild();
			_light.GetComponent<tk2dSprite>().color = new Color(1,1,1,0.5f);
			_light.GetComponent<tk2dSprite>().scale = new Vector3(4,4,1);
		}
		// A dialogue is created only when none was assigned in the inspector, and its OK trigger
		// is routed to tk2dEvent_Confirm by method name.
		if( _dialogue == null ) {
			_dialogue = Dialogue.Create(this.transform);
			_dialogue.transform.localPosition = new Vector3( 0,0,-10 );
			_dialogue.SetOkTrigger(this.gameObject, "tk2dEvent_Confirm");
            _dialogue.SetWideMode(true);
		}
	}
	void OnDestroy() {
		// Only a loaded texture is unloaded; the collection references are dropped in either case.
		if(_light!=null && _light.texture!=null){
			Resources.UnloadAsset(_light.texture);
			_light.texture=null;
			_light.Clear();
		}
		_allFace = null;
		_allBread = null;
		_allAddstat = null;
	}
	/// <summary>
	/// 타이틀 설정
	/// </summary>
	/// <returns>The title.</returns>
	/// <param name="title">Title.</param>
	public ConfirmWithPortrait SetTitle(string title){
		_title.text = title;
		return this;
	}
	/// <summary>
	/// 설명 설정
	/// </summary>
	/// <returns>The desc.</returns>
	/// <param name="desc">Desc.</param>
	public ConfirmWithPortrait SetDesc(string desc){
		_desc.text = desc;
		return this;
	}
	/// <summary>
	/// 이름 설정
	/// </summary>
	/// <returns>The name.</returns>
	/// <param name="name">Name.</param>
	public ConfirmWithPortrait SetName(string name){
		_name.text = name;
		return this;
	}
	/// <summary>
	/// 결과 설정
	/// </summary>
	/// <returns>The result.</returns>
	/// <param name="result">Result.</param>
	public ConfirmWithPortrait SetResult(string result){
		// The two result fields are exclusive: setting one clears the other.
		_result.text = result;
		_result4b.text = string.Empty;
		return this;
	}
	public ConfirmWithPortrait SetResult4b(string result){
		_result4b.text = result;
		_result.text = string.Empty;
		return this;
	}
	/// <summary>
	/// The style overloads need a tk2dTextBoxHelper on the result object.
	/// </summary>
	public ConfirmWithPortrait SetResult(string result, tk2dTextBoxStyleData style){
		_result.GetComponent<tk2dTextBoxHelper>().StyleData = style;
		_result.text = result;
		_result4b.text = string.Empty;
		return this;
	}
	public ConfirmWithPortrait SetResult4b(string result, tk2dTextBoxStyleData style){
		_result4b.GetComponent<tk2dTextBoxHelper>().StyleData = style;
		_result4b.text = result;
		_result.text = string.Empty;
		return this;
	}
	/// <summary>
	/// 아이콘 설정
	/// </summary>
	/// <returns>The icon.</returns>
	/// <param name="sp">Sp.</param>
	public ConfirmWithPortrait SetIcon(string spName){
		// A null or empty name hides the icon. Otherwise scale is reset to 1, undoing any scale
		// set by the scaled overload.
		if(string.IsNullOrEmpty(spName)){
			this._icon.gameObject.SetActive(false);
			return this;
		}
		this._icon.gameObject.SetActive(true);
		this._icon.SetSprite(spName);
		_icon.transform.localScale = new Vector3(1,1,1);
		return this;
	}
	public ConfirmWithPortrait SetIcon(string spName, tk2dSpriteCollectionData data, Vector3 scale){
		if( data == null || string.IsNullOrEmpty(spName) ){
			this._icon.gameObject.SetActive(false);
			return this;
		}
		this._icon.gameObject.SetActive(true);
		this._icon.SetSprite(data, spName);
		_icon.transform.localScale = scale;
		return this;
	}
	public ConfirmWithPortrait SetIcon(int spId, tk2dSpriteCollectionData data){
		if( data == null ){
			this._icon.gameObject.SetActive(false);
			return this;
		}
		this._icon.gameObject.SetActive(true);
		this._icon.SetSprite(data, spId);
		_icon.transform.localScale = new Vector3(1,1,1);
		return this;
	}
	/// <summary>
	/// The icon is hidden even when def is null, and then any unit from an earlier call is kept.
	/// Otherwise the earlier unit is disposed before a new one is spawned at the parent's origin.
	/// </summary>
	public ConfirmWithPortrait SetUnit(BattleUnitDefinition def){
		this._icon.gameObject.SetActive(false);
		if(def==null) return this;
		if( _unit == null ) {
			_unit = VillageUnit.New(def.character, null, _unitParent, Vector3.zero);
		}else {
			_unit.Dispose();
			_unit = VillageUnit.New(def.character, null, _unitParent, Vector3.zero);
		}
		return this;
	}
	public ConfirmWithPortrait SetStar(int grade){
		_star.SetStar(grade, StarSetting.Anchor.Center);
		return this;
	}
	public ConfirmWithPortrait SetDialogue(string id){
		DialogueData data = DialogueData.GetValue(id);
		// Missing dialogue data hides the dialogue; the error is logged only when Config.IsDebug
		// is set.
		if( data != null ) {
			_dialogue.gameObject.SetActive(true);
			_dialogue.Init();
			_dialogue.Play(data);
		}else {
			if(Config.IsDebug) Debug.LogError(string.Format("Dialogue data is null({0})", id));
			_dialogue.gameObject.SetActive(false);
		}
		return this;
	}
	/// <summary>
	/// 확인 버튼 콜백
	/// </summary>
	/// <returns>The on confirm.</returns>
	/// <param name="onConfirm">On confirm.</param>
	public ConfirmWithPortrait SetOnConfirm(VoidDelegate onConfirm){
		_onConfirm = onConfirm;
		return this;
	}
	/// <summary>
	/// Exit runs first, so the popup is already popped when the callback runs. The callback is
	/// cleared after its one run, so a repeat press only closes. An open PointConfirmUI is closed
	/// as well.
	/// </summary>
	public void tk2dEvent_Confirm(){
		Exit();
		if(_onConfirm!=null){
			_onConfirm();
			_onConfirm=null;
		}
		if(PointConfirmUI.Shared!=null)
		{
			PointConfirmUI.Shared.Exit();
		}
	}
	#endregion
}
