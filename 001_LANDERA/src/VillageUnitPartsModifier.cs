/*
 * Attaches one accessory prefab, described by a cloned CharacterPartsDefinition, to a village unit
 * and keeps it placed, textured, tinted and animated with that unit. ApplyModification loads and
 * parents the prefab, applies its texture and subscribes to the unit's animation and colour
 * events. AdvanceTime then re-places it on every tick through UpdatePosition. ClearModification
 * unsubscribes and destroys the instance, so it must run before the modifier is dropped.
 */
using System;
using UnityEngine;

public class VillageUnitPartsModifier : VillageUnitModifier
{
    /// <summary>
    /// Private copy of the definition, so SetPartZ and other edits never reach the definition
    /// passed in.
    /// </summary>
    private CharacterPartsDefinition part;
    /// <summary>
    /// Instantiated accessory; null until ApplyModification succeeds and again after
    /// ClearModification.
    /// </summary>
    private GameObject goPart;

    public VillageUnitPartsModifier(CharacterPartsDefinition pdef)
    {
        this.part = pdef.Clone();
    }

    public override void Dispose()
    {
        this.part = null;
        base.Dispose();
    }

    public CharacterPartsDefinition Part
    {
        get { return this.part; }
    }

    /// <summary>
    /// Returns early until the prefab exists and the unit has an Fbx, which makes calls before
    /// ApplyModification or after ClearModification harmless.
    /// </summary>
    protected void UpdatePosition(float dt_sec)
    {
        if (Unit == null || Unit.Fbx == null || this.goPart == null)
        {
            return;
        }

        switch (this.part.PositionMode)
        {
            case CharacterPartsDefinition.PositionType.ATTACH:
                // Offset is in model units: x is scaled by 80 and y by 100, giving local
                // coordinates under the attach node.
                goPart.transform.localPosition = new Vector3(this.part.Offset.x * 80, this.part.Offset.y * 100, this.part.Offset.z);
                break;

            case CharacterPartsDefinition.PositionType.REFERENCE:

                if (Unit.CharDefinition != null)
                {
                    Transform referenceNode = Unit.Fbx.GetNode(this.part.ReferenceNode);
                    if (referenceNode == null)
                    {
                        break;
                    }

                    // Starts from the node's world position, then adds offsets scaled by body
                    // size, final scale and facing. For example, Offset.x 0.5, bodyWidth 1,
                    // BodyFinalScale.x 1 and FacedSideInteger -1 give -40 on local x, mirroring
                    // the part for a left-facing unit.
                    this.goPart.transform.position = referenceNode.position;
                    this.goPart.transform.AddLocalX(this.part.Offset.x * 80f * this.Unit.CharDefinition.bodyWidth * Unit.BodyFinalScale.x * Unit.FacedSideInteger);
                    this.goPart.transform.AddLocalY(this.part.Offset.y * 100f * this.Unit.CharDefinition.bodyHeight * Unit.BodyFinalScale.y);
                    this.goPart.transform.SetLocalZ(this.part.Offset.z);

                    // Mirrors the part's own scale with facing so it flips with the body.
                    this.goPart.transform.localScale = new Vector3(this.Unit.BodyFinalScale.x * this.Unit.FacedSideInteger, this.Unit.BodyFinalScale.y, 1.0f);
                }
                else
                {
                    Transform referenceNode = Unit.Fbx.GetNode(this.part.ReferenceNode);
                    if (referenceNode == null)
                    {
                        break;
                    }

                    this.goPart.transform.position = referenceNode.position;
                    this.goPart.transform.AddLocalX(this.part.Offset.x * 80f * Unit.BodyFinalScale.x);
                    this.goPart.transform.AddLocalY(this.part.Offset.y * 100f * Unit.BodyFinalScale.y);
                    this.goPart.transform.SetLocalZ(this.part.Offset.z);

                    this.goPart.transform.localScale = new Vector3(Unit.BodyFinalScale.x * Unit.FacedSideInteger, Unit.BodyFinalScale.y, 1.0f);
                }
                break;
        }
    }

