/*
 * Gives a battle unit a red-aura look: eye nodes moved to local z 50 with dark eye effects, a red
 * aura on the body node, a white body colour modifier and a 1.3x body scale. Handlers on the
 * unit's rebuild events supply the colour and scale and are fired at once from ApplyModification.
 * The changed-colour handler keeps every effect white. Reaching the end of death, or a direct
 * call, runs ClearModification, which unhooks all four handlers, destroys the effects and rebuilds
 * colour and scale.
 */
using UnityEngine;

public class BattleUnitVelaModifier : BattleUnitModifier
{
	public BattleUnitVelaModifier() : base()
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
			return Color.white;
		}
	}
	public override void ApplyModification()
	{
		base.ApplyModification();
		
		Transform body = Unit.FBXCharacter.GetNode("body");
		Transform transLeftEye = Unit.FBXCharacter.GetNode("L_eye");
		Transform transRightEye = Unit.FBXCharacter.GetNode("R_eye");
		
		if (transLeftEye!= null)
		{
			// Moving the eye node, rather than the effects, carries both child effects with it.
			transLeftEye.SetLocalZ(50f);
			goLeftEyeFx = (GameObject)GameObject.Instantiate(Resources.Load("VFX/VFX@dark_eye"));
			goLeftEyeFx.transform.parent = transLeftEye;
			goLeftEyeFx.transform.Reset();
			goLeftEyeSpr = (GameObject)GameObject.Instantiate(Resources.Load("VFX/VFX@darkeye_L"));
			goLeftEyeSpr.transform.parent = transLeftEye;
			goLeftEyeSpr.transform.Reset();
		}
		if (transRightEye!= null)
		{
			transRightEye.SetLocalZ(50f);
			goRightEyeFx = (GameObject)GameObject.Instantiate(Resources.Load("VFX/VFX@dark_eye"));
			goRightEyeFx.transform.parent = transRightEye;
			goRightEyeFx.transform.Reset();
			goRightEyeSpr = (GameObject)GameObject.Instantiate(Resources.Load("VFX/VFX@darkeye_R"));
			goRightEyeSpr.transform.parent = transRightEye;
			goRightEyeSpr.transform.Reset();
		}
		
		if (body != null)
		{
			goAuraBack = (GameObject)GameObject.Instantiate(Resources.Load("VFX/VFX@red_aura"));
			goAuraBack.transform.parent = body;
			goAuraBack.transform.Reset();
			// Unlike the corrupted aura, no z shift is applied before the particle scaling fix.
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
	/// c is passed as both colour arguments to SetBattleUnitColor and set directly on every
	/// tk2dSprite below target.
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

	/// <summary>
	/// Death removes everything this modifier added, aura included, and unhooks this handler too.
	/// </summary>
	void Unit_OnDead (BattleUnit u)
	{
		ClearModification();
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
		// The unhooking is inside a try, so an exception there does not stop the objects below
		// from being destroyed.
		try {
			Unit.OnRebuildBodyColor -= Unit_OnUpdateBodyModifyColor;
			Unit.OnChangedBodyColor -= Unit_OnChangedBodyColor;
			Unit.OnRebuildBodyScale -= Unit_OnRebuildBodyScale;
			Unit.OnEndedDead -= Unit_OnDead;
		}catch{}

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
		// Rebuilding after unhooking drops this modifier's white colour and 1.3x factor from the
		// unit.
		Unit.UpdateBodyColor();
		Unit.UpdateBodyScale();
		base.ClearModification();
	}
}
