/*
 * Attaches one accessory prefab, described by a cloned CharacterPartsDefinition, to a battle
 * unit's model and keeps it placed, tinted and animated with the unit. ApplyModification loads the
 * prefab, parents it according to the position mode, applies a texture, and hooks the unit's
 * colour and animation events. AdvanceTime re-places the part every frame through UpdatePosition,
 * and ClearModification unhooks and destroys it. goPart exists only between ApplyModification and
 * ClearModification, so SetVisual and the handlers rely on that window.
 */
using UnityEngine;

public class BattleUnitPartsModifier : BattleUnitModifier
{
	public CharacterPartsDefinition part;
	GameObject goPart;

	public BattleUnitPartsModifier(CharacterPartsDefinition pdef) : base()
	{
		// Cloning lets SetPartZ edit the offset without touching the definition passed in.
		part = pdef.Clone();
	}
	
	protected void UpdatePosition(float dt_sec)
	{
		switch(part.PositionMode) {
		case CharacterPartsDefinition.PositionType.ATTACH:	   // そのノードにアタッチ
			// Offset x and y are fractions of the body collider size: offset (0.5, 0.2, 3) on a
			// 100 by 200 collider gives local position (50, 40, 3).
			goPart.transform.localPosition = new Vector3(
				part.Offset.x * Unit.BodyCollider.size.x,
				part.Offset.y * Unit.BodyCollider.size.y,
				part.Offset.z);
			break;
		case CharacterPartsDefinition.PositionType.REFERENCE:   // 参照ノードの位置に合わせる
			Transform transBase = Unit.FBXCharacter.GetNode(part.ReferenceNode);
			goPart.transform.position = transBase.position;
			
			// Starts from the reference node's world position, then adds the offset scaled by
			// collider size and final body scale, with x mirrored by the army side direction.
			goPart.transform.AddLocalX(part.Offset.x * Unit.BodyCollider.size.x * Unit.BodyFinalScale.x * Unit.ArmySideDirectionValue);
			goPart.transform.AddLocalY(part.Offset.y * Unit.BodyCollider.size.y * Unit.BodyFinalScale.y);
			// Depth follows the unit's own z plus the offset z plus 1, not the reference node's z.
			goPart.transform.SetLocalZ(Unit.gameObject.LocalZ() + part.Offset.z + 1);
			
			goPart.transform.localScale = new Vector3(Unit.BodyFinalScale.x * Unit.ArmySideDirectionValue, Unit.BodyFinalScale.y, 1);
			
			var sub = goPart.GetChild1Depth();
			sub.transform.SetScaleX(1);
			
			break;
		}
	}

	public override void Dispose ()
	{
		part = null;
		base.Dispose ();
	}
	
	public override void ApplyModification ()
	{
		base.ApplyModification ();
		
		goPart = (GameObject)GameObject.Instantiate (Resources.Load (string.Format ("accessory/{0}", part.ResourcePrefab)));
		
		switch(part.PositionMode) {
		case CharacterPartsDefinition.PositionType.ATTACH:	   // そのノードにアタッチ
			goPart.transform.parent = Unit.FBXCharacter.GetNode(part.ReferenceNode);
			goPart.transform.Reset();
			break;
		case CharacterPartsDefinition.PositionType.REFERENCE:   // 参照ノードの位置に合わせる
			Transform transUnitNode = BattleWorldManager.Shared.tmLayerBattleUnit;
			goPart.transform.parent = transUnitNode;
			goPart.transform.Reset();
			break;
		}
		
		UpdatePosition(0);
		
		// テクスチャを設定
		if (!string.IsNullOrEmpty (part.Texture)) {
			tk2dSprite spr = goPart.GetComponentInChildren<tk2dSprite> ();
			if (spr != null) {
				// If SetSprite reports failure, the whole part is hidden.
				if (spr.SetSprite (part.Texture) == false) {
					goPart.SetActive (false);
				}
			} else {
				Renderer[] render = goPart.GetComponentsInChildren<Renderer> ();
				if (render.Length > 0) {
					// One new material using the scene-dependent shader is shared by all renderers
					// under the part.
					var m = new Material (GetPartsShader ());
					m.mainTexture = Resources.Load (string.Format ("accessory/texture/{0}", part.Texture)) as Texture2D;
					foreach (var r in render) {
						r.material = m;
						if (typeof(SkinnedMeshRenderer) == r.GetType ()) {
							SkinnedMeshRenderer skin = r as SkinnedMeshRenderer;
							skin.updateWhenOffscreen = false;
						}
					}
				}
			}
		}
		var ctrl = goPart.GetComponentInChildren<FBXCharacterController>();
		if (ctrl) {
			ctrl.IsAccesoryMode = true;
		}
		Unit.FBXCharacter.OnAnimationBegan += FBXCharacter_OnAnimationBegan;
		Unit.OnChangedBodyColor += Unit_OnChangedBodyColor;
	}

