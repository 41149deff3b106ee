// Stand-in for 2D Toolkit's sprite collections (tk2dSpriteCollectionData and the asset holding it, the
// sprite definitions, tk2dSpriteFromTexture and tk2dStaticSpriteBatcher): they keep their sprite
// names, regions, textures and materials; nothing is packed or drawn.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
	public enum FlipMode
	{
		None,
		Tk2d,
	}

	public string name;
	public FlipMode flipped;
	/// <summary>Texture coordinates of the corners: lower left, lower right, upper left, upper right.</summary>
	public Vector2[] uvs = new Vector2[4];
	internal Vector2 size;
}

public class tk2dSpriteCollectionSize
{
	public float pixelsPerMeter = 1;

	public static tk2dSpriteCollectionSize PixelsPerMeter(float pixelsPerMeter)
	{
		return new tk2dSpriteCollectionSize { pixelsPerMeter = pixelsPerMeter };
	}
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public string spriteCollectionName;
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
	public Material[] materials = new Material[0];
	public Texture[] textures = new Texture[0];

	public int Count
	{
		get { return spriteDefinitions.Length; }
	}

	public int GetSpriteIdByName(string name)
	{
		for (int i = 0; i < spriteDefinitions.Length; i++)
		{
			if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name) return i;
		}
		return -1;
	}

	internal int GetOrAddSpriteId(string name)
	{
		int id = GetSpriteIdByName(name);
		if (id >= 0) return id;
		var defs = new List<tk2dSpriteDefinition>(spriteDefinitions);
		defs.Add(new tk2dSpriteDefinition { name = name });
		spriteDefinitions = defs.ToArray();
		return spriteDefinitions.Length - 1;
	}

	/// <summary>
	/// A new collection object whose sprites are the given regions (pixels, origin at the top left)
	/// of one texture; the anchors only place the drawn mesh, so they are not kept.
	/// </summary>
	public static tk2dSpriteCollectionData CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, string[] names, Rect[] regions, Vector2[] anchors)
	{
		var go = new GameObject("SpriteCollection");
		var data = go.AddComponent<tk2dSpriteCollectionData>();
		data.spriteCollectionName = texture != null ? texture.name : null;
		data.textures = new Texture[] { texture };
		data.materials = new Material[1];
		float w = texture != null && texture.width > 0 ? texture.width : 1;
		float h = texture != null && texture.height > 0 ? texture.height : 1;
		float ppm = size != null && size.pixelsPerMeter > 0 ? size.pixelsPerMeter : 1;
		data.spriteDefinitions = new tk2dSpriteDefinition[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			Rect r = regions[i];
			float u0 = r.x / w, u1 = (r.x + r.width) / w;
			float v0 = 1 - (r.y + r.height) / h, v1 = 1 - r.y / h;
			data.spriteDefinitions[i] = new tk2dSpriteDefinition
			{
				name = names[i],
				uvs = new Vector2[] { new Vector2(u0, v0), new Vector2(u1, v0), new Vector2(u0, v1), new Vector2(u1, v1) },
				size = new Vector2(r.width / ppm, r.height / ppm),
			};
		}
		return data;
	}
}

public class tk2dSpriteCollection : MonoBehaviour
{
	public tk2dSpriteCollectionData spriteCollection;
}

/// <summary>Builds a one-sprite collection (its sprite named "unnamed") from a texture for the sprite on the same object.</summary>
[RequireComponent(typeof(tk2dSprite))]
public class tk2dSpriteFromTexture : MonoBehaviour
{
	public Texture texture;
	public tk2dSpriteCollectionSize spriteCollectionSize = new tk2dSpriteCollectionSize();
	public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;
	private tk2dSpriteCollectionData spriteCollection;

	public tk2dSpriteCollectionData SpriteCollection
	{
		get { return spriteCollection; }
	}

	public void Create(tk2dSpriteCollectionSize spriteCollectionSize, Texture texture, tk2dBaseSprite.Anchor anchor)
	{
		this.spriteCollectionSize = spriteCollectionSize;
		this.texture = texture;
		this.anchor = anchor;
		ForceBuild();
	}

	public void ForceBuild()
	{
		DestroyCollection();
		if (texture == null) return;
		spriteCollection = tk2dSpriteCollectionData.CreateFromTexture(texture, spriteCollectionSize,
			new string[] { "unnamed" }, new Rect[] { new Rect(0, 0, texture.width, texture.height) }, new Vector2[1]);
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null) sprite.SetSprite(spriteCollection, 0);
	}

	public void Clear()
	{
		texture = null;
		DestroyCollection();
	}

	private void DestroyCollection()
	{
		if (spriteCollection == null) return;
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null && sprite.Collection == spriteCollection) sprite.Collection = null;
		Destroy(spriteCollection.gameObject);
		spriteCollection = null;
	}
}

public class tk2dBatchedSprite
{
	public string name;
	public Vector3 position;
	public string FormattedText;
}

/// <summary>Keeps the sprites and texts it batches; Build has no mesh to rebuild.</summary>
public class tk2dStaticSpriteBatcher : MonoBehaviour
{
	public tk2dBatchedSprite[] batchedSprites = new tk2dBatchedSprite[0];
	public void Build()
	{
	}
}
