/*
 * Makes a blinking text cursor: a coroutine alternates the attached tk2dTextMesh between Text and
 * Text followed by '|' every 0.3 seconds until Off stops it.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(tk2dTextMesh))]
public class ChatCursor : MonoBehaviour
{
	private tk2dTextMesh _cursor;
	private Transform _trans;

	public string Text;

	void Awake()
	{
		_cursor = GetComponent<tk2dTextMesh>();
		_trans = transform;
	}

	public Vector3 Position
	{
		// Sets the world position, pushed 0.1 along forward so the cursor sits slightly behind the
		// given point.
		set { _trans.position = value + Vector3.forward * 0.1f; }
	}

	public void On(Vector3 position)
	{
		StartCoroutine("Co_Cursor");
	}
	public void Off()
	{
		StopCoroutine("Co_Cursor");
	}

	IEnumerator Co_Cursor()
	{
		bool isOn = true;
		while (true)
		{
			if (isOn == true)
			{
				// Text is read on each toggle, so edits to it show up within one blink.
				_cursor.text = Text + '|';
			}
			else
			{
				_cursor.text = Text;
			}

			isOn = !isOn;
			yield return new WaitForSeconds(0.3f);
		}
	}
}
