/*
 * Shows a "+N" experience label with an icon that fade and move in, either at once or after a
 * delay. Awake hides the tweened objects, Init writes the number, and Play either starts the
 * tweens right away or waits delay seconds in Co_Delay first.
 */
using System.Collections;
using UnityEngine;

public class ExpUpEffect : MonoBehaviour
{
	public float delay;

	[SerializeField] private tk2dTextMesh _text;
	[SerializeField] private Transform _trIcon;
	[SerializeField] private Transform _trText;
	[SerializeField] private TweenAlpha _taIcon;
	[SerializeField] private TweenAlpha _taText;
	[SerializeField] private TweenPosition _tpAnchor;

	void Awake()
	{
		_taIcon.gameObject.SetActive(false);
		_taText.gameObject.SetActive(false);
		_tpAnchor.gameObject.SetActive(false);
	}

	public void Init(int exp)
	{
		_text.text = string.Format("+{0}", exp);
	}

	public void Play()
	{
		if (delay <= 0.0f)
		{
			_taIcon.gameObject.SetActive(true);
			_taText.gameObject.SetActive(true);
			_tpAnchor.gameObject.SetActive(true);

			_text.Commit();

			// Commit runs first, so the renderer bounds match the new text. Half the text width is
			// then taken from 27; for example, a label 10 units wide puts the text and icon at x =
			// 22.
			var x = 27.0f - _text.renderer.bounds.extents.x;
			_trText.SetLocalX(x);
			_trIcon.SetLocalX(x);
			
			_taIcon.PlayForward();
			_taText.PlayForward();

			_tpAnchor.PlayForward();
		}
		else
		{
			StartCoroutine(Co_Delay());
		}
	}

	private IEnumerator Co_Delay()
	{
		var delta = 0.0f;
		while (delta < delay)
		{
			// Time is added up per frame, so the effect starts on the first frame where the total
			// reaches delay.
			delta += Time.smoothDeltaTime;
			yield return null;
		}
		
		_taIcon.gameObject.SetActive(true);
		_taText.gameObject.SetActive(true);
		_tpAnchor.gameObject.SetActive(true);

		_text.Commit();

		var x = 27.0f - _text.renderer.bounds.extents.x;
		_trText.SetLocalX(x);
		_trIcon.SetLocalX(x);
		
		_taIcon.PlayForward();
		_taText.PlayForward();

		_tpAnchor.PlayForward();
	}
	
}
