using UnityEngine;

/// <summary>
/// A row of grade stars: SetStar shows the first `grade` star objects, kSTAR_INTERVAL apart. Left
/// puts the first star at x 0 and grows right, Right puts the last star at x 0 and grows left,
/// Center centres the row on 0.
/// </summary>
public class StarSetting : MonoBehaviour
{
	public enum Anchor
	{
		Left,
		Center,
		Right,
	}

	public float kSTAR_INTERVAL = 20f;

	[SerializeField] GameObject[] _stars = new GameObject[0];

	int _count = 0;

	/// <summary>
	/// Width of the shown row, one interval per star.
	/// </summary>
	public float Size
	{
		get { return _count * kSTAR_INTERVAL; }
	}

	public float Length()
	{
		return Size;
	}

	public void SetStar(int grade, Anchor anchor = Anchor.Center)
	{
		_count = Mathf.Clamp(grade, 0, _stars.Length);
		for (int i = 0; i < _stars.Length; i++) {
			if (_stars[i] == null) {
				continue;
			}
			bool shown = i < _count;
			_stars[i].SetActive(shown);
			if (shown) {
				_stars[i].SetLocalX(StarX(i, anchor));
			}
		}
	}

	float StarX(int index, Anchor anchor)
	{
		switch (anchor) {
		case Anchor.Left:
			return index * kSTAR_INTERVAL;
		case Anchor.Right:
			return (index - (_count - 1)) * kSTAR_INTERVAL;
		default:
			return (index - (_count - 1) * 0.5f) * kSTAR_INTERVAL;
		}
	}
}
