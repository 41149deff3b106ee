/*
 * Popup showing a single reward: a unit, weapon or sprite image with title, description, labels,
 * class, stars and level. Chainable setters fill it, each activating the part it sets. SetUnit
 * creates a VillageUnit at _unitPivot on first use and reuses it afterward, and Update advances it
 * each frame. Exit disposes that unit, pops the popup through PopupUIManager, then fires the exit
 * callback once. BuyAgain fires its own callback before calling Exit, so both callbacks run, in
 * that order. SetOnBuyAgain swaps the confirm button for a buy-again button that shows the cost.
 */
using UnityEngine;

public class SingleRewardPopup : Popup {
	/// <summary>
	/// Width the lower text must exceed before the arrows move outward from their prefab positions.
	/// </summary>
	private const float _kMIN_LOWER_ARROW_TERM = 128;
	private const float _kARROW_TERM_MARGIN = 15;
	#region Member Variables
	[SerializeField] tk2dTextMesh _title, _desc;
	[SerializeField] tk2dTextMesh _upperText, _lowerText;
	[SerializeField] tk2dSprite _image;
	[SerializeField] Transform _unitPivot;
	[SerializeField] tk2dSprite _class;
	[SerializeField] StarSetting _star;
	[SerializeField] UnitLevelSetting _unitLevel;
	[SerializeField] GameObject _arrowLeft;
	[SerializeField] GameObject _arrowRight;	
	[SerializeField] GameObject _btnConfrim, _btnBuyAgain;
	[SerializeField] tk2dTextMesh _txtCost;
	
	VillageUnit _unit;
	/// <summary>
	/// Captured in Awake before any setter moves the image; SetWeaponImage passes it to
	/// EtcUtils.SetWeapon.
	/// </summary>
	Vector3 _origin;
	VoidDelegate _onExit;
	VoidDelegate _onBuyAgain;
	#endregion
	
	#region Member Methods
	public override void Init() {
	}
	
	public override void Exit()
	{
		if(_unit != null)
		{
			// Disposed before the popup is popped, and nulled so Update stops advancing it.
			_unit.Dispose();
			_unit = null;
		}

		PopupUIManager.Shared.ListPop(this, true);
		
		if(_onExit != null)
		{
			_onExit();
			_onExit = null;
		}
	}
	
	public void BuyAgain() {
		if(_onBuyAgain != null) {
			_onBuyAgain();
			// Cleared before Exit so the buy-again callback cannot fire twice.
			_onBuyAgain = null;
		}
		Exit ();
	}
	
	void Awake() {
		_origin = _image.transform.localPosition;
		// The arrows stay hidden until SetLowerLabel shows them.
		SetActiveLowerLabel(false);
	}
		
	void Update() {
		if(_unit != null) {
			_unit.AdvanceTime(Time.smoothDeltaTime);
		}
		
	}
	
	public SingleRewardPopup SetOnExit(VoidDelegate del) {
		_onExit = del;
		return this;
	}
	
	public SingleRewardPopup SetOnBuyAgain(VoidDelegate buyAgain, int cost) {
		_onBuyAgain = buyAgain;
		_txtCost.text = cost.ToString ();
		_btnConfrim.SetActive(false);
		_btnBuyAgain.SetActive(true);
		return this;
	}
	
	public SingleRewardPopup SetTitle(string title)
	{
		_title.text = title;
		
		return this;
	}
	
	public SingleRewardPopup SetTitle(string title, tk2dTextBoxStyleData style)
	{
		_title.GetComponent<tk2dTextBoxHelper>().StyleData = style;		
		_title.text = title;		

		return this;
	}
	
	public SingleRewardPopup SetDesc(string desc) {
		_desc.gameObject.SetActive(true);
		_desc.text = desc;
		
		return this;
	}
	
	public SingleRewardPopup SetDesc(string desc, tk2dTextBoxStyleData style)
	{
		_desc.gameObject.SetActive(true);
		_desc.GetComponent<tk2dTextBoxHelper>().StyleData = style;
		_desc.text = desc;
		
		return this;
	}
	
	public SingleRewardPopup SetUpperLabel(string name)
	{
		_upperText.gameObject.SetActive(true);
		_upperText.text = name;

		return this;
	}
	
	public SingleRewardPopup SetUpperLabel(string name, tk2dTextBoxStyleData style)
	{
		_upperText.gameObject.SetActive(true);
		_upperText.GetComponent<tk2dTextBoxHelper>().StyleData = style;
		_upperText.text = name;

		return this;
	}	
	
