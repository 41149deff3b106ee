/*
 * Drives the single tk2dSprite of one portrait part. SetPart takes a texture name and derives a
 * collection name from its second underscore-separated segment, keeping it only if it is one of
 * the listed portrait names. It loads the matching sprite collection from Resources, fetching and
 * binding the texture if the collection's first texture slot is empty, then picks the sprite and
 * moves the part to its position. Release empties that texture slot and unloads the texture, so a
 * later SetPart for the same collection loads it again.
 */
using System;
using UnityEngine;

using LANDERA;
using Debug = UnityEngine.Debug;
using Resources = UnityEngine.Resources;
[RequireComponent(typeof(tk2dSprite))]
public class PortraitPart : MonoBehaviour
{
    tk2dSprite _part;

    /// <summary>
    /// Lazily cached so the GetComponent lookup runs only on first access; RequireComponent
    /// guarantees the sprite exists.
    /// </summary>
    public tk2dSprite Part { get { if (_part == null) _part = GetComponent<tk2dSprite>(); return _part; } }

    public Color Color { set { Part.color = value; } }

    /// <summary>
    /// The collection loaded by the last SetPart call, which lets a repeat within the same
    /// collection skip reloading.
    /// </summary>
    private string SPCollectionName { get; set; }

    enum EPORTRAIT_NAMES
    {
        DARKSISDOG, SISDOG, SISFOREST, SISANUT, SISKRAKEN, SISDRAGON,
        SILUNIS, REDNAS, LEON, GON, BRIGIT, CHOCOLAT, HELLED, FUGUS, POPO, SOLTAR, ARCHON, DIONE, NEMESIS, DART, MARIA, SIGRUNA, DORO, CELINE, ROLLAND, KANO, ROCHEFORT, TERESA, DEMONA, MELISSA, PANDORA, MANACAR, DYKE, DYKEDEMON, CRONOS,
        YURIA, YURIADARK, YURIADARKPAIN,
        ALEXANDER, DEMETER, HANZO, JOANOFARC, KRIEMHILD, VIVIAN, YEOWOODONG, SECRETHINT, FRUITHINT,
        NIGHTINGALE, R0, BENJAMIN, HYANG, SPAINY, REPORTER, CHP, DARTMAX,
        DOROMAX, ELP, INO, KYK, LEONMAX, MAY, RAM, SIGRUNAMAX, SOL,
        ARITA, BEA, LEE, MEW, SIEGFRIED, VESPER, ATLANTA, HECTOR, SUSANOO, THOR, MAX
    }
    public void SetPart(string textureName, Vector3 localPos)
    {
        string collectionName = GetCollectionName(textureName);
        // Same collection as the previous call, so only the sprite name changes.
        if (SPCollectionName == collectionName)
        {
            Part.SetSprite(textureName);
        }
        else
        {
            SPCollectionName = collectionName;
            tk2dSpriteCollectionData _collection = Resources.Load<tk2dSpriteCollectionData>(string.Format("UI/Portrait/{0}", SPCollectionName));
            if (_collection == null)
            {
                if (Config.IsDebug) Debug.LogError(string.Format("{0} > {1} null!", textureName, collectionName));
                return;
            }

            // An empty first texture slot means the texture is not bound, for example after
            // Release cleared it.
            if (_collection.textures[0] == null)
            {
                var request = LANDERA.Resources.Load(string.Format("{0}/{1}", UBundleManager.EJOB.Portrait, SPCollectionName));
                if (request != null)
                {
                    // The texture is written both to the material and to the collection's texture
                    // list; Release checks the list and clears both.
                    _collection.materials[0].mainTexture = request as Texture2D;
                    _collection.textures[0] = request as Texture2D;
                }
                else if (Config.IsDebug) Debug.LogWarning(string.Format("{0}.png", SPCollectionName));
            }

            Part.SetSprite(_collection, textureName);
        }

        // Reached only when the collection loaded, so a failed load also leaves the position
        // unchanged.
        transform.localPosition = localPos;
    }

    public void Release()
    {
        // Testing _part rather than Part avoids a GetComponent call when the sprite was never
        // used.
        if (_part != null
            && _part.Collection != null
            && Part.Collection.textures[0] != null)
        {
            Texture main = Part.Collection.textures[0];
            // The collection is a loaded asset that other sprites may share, so clearing its slots
            // affects every sprite drawing from it until SetPart rebinds the texture.
            Part.Collection.textures[0] = null;
            Part.Collection.materials[0].mainTexture = null;

            Resources.UnloadAsset(main);
        }
    }

    public static PortraitPart New(Transform parent)
    {
        GameObject asset = Instantiate(Resources.Load("UI/Portrait/PortraitPart")) as GameObject;
        PortraitPart part = asset.GetComponent<PortraitPart>();
        part.Part.transform.parent = parent;
        // Vector2.one converts to a Vector3 with z equal to 0, so the part's own z scale is zero.
        part.Part.transform.localScale = Vector2.one;

        return part;
    }

    /// <summary>
    /// Worked example: "p_Leon_01" becomes "P_LEON_01"; the first underscore is at 1, leaving
    /// "LEON_01"; the second is at 4, giving "LEON", which is an enum name and is returned.
    /// "P_LEON" fails because there is no second underscore, and "_LEON_01" fails because the first
    /// underscore sits at index 0.
    /// </summary>
    string GetCollectionName(string textureName)
    {
        // Upper-casing is needed because Enum.IsDefined matches names case-sensitively and every
        // enum name is upper case.
        string upPortraitName = textureName.ToUpper();
        int firstUnderlineIdx = upPortraitName.IndexOf('_');
        if (firstUnderlineIdx <= 0)
        {
            Debug.LogError("not contains under line");
            return string.Empty;
        }
        if (firstUnderlineIdx + 1 >= upPortraitName.Length)
        {
            Debug.LogError("invalid format");
            return string.Empty;
        }
        string targetPortraitName = upPortraitName.Substring(firstUnderlineIdx + 1);

        int secondUnderlineIdx = targetPortraitName.IndexOf('_');
        if (secondUnderlineIdx <= 0)
        {
            Debug.LogError("invalid format");
            return string.Empty;
        }

        string typePortraitName = targetPortraitName.Substring(0, secondUnderlineIdx);

        if (Enum.IsDefined(typeof(EPORTRAIT_NAMES), typePortraitName))
            return typePortraitName;
        else
            return string.Empty;
    }
}
