using UnityEngine;

/// <summary>
/// Tooltip with a hero's story: a title and a long text that streams in, below it. It opens on the
/// given parent and closes on the next release.
/// </summary>
public class StoryDescription : MonoBehaviour
{
	private const float _kSIZE = 434f,
		_kPOS_MARGIN_X = -6f;

	[SerializeField()]
	tk2dTextMesh txtTitle;

	[SerializeField()]
	tk2dTextMesh txtDesc;

	[SerializeField()]
	tk2dSlicedSprite bg;

	[SerializeField()]
	AlphaTextStream _descStream;

	void Update()
	{
		if (Input.GetMouseButtonUp(0) && tk2dUIManager.Instance.InputEnabled)
		{
			gameObject.SetActive(false);
		}

		_descStream.AdvancedTime(Time.deltaTime);
	}

	/// <summary>
	/// Takes texts already localized. The title sits at the top and the story grows downward under
	/// it; the frame is sized to hold both.
	/// </summary>
	public void SetText_NoTextID(string title, string desc, Transform parent)
	{
		gameObject.SetActive(true);

		if (parent != null)
			transform.parent = parent;

		transform.Reset();
		transform.SetLocalZ(-200);
		bg.dimensions = new Vector2(_kSIZE, bg.dimensions.y);
		bg.transform.SetLocalX(_kPOS_MARGIN_X);
		txtDesc.wordWrapWidth = (int)(_kSIZE * 2.8f);

		txtTitle.text = string.IsNullOrEmpty(title) ? string.Empty : title;
		float calHeight = txtTitle.GetEstimatedMeshBoundsForString(txtTitle.text).size.y;

		if (!string.IsNullOrEmpty(desc))
		{
			string text = txtDesc.FormatText(desc);
			txtDesc.text = text;
			txtDesc.renderer.enabled = false;
			txtDesc.transform.SetLocalY(txtTitle.transform.localPosition.y - calHeight - 18f);
			_descStream.transform.localPosition = txtDesc.transform.localPosition;
			_descStream.SetText(text);
			calHeight += 18f + txtDesc.GetEstimatedMeshBoundsForString(text).size.y;
		}
		else
		{
			txtDesc.text = string.Empty;
			_descStream.SetText(string.Empty);
		}

		// 12 units of padding, divided by 3 for the sliced sprite's units.
		bg.dimensions = new Vector2(bg.dimensions.x, Mathf.Abs(calHeight + 12.0f) / 3f);
	}

	/// <summary>
	/// Loads the prefab from Resources and returns its component.
	/// </summary>
	public static StoryDescription New()
	{
		GameObject gameObject = Instantiate( Resources.Load( "UI/Common/StoryDescription" ) ) as GameObject;

		return gameObject.GetComponent<StoryDescription>();
	}
}
