/*
 * Builds one VillageUnit from inspector-set model, texture, shader and weapon names when the
 * object starts. It advances the unit's time every frame and disposes it when the object is
 * destroyed.
 */
using UnityEngine;

public class LobbyNPC : MonoBehaviour
{
    [SerializeField] string fbxName;
    [SerializeField] string textureName;
    [SerializeField] string weaponTextureName;
    [SerializeField] tk2dUIButton_UnitColor btn;
    [SerializeField] string shaderName;

    VillageUnit unit;
    public VillageUnit Unit { get { return unit; } }

    void Start()
    {
        // NPC@ is tested first because any name containing it also contains PC@. For example,
        // NPC@CHICKEN becomes NPC/NPC@CHICKEN, and PC@HERO becomes PC/PC@HERO.
        if (fbxName.Contains("NPC@"))
            fbxName = "NPC/" + fbxName;
        else if (fbxName.Contains("PC@"))
            fbxName = "PC/" + fbxName;
        unit = VillageUnit.New(fbxName, "NPC/" + textureName, null, null, transform, Vector3.zero, textureName);
        
        if (!string.IsNullOrEmpty(shaderName))
            unit.Fbx.sharedMaterial.shader = Shader.Find(shaderName);

        // The button is optional; when it is assigned, it receives a reference to this unit.
        if (btn != null) btn.unit = unit;
        if (!string.IsNullOrEmpty(weaponTextureName))
        {
            unit.SetWeapon("CAT_STAFF", weaponTextureName);
        }
    }

    void Update()
    {
        if (unit != null)
            unit.AdvanceTime(Time.deltaTime);
    }

    void OnDestroy()
    {
        if (unit != null)
        {
            unit.Dispose();
        }
    }

}
