using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Around the fights: cutscenes, dialogues, the tutorial, auto-battle, the anti-bot quiz, continues.
/// </summary>
[Collection("game")]
public class StoryTests
{
	readonly Game _game;

	public StoryTests(Game game) { _game = game; }

	/// <summary>Presses the first active item under the root whose click sends the method, as a player taps it.</summary>
	static void Press(Component root, string method)
	{
		foreach (tk2dUIItem item in root.GetComponentsInChildren<tk2dUIItem>())
			if (item.gameObject.activeInHierarchy && item.SendMessageOnClickMethodName == method && item.SimulateClick()) return;
		Assert.Fail("no item of " + root.name + " sends " + method);
	}

	static PopupType Top { get { return PopupUIManager.Shared.GetTopActivePopupType(); } }

	/// <summary>The cutscenes the player has seen, as the client keeps them (to put them back after a test).</summary>
	static List<string> Seen
	{
		get { return new List<string>((List<string>)typeof(PlayerCutsceneData).GetField("_IDs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)); }
		set { PlayerCutsceneData.ParseRemote(new ArrayList(value)); }
	}

	/// <summary>Taps the dialogue on top until it closes; returns the lines it showed.</summary>
	static List<string> TapThrough(DialogueManager dm)
	{
		List<string> lines = new List<string>();
		DialogueTalkBox box = dm.GetComponentInChildren<DialogueTalkBox>();
		for (int taps = 0; taps < 20 && dm != null && dm.gameObject.activeInHierarchy; taps++)
		{
			if (lines.Count == 0 || lines[lines.Count - 1] != box.Content) lines.Add(box.Content);
			Press(dm, "NextHandler");
			EngineHost.Run(2);
		}
		Assert.False(dm != null && dm.gameObject.activeInHierarchy, "the dialogue does not end");
		return lines;
	}

	[Fact]
	public void Shop_keeper_tells_of_the_war_on_taps_then_the_shop_opens()
	{
		Game.ToLobby();
		List<string> seen = Seen;
		try
		{
			// A player who has seen the war begin (SQ_82) and not yet the shop keeper's word on it.
			PlayerCutsceneData.Add("SQ_82");
			Press(LobbyUIManager.Shared, "tk2dEvent_Shop");
			Assert.True(Game.RunUntil(() => Top == PopupType.Dialogue, 60));
			DialogueManager dm = PopupUIManager.Shared.PopupPool[PopupType.Dialogue].GetComponent<DialogueManager>();

			Assert.Equal(new[] { "War has come to the kingdom, and my shelves are half empty.", "Still, what I have is yours to buy. Take care out there.", "Thank you. Let me see what you have." }, TapThrough(dm));
			Assert.True(Game.RunUntil(() => Top == PopupType.Shop, 300));
			Assert.True(PlayerCutsceneData.Contains("EP6_NPC_SHOP_WAR"));
		}
		finally
		{
			Seen = seen;
			PopupUIManager.Shared.AllExitPopup();
			Game.RunUntil(() => !PopupUIManager.Shared.HasActivePopup && tk2dUIManager.Instance.InputEnabled, 300);
		}
	}
}
