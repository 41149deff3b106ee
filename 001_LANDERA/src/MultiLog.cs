/*
 * On-screen debug log of recent multiplayer lines. Inst loads the prefab from Resources on first
 * use and keeps it across scenes. Each frame the component places itself near the main camera's
 * top-left. Title puts a header first, and Add appends a line and rebuilds the shown text.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiLog : MonoBehaviour 
{
	private const int _kMaxLineCount = 10;

	[SerializeField]
	private tk2dTextMesh _text;

	private static MultiLog _inst;
	private int _lineCount = 0;
	private List<string> _list = new List<string>();

	public static MultiLog Inst
	{
		get {
			if (_inst == null)
			{
				GameObject go = Instantiate(Resources.Load("UI/Multi/MultiLog")) as GameObject;
				_inst = go.GetComponent<MultiLog>();
				DontDestroyOnLoad(_inst.gameObject);
			}
			return _inst;
		}
	}

	void Update()
	{
		SetPosition();
	}
	
	private void SetPosition()
	{
		float hor = 480; 
		float ver = 320;
		// 320 divided by 1.5 is about 213.3, so the log sits 480 units left of and about 213 units
		// above the camera, 300 units past its near plane.
		ver /= 3 / 2f;

		if (Camera.main != null)
		{
			transform.SetLocalZ(Camera.main.transform.position.z + Camera.main.nearClipPlane + 300);
			transform.SetLocalX(Camera.main.transform.position.x - hor);
			transform.SetLocalY(Camera.main.transform.position.y + ver);
		}
	}

	private bool OnTitle { get; set; }

	/// <summary>
	/// Title changes only the list; the shown text is rebuilt on the next Add.
	/// </summary>
	public void Title(string title)		// overFlow하면 제목은 살리고 나머지를 지움
	{
		OnTitle = true;
		_list.Insert(0, string.Format("[ {0} ]", title));
		
		while(_list.Count > _kMaxLineCount)
		{ 
			_list.RemoveAt(_list.Count - 1); 
		}
	}

	public void Add(string str)
	{
		if (_list.Count > _kMaxLineCount)
		{
			int idx = OnTitle ? 1 : 0;
			_list.RemoveAt(idx);
		}

		_list.Add(str);

		string t = string.Empty;
		foreach (string line in _list)
		{
			t += string.Format(" > {0}\n", line);
		}

		_text.text = t;
		_text.Commit();
	}
}
