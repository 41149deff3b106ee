/*
 * Applies visual modifiers to village units with the same lifecycle as the battle modifiers:
 * assigning Unit clears the old unit and applies to the new one. The color modifier adds its tint
 * on each body-color rebuild. The corrupted modifier spawns particle effects on the head and body
 * nodes and adds a fixed body color and a 1.3 scale through rebuild callbacks. It repaints its
 * effects white whenever the body color changes, and on clear it destroys the effects and unhooks
 * every callback.
 */
using System;
using UnityEngine;

public class VillageUnitModifier : ObjectUnitModifier
{
    VillageUnit unit;
    protected VillageUnitModifier()
    {
    }
    /// <summary>
    /// Clears on the old unit, then applies on the new one; null only detaches.
    /// </summary>
    public VillageUnit Unit
    {
        get
        {
            return this.unit;
        }
        set
        {
            if (this.Unit != null)
            {
                this.ClearModification();
            }

            this.unit = value;
            if (this.Unit != null)
            {
                this.ApplyModification();
            }
        }
    }

    public virtual void Dispose()
    {
        this.ClearModification();
        this.Unit = null;
    }
}
public class VillageUnitColorModifier : VillageUnitModifier
{
    Color color = Color.white;

    public VillageUnitColorModifier()
    {
    }

    /// <summary>
    /// Needs an attached Unit, because the setter makes it rebuild its body color at once.
    /// </summary>
    public Color Color
    {
        get
        {
            return this.color;
        }
        set
        {
            this.color = value;
            this.Unit.UpdateBodyColor();
        }
    }
    public override void ApplyModification()
    {
        base.ApplyModification();
        
        // Subscribing first means the update that follows runs with this handler in place.
        this.Unit.OnRebuildBodyColor += this.Unit_OnUpdateBodyModifyColor;
        this.Unit.UpdateBodyColor();
    }
    void Unit_OnUpdateBodyModifyColor(VillageUnit u)
    {
        this.Unit.AddBodyModifyColor(this.Color);
    }
    public override void ClearModification()
    {
        this.Unit.OnRebuildBodyColor -= this.Unit_OnUpdateBodyModifyColor;
        this.Unit.UpdateBodyColor();
        base.ClearModification();
    }

}
public class VillageUnitCorruptedModifier : VillageUnitModifier
{
    GameObject goLeftEyeFx;
    GameObject goRightEyeFx;
    GameObject goAuraBack;
    GameObject goEyes;
	public VillageUnitCorruptedModifier() : base()
    {
    }

