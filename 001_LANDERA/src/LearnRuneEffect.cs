/*
 * Popup that plays two particle systems and polls each frame until neither is playing. It then
 * stops both, calls OnFinish and removes itself from the popup manager.
 */
using UnityEngine;
using System.Collections;

public class LearnRuneEffect : Popup
{
	[SerializeField] private ParticleSystem _effect1;
	[SerializeField] private ParticleSystem _effect2;
	private VoidDelegate _onFinish = null;

	public override void Init()
	{
	}

	public override void Exit()
	{
		// OnFinish is cleared after the call, so a repeated Exit does not run the callback twice.
		if (OnFinish != null)
		{
			OnFinish();
		}
		OnFinish = null;

		PopupUIManager.Shared.ListPop(this);
	}

	public VoidDelegate OnFinish
	{
		// Callers can set the callback but not read it.
		private get { return _onFinish; }
		set { _onFinish = value; }
	}

	public void Play()
	{
		_effect1.Play();
		_effect2.Play();
		StartCoroutine(Co_Play());
	}

	IEnumerator Co_Play()
	{
		while (_effect1.isPlaying || _effect2.isPlaying)
		{
			yield return null;
		}
		Stop();
	}

	void Stop()
	{
		_effect1.Stop();
		_effect2.Stop();
		Exit();
	}
}
