/*
 * Attaches visual modifiers to a battle unit. Assigning Unit clears the modification from the
 * previous unit and applies it to the new one, so the property setter drives the whole lifecycle.
 * The color modifier hooks the unit's body-color rebuild callback to add its tint. The outline
 * modifier swaps the character's skinned-mesh shader, then later restores a scene-dependent shader
 * and the unit's base colors. Any setting the apply step reads, such as colorNumber, must be set
 * before Unit is assigned.
 */
using UnityEngine;

public class BattleUnitModifier : ObjectUnitModifier
{
    BattleUnit unit;
	public bool isFinish;
    protected BattleUnitModifier() : base()
    {
    }
    /// <summary>
    /// Assigning the same unit again clears and then reapplies, and assigning null only clears.
    /// </summary>
    public BattleUnit Unit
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
public class BattleUnitColorModifier : BattleUnitModifier
{
    Color color = Color.white;

    public BattleUnitColorModifier() : base()
    {
    }

    /// <summary>
    /// Setting the color makes the unit rebuild its body color at once, so the new tint shows
    /// immediately; this requires an attached Unit.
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

        // Each body-color rebuild calls the handler below, which adds this tint to the unit's
        // modify color.
        this.Unit.OnRebuildBodyColor += this.Unit_OnUpdateBodyModifyColor;
        this.Unit.UpdateBodyColor();
    }
    void Unit_OnUpdateBodyModifyColor(BattleUnit u)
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

public class BattleUnitOutlineModifier : BattleUnitModifier
{
    public int colorNumber = -1;
    public BattleUnitOutlineModifier() : base()
    {
    }

    /// <summary>
    /// Sets only Unit to null, so the clear runs once, through the property setter.
    /// </summary>
    public override void Dispose()
    {
        this.Unit = null;
    }
	
    public override void ApplyModification()
    {
        // Indices outside 0 to 3, including the default -1, leave the material untouched. The
        // value is read only here, so changing it later takes effect only the next time Unit is
        // assigned.
        if (colorNumber < 0 || colorNumber > 3)
        {
            return;
        }
        base.ApplyModification();

        GameObject characterGo = this.Unit.FBXCharacter.gameObject;
        SkinnedMeshRenderer smr = characterGo.GetComponentInChildren<SkinnedMeshRenderer>();

        // Renderer.material gives this renderer its own material instance, so the shader swap does
        // not touch other renderers that share the asset.
        Material m = smr.material;
        m.shader = ResourceManager.Shared.GetSharedShader("LoadComplete/OutlineShadowTest");

        switch (colorNumber)
        {
            case 0:
                {
                    m.SetColor("_OutlineColor", KyUtil.FromRGBA255(254f, 168f, 18f, 255f));
                }
                break;
            case 1:
                {
                    m.SetColor("_OutlineColor", KyUtil.FromRGBA255(5f, 205f, 26f, 255f));
                }
                break;
            case 2:
                {
                    m.SetColor("_OutlineColor", KyUtil.FromRGBA255(114f, 124f, 255f, 255f));

                }
                break;
            case 3:
                {
                    m.SetColor("_OutlineColor", Color.red);
                }
                break;
        }

        m.SetFloat("_OutLineOffset", 2f);
        m.SetColor("_TintColor", this.Unit.BodyBaseColor);
    }

    public override void AdvanceTime(float dt_sec)
    {
        base.AdvanceTime(dt_sec);
    }

    public override void ClearModification()
    {
        base.ClearModification();
        if (this.Unit != null)
        {
			// Any exception from finding the renderer or restoring the material is swallowed, so
			// detaching cannot throw from this block.
			try
            {
                GameObject characterGo = this.Unit.FBXCharacter.gameObject;
                SkinnedMeshRenderer smr = characterGo.GetComponentInChildren<SkinnedMeshRenderer>();
                smr.material.shader = this.GetPartsShader();

                Color baseColor = this.Unit.BodyBaseColor;
                Color brightColor = this.Unit.BodyBaseColorBright;

                BattleUnit.SetBattleUnitColor(smr.material, baseColor, brightColor);
            }
            catch
            { 
            }
        }
    }

    /// <summary>
    /// Right-side units in Soul or Secret scenes get a separate shader. Every other case, including
    /// a null Unit, falls back to FBXDarkPrinter.
    /// </summary>
    public Shader GetPartsShader()
    {
        if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Soul || GlobalSceneManager.Shared.CurrentSceneType == SceneType.Secret)
        {
            if (this.Unit != null && this.Unit.ArmySide == BattleArmySide.RIGHT_SIDE) 
            {
                return ResourceManager.Shared.GetSharedShader("LoadComplete/BlendVertexColorDepth_Test");
            }
        }

        return ResourceManager.Shared.GetSharedShader("LoadComplete/FBXDarkPrinter");
    }

}