	public Shader GetPartsShader ()
	{
		// Right-side units in Soul and Secret scenes get the depth-test blend shader, and every
		// other case gets the dark printer shader.
		if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Soul || GlobalSceneManager.Shared.CurrentSceneType == SceneType.Secret) {
			if (Unit.ArmySide == BattleArmySide.RIGHT_SIDE) {
				return ResourceManager.Shared.GetSharedShader ("LoadComplete/BlendVertexColorDepth_Test");
			}
		}
		return ResourceManager.Shared.GetSharedShader ("LoadComplete/FBXDarkPrinter");
	}

	void Unit_OnChangedBodyColor (BattleUnit u)
	{
		UpdateColor(goPart, u.BodyFinalColor, u.BodyFinalColorBright);
	}

	protected void UpdateColor(GameObject target, Color c, Color cb)
	{
		var render = target.GetComponentsInChildren<Renderer>();
		foreach (var r in render)
		{
			var m = r.material;
			BattleUnit.SetBattleUnitColor(m, c, cb);
		}
		var sprites = target.GetComponentsInChildren<tk2dSprite>();
		foreach (var s in sprites)
		{
			s.color = c;
		}
	}

	void FBXCharacter_OnAnimationBegan (string aniname, float speed)
	{
		if (part.IsAnimationSync) {
			PlayPartAnimation(aniname, speed);
		}
	}
	
	protected void PlayPartAnimation(string ani, float speed)
	{
		// When the part has its own FBXCharacterController, no clip is played here. Otherwise the
		// legacy Animation clip whose name matches gets the given speed and is played.
		FBXCharacterController ctrl = goPart.GetComponentInChildren<FBXCharacterController>();
		if (ctrl != null) {
		} else {
			var ana = goPart.GetComponentInChildren<Animation>();
			foreach (AnimationState a in ana) {
				if (a.clip.name == ani) {
					a.speed = speed;
					ana.clip = a.clip;
					ana.Play(ani);
				}
			}
			
		}
	}

	public override void AdvanceTime (float dt_sec)
	{
		base.AdvanceTime (dt_sec);
		switch(part.PositionMode) {
		case CharacterPartsDefinition.PositionType.ATTACH:	   // そのノードにアタッチ
			break;
		case CharacterPartsDefinition.PositionType.REFERENCE:   // 参照ノードの位置に合わせる
			break;
		}
		// Called every frame in both modes, so an offset changed by SetPartZ shows on the next
		// tick.
		UpdatePosition(dt_sec);
	}

	public override void ClearModification ()
	{
		Unit.OnChangedBodyColor -= Unit_OnChangedBodyColor;
		Unit.FBXCharacter.OnAnimationBegan -= FBXCharacter_OnAnimationBegan;
		GameObject.DestroyImmediate(goPart);
		goPart = null;
		base.ClearModification ();
	}

	public void SetVisual (bool is_ok)
	{
		goPart.SetActive (is_ok);
	}

	public void SetPartZ (float z)
	{
		part.Offset = new Vector3 (part.Offset.x, part.Offset.y, z);
	}
}
