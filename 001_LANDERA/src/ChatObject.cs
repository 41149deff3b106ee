/*
 * Builds one chat line as a GameObject. The prefix and each sentence segment instantiate the
 * prefab "UI/Chat/<segment type>", are set from their definition, and are laid left to right with
 * a 6-unit gap. Build wraps onto new lines when lineWidth is exceeded, stacks earlier lines
 * upward, and sums their heights into height. BuildForPreview keeps everything on one line and
 * strips newlines. _objList gathers the segments so their colliders can be toggled together.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChatObject : MonoBehaviour
{
	private const float _kMARGIN = 5.0f;

	public List<ChatObject_Base>	_objList = new List<ChatObject_Base>();

	public float height { get; set; }
	
	public float GetHeight()
	{
		return height;
	}
	
	public void SetActiveCollider(bool isOn)
	{
		foreach (ChatObject_Base m in _objList)
		{
			if(m.GetComponent<BoxCollider>() != null)
			{
				m.GetComponent<BoxCollider>().enabled = isOn;
			}
		}
	}
	
	/// <summary>
	/// Duplicates are not listed twice, but reparenting happens either way.
	/// </summary>
	private void AddObject(ChatObject_Base obj)
	{
		if (_objList.Contains(obj) == false)
		{
			_objList.Add(obj);
		}

		obj.transform.parent = transform;
	}


	/// <summary>
	/// A lineWidth of 0 or less disables wrapping.
	/// </summary>
	public static ChatObject Build(ChatDefinition def, float lineWidth = 0)
	{
		float	prevX = 0;
		
		GameObject go = new GameObject("ChatObejct");
		ChatObject chatObject = go.AddComponent<ChatObject>();

		float	margin = 6;
		float lineHeight = 0;
		int lineIndex = 0;
		
		chatObject.height = 0;
		
		ChatObject_Base prefixObj = Build_Prefix(def);
		if (null != prefixObj)
		{
			chatObject.AddObject(prefixObj);
			
			prefixObj.LineIndex = 0;
			prefixObj.transform.localPosition = new Vector3(prevX, 0, -1f);
			prevX += prefixObj.GetWidth() + margin;
			
			// Line height is the tallest segment plus 5.
			lineHeight = prefixObj.GetHeight() + _kMARGIN;
		}
		
		foreach (ChatSegmentDefinition item in def.Sentence)
		{
			GameObject segmentObj = Instantiate(Resources.Load(string.Format("UI/Chat/{0}", item.Type.ToString()))) as GameObject;
			
			ChatObject_Base cObj = segmentObj.GetComponent<ChatObject_Base>();
			cObj.Set(item);

			// Example: lineWidth 300, prevX 250, segment width 60 gives 250+6+60=316, which
			// exceeds 300, so the segment starts a new line at x 0.
			if (lineWidth > 0 && lineWidth < prevX + margin + cObj.GetWidth())
			{
				// lineHeight is never reset, so each line adds the tallest height seen on any line
				// so far.
				chatObject.height += lineHeight;
				// On the first wrap nothing moves. Later wraps lift all earlier lines by
				// lineHeight, keeping the newest line at y 0.
				if (lineIndex > 0)
				{
					foreach (ChatObject_Base obj in chatObject._objList)
					{
						if (obj.LineIndex < lineIndex)
						{
							obj.transform.AddLocalY(lineHeight);
						}
					}
				}
				
				++lineIndex;
				cObj.transform.localPosition = new Vector3(0, 0, -1f);
				prevX = cObj.GetWidth();
			}
			else
			{
				cObj.transform.localPosition = new Vector3(prevX, 0, -1f);
				prevX += margin + cObj.GetWidth();
			}
			
			cObj.LineIndex = lineIndex;
			
			chatObject.AddObject(cObj);

			if (cObj.GetHeight() + _kMARGIN > lineHeight)
			{
				lineHeight = cObj.GetHeight() + _kMARGIN;
			}
		}
		
		if (lineIndex > 0)
		{
			foreach (ChatObject_Base obj in chatObject._objList)
			{
				if (obj.LineIndex < lineIndex)
				{
					obj.transform.AddLocalY(lineHeight);
				}
			}
		}
		
		chatObject.height += lineHeight;
		
		return chatObject;
	}

	public static ChatObject BuildForPreview(ChatDefinition def)
	{
		float prevX			= 0;
		
		GameObject go = new GameObject("ChatObejct");
		ChatObject chatObject = go.AddComponent<ChatObject>();
		
		float margin = 6;

		chatObject.height = 0;
		
		ChatObject_Base prefixObj = Build_Prefix(def);

		if (null != prefixObj)
		{
			chatObject.AddObject(prefixObj);
			
			prefixObj.LineIndex = 0;
			prefixObj.transform.localPosition = new Vector3(prevX, 0, -1f);
			prevX += prefixObj.GetWidth() + margin;
		}
		
		foreach (ChatSegmentDefinition item in def.Sentence)
		{
			GameObject segmentObj = Instantiate(Resources.Load(string.Format("UI/Chat/{0}", item.Type.ToString()))) as GameObject;
			
			ChatObject_Base cObj = segmentObj.GetComponent<ChatObject_Base>();

			// Splitting and rejoining removes newlines, for example "a\nb" becomes "ab". The
			// definition's Content is changed in place.
			if (item.Content.Contains("\n"))
			{
				string replacedContent = string.Empty;

				foreach (string text in item.Content.Split('\n'))
				{
					replacedContent += text;
				}
                
				item.Content = replacedContent;
			}

			cObj.Set(item);

			cObj.transform.localPosition = new Vector3(prevX, 0, -1f);
			prevX += margin + cObj.GetWidth();

			chatObject.AddObject(cObj);
		}

		return chatObject;
	}
	
	private static ChatObject_Base Build_Prefix(ChatDefinition def)
	{
		ChatSegmentDefinition prefix = def.GetPrefixSegment();
		if(prefix != null)
		{
			GameObject prefixObj = Instantiate(Resources.Load(string.Format("UI/Chat/{0}", prefix.Type.ToString()))) as GameObject;
			ChatObject_Base cObj = prefixObj.GetComponent<ChatObject_Base>();
			cObj.Set(prefix);
			return cObj;
		}
		return null;
	}
}