    public override void ApplyModification()
    {
        base.ApplyModification();

        UnityEngine.Object prefab = Resources.Load(string.Format("accessory/{0}", this.part.ResourcePrefab));
        // A missing prefab or a non-GameObject asset leaves goPart null, and the method returns
        // before any event is subscribed.
        this.goPart = prefab == null ? null : UnityEngine.Object.Instantiate(prefab) as GameObject;
        if (this.goPart == null)
        {
            return;
        }

        switch (this.part.PositionMode)
        {
            case CharacterPartsDefinition.PositionType.ATTACH:
                // ATTACH parents the part to the reference node so it follows that node, then
                // resets the local transform.
                goPart.transform.parent = Unit.Fbx.GetNode(this.part.ReferenceNode);
                goPart.transform.Reset();
                goPart.transform.localRotation = Quaternion.Euler(0, 0, 0);
                goPart.transform.SetScaleX(1);
                break;

            case CharacterPartsDefinition.PositionType.REFERENCE:
                // REFERENCE parents to the unit root; the actual placement comes from
                // UpdatePosition on each tick.
                Transform parentTransform = ((Component)this.Unit).transform;
                this.goPart.transform.parent = parentTransform;
                this.goPart.transform.Reset();
                break;
        }

        // Defers the first placement by one frame.
        MuInterval.NextFrameOnceUnique(() => { UpdatePosition(0); }, false);

        if (!string.IsNullOrEmpty(this.part.Texture))
        {
            tk2dSprite sp = goPart.GetComponentInChildren<tk2dSprite>();
            if (sp != null)
            {
                // A sprite name that fails to resolve hides the whole accessory rather than
                // showing a wrong sprite.
                if (!sp.SetSprite(this.part.Texture))
                {
                    goPart.SetActive(false); // not loaded
                }
            }
            else
            {
                Renderer[] rs = goPart.GetComponentsInChildren<Renderer>();
                if (rs.Length > 0)
                {
                    // One new material with the shared parts shader is built and assigned to every
                    // renderer, using the texture loaded from accessory/texture.
                    Material mat = new Material(GetPartsShader());
                    mat.mainTexture = (Resources.Load(string.Format("accessory/texture/{0}", this.part.Texture)) as Texture2D);
                    foreach (Renderer r in rs)
                    {
                        r.material = mat;
                    }
                }
            }
        }

        FBXCharacterController partController = goPart.GetComponentInChildren<FBXCharacterController>();
        if (partController != null)
        {
            // Marks a nested character controller as an accessory.
            partController.IsAccesoryMode = true;
        }

        Unit.Fbx.OnAnimationBegan += FBXCharacter_OnAnimationBegan;
        Unit.OnChangedBodyColor += Unit_OnChangedBodyColor;
    }

    public Shader GetPartsShader()
    {
        return ResourceManager.Shared.GetSharedShader("LoadComplete/FBXDarkPrinter");
    }

    private void Unit_OnChangedBodyColor(VillageUnit u)
    {
        this.UpdateColor(goPart, u.BodyFinalColor);
    }

    protected void UpdateColor(GameObject target, Color c)
    {
        Renderer[] renderers = target.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            Material m = r.material;
            BattleUnit.SetBattleUnitColor(m, c, c);
        }

        tk2dSprite[] sprites = target.GetComponentsInChildren<tk2dSprite>();
        foreach (tk2dSprite s in sprites)
        {
            s.color = c;
        }
    }

    private void FBXCharacter_OnAnimationBegan(string aniname, float speed)
    {
        // Only parts flagged IsAnimationSync replay the body's animations.
        if (part.IsAnimationSync)
        {
            this.PlayPartAnimation(aniname, speed);
        }
    }

    protected void PlayPartAnimation(string ani, float speed)
    {
        if (goPart == null)
        {
            return;
        }

        FBXCharacterController sfbxc = goPart.GetComponentInChildren<FBXCharacterController>();
        if (sfbxc != null)
        {
            return;
        }

        Animation animation = goPart.GetComponentInChildren<Animation>();   // use Legacy animation directly
        if (animation == null)
        {
            return;
        }

        foreach (AnimationState state in animation)
        {
            // Plays the legacy clip whose name matches the body animation, at the same speed; if
            // no clip matches, nothing plays.
            if (state.clip.name == ani)
            {
                state.speed = speed;
                animation.clip = state.clip;
                animation.Play(ani);
            }
        }
    }

    public override void AdvanceTime(float dt_sec)
    {
        base.AdvanceTime(dt_sec);

        // Neither position mode adds work here, and UpdatePosition below runs on every tick for
        // both modes.
        switch (this.part.PositionMode)
        {
            case CharacterPartsDefinition.PositionType.ATTACH:
                // in Unity 4, update done by node link
                break;

            case CharacterPartsDefinition.PositionType.REFERENCE:
                break;
        }

        this.UpdatePosition(dt_sec);
    }

    public override void ClearModification()
    {
        // Fbx may already be gone when the unit is torn down, so the animation handler is removed
        // only when it still exists.
        if (Unit.Fbx != null)
        {
            Unit.Fbx.OnAnimationBegan -= FBXCharacter_OnAnimationBegan;
        }
        Unit.OnChangedBodyColor -= Unit_OnChangedBodyColor;

        UnityEngine.Object.DestroyImmediate(this.goPart);
        this.goPart = null;

        base.ClearModification();
    }

    public void SetPartZ(float z)
    {
        // Changes only the local copy's depth, which UpdatePosition applies on the next tick.
        part.Offset = new Vector3(part.Offset.x, part.Offset.y, z);
    }
}
