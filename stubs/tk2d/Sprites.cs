// Stand-in for 2D Toolkit's sprites (tk2dBaseSprite and the sprite kinds built on it): each keeps its
// collection, sprite id and name, colour, scale, flip and size; each comes with the MeshRenderer that
// would draw it. Nothing is drawn.
using System;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor
	{
		LowerLeft, LowerCenter, LowerRight,
		MiddleLeft, MiddleCenter, MiddleRight,
		UpperLeft, UpperCenter, UpperRight,
	}

	[SerializeField] private tk2dSpriteCollectionData collection;
	[SerializeField] private int _spriteId;
	[SerializeField] private Color _color = Color.white;
	[SerializeField] private Vector3 _scale = Vector3.one;
	private string _spriteName;

	/// <summary>Raised after the sprite id or collection changes.</summary>
	public event Action<tk2dBaseSprite> SpriteChanged;

	public tk2dSpriteCollectionData Collection
	{
		get { return collection; }
		set { collection = value; Changed(); }
	}

	public int spriteId
	{
		get { return _spriteId; }
		set
		{
			_spriteId = value;
			_spriteName = null;
			Changed();
		}
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; }
	}

	public bool FlipX
	{
		get { return _scale.x < 0; }
		set { if (value != FlipX) _scale.x = -_scale.x; }
	}

	public tk2dSpriteDefinition CurrentSprite
	{
		get { return GetCurrentSpriteDef(); }
	}

	public void SetSprite(int newSpriteId)
	{
		spriteId = newSpriteId;
	}

	public bool SetSprite(string spriteName)
	{
		return SetSprite(collection, spriteName);
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		collection = newCollection;
		spriteId = newSpriteId;
	}

	/// <summary>
	/// The collections here are blank placeholders for missing art, so a name a collection does not
	/// hold yet is added to it; without a collection the name alone is kept and false is returned.
	/// </summary>
	public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
	{
		collection = newCollection;
		_spriteId = collection != null ? collection.GetOrAddSpriteId(spriteName) : -1;
		_spriteName = spriteName;
		Changed();
		return collection != null;
	}

	public int GetSpriteIdByName(string name)
	{
		return collection != null ? collection.GetSpriteIdByName(name) : -1;
	}

	public tk2dSpriteDefinition GetCurrentSpriteDef()
	{
		if (collection != null && _spriteId >= 0 && _spriteId < collection.Count)
			return collection.spriteDefinitions[_spriteId];
		return new tk2dSpriteDefinition { name = _spriteName };
	}

	public bool UsesSpriteCollection(tk2dSpriteCollectionData spriteCollection)
	{
		return collection == spriteCollection;
	}

	/// <summary>Bounds of the sprite in its local space: its definition's size times its scale.</summary>
	public Bounds GetBounds()
	{
		Vector3 size = GetSize();
		return new Bounds(Vector3.zero, new Vector3(size.x * Math.Abs(_scale.x), size.y * Math.Abs(_scale.y), 0));
	}

	public Bounds GetUntrimmedBounds()
	{
		return GetBounds();
	}

	protected virtual Vector3 GetSize()
	{
		tk2dSpriteDefinition def = GetCurrentSpriteDef();
		return new Vector3(def.size.x, def.size.y, 0);
	}

	public virtual void Build()
	{
	}

	private void Changed()
	{
		if (SpriteChanged != null) SpriteChanged(this);
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions;
	public float borderLeft;
	public float borderRight;
	public float borderTop;
	public float borderBottom;

	protected override Vector3 GetSize()
	{
		return new Vector3(dimensions.x, dimensions.y, 0);
	}
}

public class tk2dTiledSprite : tk2dBaseSprite
{
	public Vector2 dimensions;

	protected override Vector3 GetSize()
	{
		return new Vector3(dimensions.x, dimensions.y, 0);
	}
}

public class tk2dClippedSprite : tk2dBaseSprite
{
}

public class tk2dAnimatedSprite : tk2dSprite
{
	public tk2dSpriteAnimation Library;
}