    /// <summary>
    /// Only forwards to the base Dispose, which clears and then detaches.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
    }
    /// <summary>
    /// Returns the same fixed color on every read; the rebuild handler adds it to the unit's modify
    /// color.
    /// </summary>
    public Color BodyColor
    {
        get
        {
            return KyUtil.FromRGBA255(43, 43, 43, 255);
        }
    }
    public override void ApplyModification()
    {
        base.ApplyModification();

        // Either node may be missing. Each effect group is created only when its node exists, and
        // the fields otherwise stay null, which the color and clear code check.
        Transform headTrans = this.Unit.Fbx.GetNode("head");
        Transform bodyTrans = this.Unit.Fbx.GetNode("body");

        // 머리에 눈 FX
        if (headTrans != null)
        {
            this.goLeftEyeFx = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("VFX/VFX@dark_eye")) as GameObject;
            // Clones the left instance just created, so both eyes come from a single resource
            // load.
            this.goRightEyeFx = UnityEngine.Object.Instantiate(this.goLeftEyeFx) as GameObject;
            this.goEyes = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("VFX/DarkAuraEyes")) as GameObject;

            this.goLeftEyeFx.transform.parent = headTrans;
            this.goLeftEyeFx.transform.Reset();
            this.goLeftEyeFx.transform.localPosition = new Vector3(6.17f, 13.9f, 50f);

            this.goRightEyeFx.transform.parent = headTrans;
            this.goRightEyeFx.transform.Reset();
            this.goRightEyeFx.transform.localPosition = new Vector3(-13.8f, 14.6f, 50f);

            this.goEyes.transform.parent = headTrans;
            this.goEyes.transform.Reset();
            this.goEyes.transform.localPosition = new Vector3(-2.88f, 13.7f, 51f);

            Shader normalParticleShader = ResourceManager.Shared.GetSharedShader("LoadComplete/ParticleNormal");

            this.goLeftEyeFx.FixChildrenParticleSystemScaling(normalParticleShader);
            this.goRightEyeFx.FixChildrenParticleSystemScaling(normalParticleShader);
            this.goEyes.FixChildrenParticleSystemScaling(normalParticleShader);
        }

        if (bodyTrans != null)
        {
            this.goAuraBack = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("VFX/VFX@dark_aura")) as GameObject;
            this.goAuraBack.transform.parent = bodyTrans;
            this.goAuraBack.transform.Reset();

            Shader normalParticleShader = ResourceManager.Shared.GetSharedShader("LoadComplete/ParticleNormal");

            this.goAuraBack.FixChildrenParticleSystemScaling(normalParticleShader);
        }

        // All three callbacks are hooked before the two updates below, so the unit recomputes with
        // the handlers attached.
        this.Unit.OnRebuildBodyColor += this.Unit_OnUpdateBodyModifyColor;
        this.Unit.OnChangedBodyColor += this.Unit_OnChangedBodyColor;
        this.Unit.OnRebuildBodyScale += this.Unit_OnRebuildBodyScale;
        
		
        this.Unit.UpdateBodyColor();
        this.Unit.UpdateBodyScale();
    }

    private void Unit_OnRebuildBodyScale(VillageUnit u)
    {
        // Adds a uniform 1.3 factor each time the unit rebuilds its scale.
        this.Unit.AddBodyModifyScale(new Vector2(1.3f, 1.3f));
    }

    /// <summary>
    /// Repaints each spawned effect white on every body color change. Effects that were not created
    /// because a node was missing are skipped.
    /// </summary>
    void Unit_OnChangedBodyColor(VillageUnit u)
    {
        if (this.goLeftEyeFx != null)
        {
            this.UpdateColor(this.goLeftEyeFx, Color.white);
        }
        if (this.goRightEyeFx != null)
        {
            this.UpdateColor(this.goRightEyeFx, Color.white);
        }
        if (this.goEyes != null)
        {
            this.UpdateColor(this.goEyes, Color.white);
        }
        if (this.goAuraBack != null)
        {
            this.UpdateColor(this.goAuraBack, Color.white);
        }
    }
    /// <summary>
    /// Applies c to the material of every Renderer found under target (Renderer.material gives each
    /// renderer its own instance) and to every tk2dSprite found there.
    /// </summary>
    protected void UpdateColor(GameObject target, Color c)
    {
        Renderer[] renderList = target.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderList)
        {
            Material m = r.material;
            BattleUnit.SetBattleUnitColor(m, c, c); // NOTE : 빛나는 색상이니까 다른 색은 넣지 않음
        }

        tk2dSprite[] tk2dSpriteList = target.GetComponentsInChildren<tk2dSprite>();
        foreach (tk2dSprite tk2d in tk2dSpriteList)
        {
            tk2d.color = c;
        }
    }

    void Unit_OnUpdateBodyModifyColor(VillageUnit u)
    {
        this.Unit.AddBodyModifyColor(this.BodyColor);
    }

    public override void AdvanceTime(float dt_sec)
    {
        base.AdvanceTime(dt_sec);
    }

    /// <summary>
    /// Unhooks all three callbacks first, then destroys the effects immediately and nulls each
    /// field so a repeated clear skips them. The final updates let the unit recompute color and
    /// scale without this modifier's handlers.
    /// </summary>
    public override void ClearModification()
    {

        this.Unit.OnRebuildBodyColor -= this.Unit_OnUpdateBodyModifyColor;
        this.Unit.OnChangedBodyColor -= this.Unit_OnChangedBodyColor;
        this.Unit.OnRebuildBodyScale -= this.Unit_OnRebuildBodyScale;

        if (this.goAuraBack != null)
        {
            GameObject.DestroyImmediate(this.goAuraBack);
            this.goAuraBack = null;
        }
        if (this.goEyes != null)
        {
            GameObject.DestroyImmediate(this.goEyes);
            this.goEyes = null;
        }

        if (this.goLeftEyeFx != null)
        {
            GameObject.DestroyImmediate(this.goLeftEyeFx);
            this.goLeftEyeFx = null;
        }
        if (this.goRightEyeFx != null)
        {
            GameObject.DestroyImmediate(this.goRightEyeFx);
            this.goRightEyeFx = null;
        }

        this.Unit.UpdateBodyColor();
        this.Unit.UpdateBodyScale();
        base.ClearModification();
    }

}
