/*
 * Describes a group of dialogue categories for one sister, read from a remote row, and decides
 * which groups and categories the player may see. ParseRemote fills the fields from a Hashtable.
 * GetAvailableList gathers one sister's groups from LocalDatabase, orders them by Priority, and
 * keeps those whose goal stage the player has cleared. For a chosen group, GetAvailableGroupList
 * turns its Group keys into unlocked DialogueCategoryData entries. GetDefultDialogue supplies the
 * sister's fallback dialogue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SisterDialogueGroupData : IKeyDefinitionData
{
	public string Id { get; private set; }

	public string Title { get; private set; }

	public string GoalStageId { get; private set; }

	public string SisterId { get; private set; }

	public string DialogueId { get; private set; }

	public int Priority { get; private set; }

	/// <summary>
	/// Category keys in source order; ParseRemote skips duplicates, so each key appears at most
	/// once.
	/// </summary>
	public List<string> Group { get; private set; }

	/// <summary>
	/// Private, so instances come only from ParseRemote, and Group starts as an empty list rather
	/// than null.
	/// </summary>
	private SisterDialogueGroupData()
	{
		Group = new List<string>();
	}

	public string GetDefinitionKeyName()
	{
		return Id;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	/// <summary>
	/// Maps the sister id to a fixed default-dialogue key in LocalDatabase; an unrecognised or null
	/// SisterId falls to default and returns null.
	/// </summary>
	public DialogueData GetDefultDialogue()
	{
		string sisterId = SisterId;
		switch (sisterId)
		{
		case "SIS_DOG":
			return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_SISDOG_DEFAULT_GROUP");
		case "SIS_FOREST":
			return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_SISFOREST_DEFAULT_GROUP");
		case "SIS_DESERT":
			return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_SISDESERT_DEFAULT_GROUP");
		case "SIS_SEA":
			return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_SISKRAKEN_DEFAULT_GROUP");
		case "SIS_VOLCANO":
			return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_SISDRAGON_DEFAULT_GROUP");
		case "SIS_WINTER":
			return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_DIONE_DEFAULT_GROUP");
		case "SIS_CHRONOS":
			return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_CHRONOS_DEFAULT_GROUP");
		default:
			return null;
		}
	}

	/// <summary>
	/// Resolves each Group key through DialogueCategoryData.GetValue and keeps it only when
	/// DialogueEventController reports its dialogue unlocked. A category reached from two keys is
	/// added once, and the order follows Group.
	/// </summary>
	public List<DialogueCategoryData> GetAvailableGroupList()
	{
		List<DialogueCategoryData> list = new List<DialogueCategoryData>();
		List<string>.Enumerator enumerator = Group.GetEnumerator();
		while (enumerator.MoveNext())
		{
			string current = enumerator.Current;
			DialogueCategoryData value = DialogueCategoryData.GetValue(current);
			if (DialogueEventController.Shared.CheckUnlockDialogue(value.DialogueId) && !list.Contains(value))
			{
				list.Add(value);
			}
		}
		return list;
	}

	public static SisterDialogueGroupData ParseRemote(Hashtable h)
	{
		SisterDialogueGroupData sisterDialogueGroupData = new SisterDialogueGroupData();
		foreach (string text in h.Keys)
		{
			switch (text)
			{
			case "id":
				sisterDialogueGroupData.Id = h[text] as string;
				continue;
			case "title":
				sisterDialogueGroupData.Title = h[text] as string;
				continue;
			// The "timing" column holds the stage that must be cleared before this group is
			// offered.
			case "timing":
				sisterDialogueGroupData.GoalStageId = h[text] as string;
				continue;
			case "sister":
				sisterDialogueGroupData.SisterId = h[text] as string;
				continue;
			case "dialogue_id":
				sisterDialogueGroupData.DialogueId = h[text] as string;
				continue;
			case "priority":
				// Numbers arrive as boxed floats, and the cast truncates, so 2.9 becomes priority
				// 2.
				sisterDialogueGroupData.Priority = (int)(float)h[text];
				continue;
			case "group":
			{
				// A missing or non-list "group" value leaves Group empty.
				ArrayList arrayList = h[text] as ArrayList;
				if (arrayList == null)
				{
					continue;
				}
				foreach (string item in arrayList)
				{
					if (!sisterDialogueGroupData.Group.Contains(item))
					{
						sisterDialogueGroupData.Group.Add(item);
					}
				}
				continue;
			}
			}
		}
		return sisterDialogueGroupData;
	}

	/// <summary>
	/// Keeps only definitions for this sister and lets OrderedList arrange them by Priority.
	/// </summary>
	private static SisterDialogueGroupData[] GetOrderedArray(string type)
	{
		OrderedList<SisterDialogueGroupData> orderedList = new OrderedList<SisterDialogueGroupData>();
		SisterDialogueGroupData[] definitions = LocalDatabase.Shared.GetDefinitions<SisterDialogueGroupData>();
		for (int i = 0; i < definitions.Length; i++)
		{
			if (definitions[i].SisterId == type)
			{
				orderedList.Add(definitions[i].Priority, definitions[i]);
			}
		}
		return orderedList.ToArray();
	}

	public static List<SisterDialogueGroupData> GetAvailableList(string type)
	{
		List<SisterDialogueGroupData> list = new List<SisterDialogueGroupData>();
		PlayerTrackingData playerTrackingData = PlayerTrackingData.Get();
		// With no STAGE_CLEAR tracking recorded yet, the result is an empty list.
		if (playerTrackingData.PlayerTrackingList.ContainsKey(PlayerTrackingType.STAGE_CLEAR))
		{
			Dictionary<string, int> dictionary = playerTrackingData.PlayerTrackingList[PlayerTrackingType.STAGE_CLEAR];
			SisterDialogueGroupData[] orderedArray = GetOrderedArray(type);
			for (int i = 0; i < orderedArray.Length; i++)
			{
				int value;
				// A group is kept only when its GoalStageId has a clear count above zero; a stage
				// with count 0 or no entry hides it.
				if (dictionary.TryGetValue(orderedArray[i].GoalStageId, out value) && value > 0)
				{
					list.Add(orderedArray[i]);
				}
			}
		}
		return list;
	}
}
