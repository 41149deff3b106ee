/*
 * Describes an NPC's name, model, texture, placement and face image, and builds it from a server
 * hashtable. Optional parts are turned into CharacterPartsDefinition objects through that class's
 * Parse method.
 */
using System;
using System.Collections;

public class NpcDefinition : IKeyDefinitionData
{
	private string id;

	private string name;

	private string texture;

	private string fbx;

	private string positionType;

	private float offset;

	private string faceImageResourceName;

	/// <summary>
	/// Stays null when the parts key is missing, is not a list, or holds an empty list. Otherwise
	/// it holds one entry per list element, in list order.
	/// </summary>
	public CharacterPartsDefinition[] parts;

	public string ID
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}

	public string TextureName
	{
		get
		{
			return texture;
		}
		set
		{
			texture = value;
		}
	}

	public string Fbx
	{
		get
		{
			return fbx;
		}
		set
		{
			fbx = value;
		}
	}

	public string PositionType
	{
		get
		{
			return positionType;
		}
		set
		{
			positionType = value;
		}
	}

	public float Offset
	{
		get
		{
			return offset;
		}
		set
		{
			offset = value;
		}
	}

	public string FaceImageResourceName
	{
		get
		{
			return faceImageResourceName;
		}
		set
		{
			faceImageResourceName = value;
		}
	}

	public string GetDefinitionKeyName()
	{
		return id;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public static void ClearDefinition()
	{
	}

	public static NpcDefinition ParseRemote(Hashtable h)
	{
		NpcDefinition npcDefinition = new NpcDefinition();
		IEnumerator enumerator = h.Keys.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				string text = (string)enumerator.Current;
				switch (text)
				{
				case "id":
					npcDefinition.ID = (h[text] as string);
					break;
				case "name":
					// This case and face_tex write the backing fields directly, which matches the
					// setters because they only assign.
					npcDefinition.name = (h[text] as string);
					break;
				case "fbx_id":
					npcDefinition.Fbx = (h[text] as string);
					break;
				case "texture":
					npcDefinition.TextureName = (h[text] as string);
					break;
				case "offset":
					// Must be boxed as a float, or unboxing throws.
					npcDefinition.Offset = (float)h[text];
					break;
				case "position_name":
					npcDefinition.PositionType = (h[text] as string);
					break;
				case "parts":
					// The is check already rules out null, and a value that is not a list skips
					// the branch without error.
					if (h[text] != null && h[text] is ArrayList)
					{
						System.Collections.Generic.List<CharacterPartsDefinition> list = new System.Collections.Generic.List<CharacterPartsDefinition>();
						IEnumerator partEnumerator = (h[text] as ArrayList).GetEnumerator();
						try
						{
							while (partEnumerator.MoveNext())
							{
								// Each element must be a Hashtable; anything else makes this cast
								// throw and aborts the whole parse.
								Hashtable partTable = (Hashtable)partEnumerator.Current;
								list.Add(CharacterPartsDefinition.Parse(partTable));
							}
						}
						finally
						{
							IDisposable disposable;
							if ((disposable = (partEnumerator as IDisposable)) != null)
							{
								disposable.Dispose();
							}
						}
						// An empty list leaves parts null rather than a zero-length array, so
						// readers must check for null.
						if (list.Count > 0)
						{
							npcDefinition.parts = list.ToArray();
						}
					}
					break;
				case "face_tex":
					npcDefinition.faceImageResourceName = (h[text] as string);
					break;
				}
			}
		}
		finally
		{
			IDisposable disposable;
			if ((disposable = (enumerator as IDisposable)) != null)
			{
				disposable.Dispose();
			}
		}
		return npcDefinition;
	}
}