	public SingleRewardPopup SetLowerLabel(string str, tk2dTextBoxStyleData style)
	{	
		SetActiveLowerLabel(true);
		_lowerText.gameObject.SetActive(true);
		_lowerText.GetComponent<tk2dTextBoxHelper>().StyleData = style;
		_lowerText.text = str;
		
		Bounds textBounds = _lowerText.GetEstimatedMeshBoundsForString(_lowerText.text);
		
		// E.g. a 200-wide text exceeds 128, so the arrows move to x = ±(15 + 100) = ±115. Narrower
		// text leaves them where the prefab put them.
		if(textBounds.size.x > _kMIN_LOWER_ARROW_TERM)
		{
			_arrowLeft.SetLocalX(-(_kARROW_TERM_MARGIN + textBounds.size.x / 2.0f));
			_arrowRight.SetLocalX(_kARROW_TERM_MARGIN + textBounds.size.x / 2.0f);
		}
		
		return this;
	}
	
	public SingleRewardPopup SetLowerLabel(int number, tk2dTextBoxStyleData style)
	{
		return SetLowerLabel(number.ToString(), style);
	}
	
	public SingleRewardPopup SetImage(string spName, Vector2 scale)
	{
		_image.gameObject.SetActive(true);
		_image.SetSprite(spName);
		_image.scale = scale;
		
		return this;
	}
	
	public SingleRewardPopup SetImage(string spName, tk2dSpriteCollectionData data, Vector2 scale)
	{
		_image.gameObject.SetActive(true);
		_image.SetSprite(data, spName);
		_image.scale = scale;
		
		return this;
	}
	
	public SingleRewardPopup SetClass(string spName)
	{
		_class.gameObject.SetActive(true);
		_class.SetSprite(spName);
		
		return this;
	}
	
	public SingleRewardPopup SetClass(UnitWeaponCategory type) {
		_class.gameObject.SetActive(true);
		DashExtension.ChangeClassLabelByWeapon(_class, type);
		return this;
	}
	
	public SingleRewardPopup SetClass(UnitClassType type) {
		_class.gameObject.SetActive(true);
		DashExtension.ChangeClassLabelByClass(_class, type);
		return this;
	}
	
	public SingleRewardPopup SetStar(int grade)
	{
		_star.gameObject.SetActive(true);
		_star.SetStar(grade, StarSetting.Anchor.Center);
		return this;
	}
	
	public SingleRewardPopup SetStar(int grade, StarSetting.Anchor anchor)
	{
		_star.gameObject.SetActive(true);
		_star.SetStar(grade, anchor);
		return this;
	}
	
	public SingleRewardPopup SetWeaponImage(BattleWeaponDefinition weaponDefinition) {
		_image.gameObject.SetActive(true);
		EtcUtils.SetWeapon(_image, weaponDefinition, _origin);
		return this;
	}
	
	public SingleRewardPopup SetUnit(BattleUnitDefinition definition) {
		if(_unit == null) {
			// Later calls swap the definition on the same unit instead of creating another.
			_unit = VillageUnit.New(definition, _unitPivot, Vector3.zero);
		}
		else {
			_unit.UnitDefinition = definition;
		}

		_unit.WeaponDefinition = null;		
		// The weapon is cleared before the bye animation plays; the completion callback pauses the
		// unit's movement.
		_unit.Fbx.Play(_unit.GetByeAnimation(), delegate(object o) {
			_unit.PauseMove();
		}, null, true);
		
		// Fills stars, the localized name as the upper label, the class, and a level of 1 out of
		// the character's max level.
		SetStar(definition.character.grade);
		SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(definition.character.name));
		SetClass(definition.character.battleClass.unitClassType);
		_unitLevel.gameObject.SetActive(true);
		_unitLevel.SetLevel(1, definition.character.GetMaxLevel());
		return this;
	}
	
	public SingleRewardPopup SetWeapon(BattleWeaponDefinition weaponDefinition) {
		SetWeaponImage(weaponDefinition);
		SetStar(weaponDefinition.grade, StarSetting.Anchor.Left);
		SetClass(weaponDefinition.category.categoryType);
		
		// Centers star and class as one group. E.g. star length 60 and class width 20 give 80, so
		// the star starts at -40 and the class center lands at -40+60+10 = 30, spanning -40 to 40.
		float length = Mathf.Abs(_star.Length()) + _class.renderer.bounds.size.x;
		_star.gameObject.SetLocalX(-length * 0.5f);
		_class.gameObject.SetLocalX(_star.gameObject.transform.localPosition.x + _star.Length() + _class.renderer.bounds.extents.x);
		_class.gameObject.SetLocalY(_star.gameObject.LocalY());
		
		return this;
	}

	/// <summary>
	/// Shows or hides both arrows together.
	/// </summary>
	void SetActiveLowerLabel(bool active)
	{
		_arrowLeft.SetActive(active);
		_arrowRight.SetActive(active);
	}
	#endregion
}
