/*
 * Hosts one Dialogue inside a popup, creating a wide-mode one at the origin when none is assigned.
 * The play methods wrap the caller's callback so that the popup exits before the callback runs.
 */
using UnityEngine;

public class DialogueManager : Popup
{
	[SerializeField] private Dialogue _dialogue;
	public VoidDelegate onExit;
	
	private void Awake()
	{
		if (_dialogue == null)
		{
			_dialogue = Dialogue.Create(transform);
			_dialogue.SetWideMode(true);
			_dialogue.transform.localPosition = new Vector3(0f, 0f, 0f);
		}
	}
	
	private void OnFinished()
	{
		_dialogue.OnFinished();
	}
	
	public void PlayWithMenues(DialogueData data, string type, VoidDelegate onFinished)
	{
		_dialogue.PlayWithMenues(data, type, () =>
		{
			Exit();
			if (onFinished != null)
				onFinished();
		});
	}
	
	public void Play(string key, VoidDelegate onFinished)
	{
		_dialogue.Play(DialogueData.GetValue(key),
		               () =>
		               {
			Exit();
			if (onFinished != null)
				onFinished();
		});
	}
	
	public void SetBookMark(string text)
	{
		_dialogue.SetBookMark(text);
	}
	
	public void SetTitle(string textId)
	{
		_dialogue.SetTitle(textId);
	}
	
	public override void Init()
	{
		_dialogue.Init();
	}
	
	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
		if (onExit != null)
			onExit();
	}
	
	/// <summary>
	/// The finish callback runs only when the menu has rows. Units are removed, and the popup is
	/// popped with false passed instead of true.
	/// </summary>
	public void Exit_DontDestroy()
	{
		if (_dialogue.HasMenu)
			OnFinished();
		_dialogue.RemoveAllUnits();
		PopupUIManager.Shared.ListPop(this, false);
	}
}
