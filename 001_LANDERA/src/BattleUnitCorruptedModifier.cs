/*
 * Marks a battle unit as corrupted with dark particle and sprite effects on each eye node found, a
 * dark aura on the body, a purple-tinted body colour and a 1.3x body scale. The colour and scale
 * come from handlers hooked to the unit's rebuild events, which ApplyModification fires at once
 * through UpdateBodyColor and UpdateBodyScale. A changed-colour handler keeps every effect white,
 * and the death handler removes only the eye effects. ClearModification unhooks the handlers,
 * destroys what remains and rebuilds colour and scale without this modifier's share.
 */
using UnityEngine;

public class BattleUnitCorruptedModifier : BattleUnitModifier
{
	public BattleUnitCorruptedModifier() : base()
	{
	}

	public override void Dispose()
	{
		base.Dispose();
	}

	public Color BodyColor
	{
		get
		{
			return KyUtil.FromRGBA255(195, 168, 202, 255);
		}
	}
	public override void ApplyModification()
	{
		base.ApplyModification();
		
		// Each node is optional. Effects are created only for the nodes the model has, so the
		// fields below may stay null.
		Transform body = Unit.FBXCharacter.GetNode("body");
		Transform transLeftEye = Unit.FBXCharacter.GetNode("L_eye");
		Transform transRightEye = Unit.FBXCharacter.GetNode("R_eye");
		
		if (transLeftEye!= null)
		{
			goLeftEyeFx = (GameObject)GameObject.Instantiate(Resources.Load("VFX/VFX@dark_eye"));
			goLeftEyeFx.transform.parent = transLeftEye;
			goLeftEyeFx.transform.Reset();
			goLeftEyeSpr = (GameObject)GameObject.Instantiate(Resources.Load("VFX/VFX@darkeye_L"));
			goLeftEyeSpr.transform.parent = transLeftEye;
			goLeftEyeSpr.transform.Reset();
		}
		if (transRightEye!= null)
		{
			goRightEyeFx = (GameObject)GameObject.Instantiate(Resources.Load("VFX/VFX@dark_eye"));
			goRightEyeFx.transform.parent = transRightEye;
			goRightEyeFx.transform.Reset();
			goRightEyeSpr = (GameObject)GameObject.Instantiate(Resources.Load("VFX/VFX@darkeye_R"));
			goRightEyeSpr.transform.parent = transRightEye;
			goRightEyeSpr.transform.Reset();
		}
		
		if (body != null)
		{
			goAuraBack = (GameObject)GameObject.Instantiate(Resources.Load("VFX/VFX@dark_aura"));
			goAuraBack.transform.parent = body;
			goAuraBack.transform.Reset();
			// The aura is shifted to local z -10 under the body node before its particle scaling
			// is fixed.
			goAuraBack.transform.SetLocalZ(-10);
			var shader = ResourceManager.Shared.GetSharedShader("LoadComplete/ParticleNormal");
			goAuraBack.FixChildrenParticleSystemScaling(shader);
		}
		

				
		Unit.OnRebuildBodyColor += Unit_OnUpdateBodyModifyColor;
		Unit.OnChangedBodyColor += Unit_OnChangedBodyColor;
		Unit.OnRebuildBodyScale += Unit_OnRebuildBodyScale;
		Unit.OnEndedDead += Unit_OnDead;
		Unit.UpdateBodyColor();
		Unit.UpdateBodyScale();
	}

	void Unit_OnRebuildBodyScale (BattleUnit u)
	{
		Unit.AddBodyModifyScale(new Vector2(1.3f, 1.3f));
	}

	/// <summary>
	/// Resets every existing effect to white whenever the unit reports a body colour change.
	/// </summary>
	void Unit_OnChangedBodyColor (BattleUnit u)
	{
		if (goLeftEyeFx != null)
		{
			UpdateColor(goLeftEyeFx, Color.white);
			UpdateColor(goLeftEyeSpr, Color.white);
		}
		if (goRightEyeFx != null)
		{
			UpdateColor(goRightEyeFx, Color.white);
			UpdateColor(goRightEyeSpr, Color.white);
		}
		
		if (goAuraBack != null)
		{
			UpdateColor(goAuraBack, Color.white);
		}
	}
	
	/// <summary>
	/// Each renderer's material goes through SetBattleUnitColor with c as both colours, and each
	/// tk2dSprite under target takes c directly.
	/// </summary>
	protected void UpdateColor(GameObject target, Color c)
	{
		var render = target.GetComponentsInChildren<Renderer>();
		foreach (var r in render)
		{
			var m = r.material;
			BattleUnit.SetBattleUnitColor(m, c, c);
		}
		var sprites = target.GetComponentsInChildren<tk2dSprite>();
		foreach (var s in sprites)
		{
			s.color = c;
		}
	}

	void Unit_OnUpdateBodyModifyColor (BattleUnit u)
	{
		Unit.AddBodyModifyColor(BodyColor);
	}

	void Unit_OnDead (BattleUnit u)
	{
		// The eye sprite is tested only through its particle partner, since ApplyModification
		// creates the two together.
		if (goLeftEyeFx != null)
		{
			GameObject.DestroyImmediate(goLeftEyeFx);
			goLeftEyeFx = null;
			
			GameObject.DestroyImmediate(goLeftEyeSpr);
			goLeftEyeSpr = null;
		}
		if (goRightEyeFx != null)
		{
			GameObject.DestroyImmediate(goRightEyeFx);
			goRightEyeFx = null;
			
			GameObject.DestroyImmediate(goRightEyeSpr);
			goRightEyeSpr = null;
		}
	}
	
	GameObject goLeftEyeFx;
	GameObject goLeftEyeSpr;
	GameObject goRightEyeFx;
	GameObject goRightEyeSpr;
	GameObject goAuraBack;
	
	public override void AdvanceTime(float dt_sec)
	{
		base.AdvanceTime(dt_sec);
	}
	
	public override void ClearModification()
	{
		Unit.OnRebuildBodyColor -= Unit_OnUpdateBodyModifyColor;
		Unit.OnChangedBodyColor -= Unit_OnChangedBodyColor;
		Unit.OnRebuildBodyScale -= Unit_OnRebuildBodyScale;
		
		if (goAuraBack != null)
		{
			GameObject.DestroyImmediate(goAuraBack);
			goAuraBack = null;
		}
		if (goLeftEyeFx != null)
		{
			GameObject.DestroyImmediate(goLeftEyeFx);
			goLeftEyeFx = null;
			GameObject.DestroyImmediate(goLeftEyeSpr);
			goLeftEyeSpr = null;
		}
		if (goRightEyeFx != null)
		{
			GameObject.DestroyImmediate(goRightEyeFx);
			goRightEyeFx = null;
			GameObject.DestroyImmediate(goRightEyeSpr);
			goRightEyeSpr = null;
		}
		// Rebuilding after unhooking lets the unit recompute colour and scale without this
		// modifier's tint and 1.3x factor.
		Unit.UpdateBodyColor();
		Unit.UpdateBodyScale();
		base.ClearModification();
	}
}
