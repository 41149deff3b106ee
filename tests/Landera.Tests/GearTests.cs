using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Heroes and gear reached from the lobby: party presets, hero training, grade-up and selling, weapons,
/// rings, costumes, collections and the hero board, each pressed through its views' items.
/// </summary>
[Collection("game")]
public class GearTests : System.IDisposable
{
	readonly Game _game;

	public GearTests(Game game) { _game = game; }

	public void Dispose()
	{
		if (PopupUIManager.Shared == null) return;
		PopupUIManager.Shared.AllExitPopup();
		Game.RunUntil(() => !PopupUIManager.Shared.HasActivePopup && tk2dUIManager.Instance.InputEnabled, 300);
	}

	/// <summary>
	/// Presses the shown item that sends that click message (or the toggle that sends that toggle message)
	/// to the target; false when no such item is shown or it takes no input.
	/// </summary>
	public static bool Press(Component target, string method)
	{
		tk2dUIItem item = Object.FindObjectsOfType<tk2dUIItem>().FirstOrDefault(i => i.gameObject.activeInHierarchy && i.sendMessageTarget == target.gameObject && i.SendMessageOnClickMethodName == method);
		if (item == null)
		{
			tk2dUIToggleButton toggle = Object.FindObjectsOfType<tk2dUIToggleButton>().FirstOrDefault(t => t.gameObject.activeInHierarchy && t.SendMessageTarget == target.gameObject && t.SendMessageOnToggleMethodName == method && t.uiItem != null);
			if (toggle == null) return false;
			item = toggle.uiItem;
		}
		return item.SimulateClick();
	}
}
