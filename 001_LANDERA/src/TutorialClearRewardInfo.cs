/*
 * Shows a one-off tutorial balloon. Init blocks UI input, sizes the balloon to the wider of two
 * locale texts and streams the title text. Update then scrolls the scene's scrollable area to
 * target, restores input after a short delay, and closes after a timeout or a click.
 */
using UnityEngine;

public class TutorialClearRewardInfo : MonoBehaviour
{
	public GameObject bg;
	public GameObject face;
	public tk2dTextMesh titleText;
	public tk2dTextMesh descText;
	public AlphaTextStream alphaTextStream;
	public tk2dSlicedSprite balloon;

	public float target;
	private float scollSpeed = 0.1f;
	bool moveToTarget = true;
	bool blockClick = true;

	public float waitForClickTime;
	public float waitTime;
	private float time;

	private float delayTime = 0.1f;
	private float delay = 0.0f;

	public VoidDelegate OnFinish;

	public void Init()
	{
		tk2dUIManager.Instance.InputEnabled = false;
		string title = TextLocaleDefinition.GetCurrentLocaleText("TEXT_EP1CLEAR_TUTO_DESC");
		string desc= TextLocaleDefinition.GetCurrentLocaleText("TEXT_EP1CLEAR_TUTO_DESC2");

		Bounds titleBounds = titleText.GetEstimatedMeshBoundsForString(title);
		Bounds descBounds = descText.GetEstimatedMeshBoundsForString(desc);

		float length = titleBounds.extents.x > descBounds.extents.x ? titleBounds.extents.x : descBounds.extents.x;
		// The width comes from the wider half-extent: 150 gives (300+120)/3 = 140, which places
		// the face at 232 - 210 + 58 = 80.
		balloon.dimensions = new Vector2((length * 2.0f + 120.0f) / 3.0f, 37.0f);
		
		face.SetLocalX(232.0f - balloon.dimensions.x*1.5f + 58.0f);

		titleText.renderer.enabled = false;
		alphaTextStream.SetText(TextLocaleDefinition.GetCurrentLocaleText("TEXT_EP1CLEAR_TUTO_DESC"));
		bg.SetActive(false);
	}

	/// <summary>
	/// OnFinish runs at most once, then the object is hidden and this component removed.
	/// </summary>
	public void Exit()
	{
		if (OnFinish != null)
		{
			OnFinish();
		}
		OnFinish = null;
		gameObject.SetActive(false);
		Destroy(this);
	}

	public void Update()
	{
		if(moveToTarget)
		{
			// The scroll steps 0.1 per frame toward target and snaps to it, ending the scroll
			// phase.
			float val = GameObject.FindObjectOfType<tk2dUIScrollableArea>().Value;
			if(target >= val)
			{
				val += scollSpeed;
				if(val >= target)
				{
					val = target;
					moveToTarget = false;
				}
			}
			else if(target < val)
			{
				val -= scollSpeed;
				if(val <= target)
				{
					val = target;
					moveToTarget = false;
				}
			}

			GameObject.FindObjectOfType<tk2dUIScrollableArea>().Value = val;
		}
		else
		{
			// After 0.1 seconds the background shows and input returns; every frame in this phase
			// returns early.
			if(delayTime > delay)
			{
				delay += Time.deltaTime;
				if(delayTime <= delay)
				{
					bg.SetActive(true);
					tk2dUIManager.Instance.InputEnabled = true;
				}
				return;
			}

			if (blockClick)
			{
				time += Time.deltaTime;
				if (time >= waitForClickTime)
				{
					blockClick = false;
				}
			}
			else
			{
				// time keeps counting from the click-block phase, so a waitTime no larger than
				// waitForClickTime closes on the next frame.
				time += Time.deltaTime;
				if (time >= waitTime)
				{
					Exit();
				}
			}
		}
	}

	public void OnMouseDown()
	{
		if (blockClick)
			return;

		Exit();
	}
}
