/*
 * Models a chat message as JSON via JsonFx: an action type, a sender, an optional whisper receiver
 * and an ordered array of segments. Each segment carries a display type, a text or locale key, and
 * an optional method name and parameter for clickable links. Factory methods set the type, and for
 * normal and whisper messages the local nickname as sender. The fluent Add methods append
 * segments. GetFullMsg and FullMsg build the display string from a sender prefix plus each segment
 * resolved through the dynamic locale table. ChatDefinitionTemplate assembles the hero and weapon
 * broadcast notices from localized templates.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

public class ChatDefinition
{
	public ECHAT_ACTION ActionType;
	public string Sender;					//sender of message
	public string Receiver;					//user of receive whisper

	/// <summary>
	/// Null until the first segment is added. GetFullMsg, FullMsg and Done iterate it, so they need
	/// at least one segment.
	/// </summary>
	public ChatSegmentDefinition[] Sentence;			// sentence

	/// <summary>
	/// Deserialize builds instances through this parameterless constructor.
	/// </summary>
	public ChatDefinition()
	{ }
	private ChatDefinition(ECHAT_ACTION type)
	{
		ActionType = type;
	}
	private ChatDefinition(ECHAT_ACTION type, string sender)
	{
		ActionType = type;
		Sender = sender;
	}
	private ChatDefinition(ECHAT_ACTION type, string sender, string receiver)
	{
		ActionType = type;
		Sender = sender;
		Receiver = receiver;
	}

	public static ChatDefinition New_Normal()
	{
		return new ChatDefinition(ECHAT_ACTION.Normal, GetPlayerNickName());
	}

	public static ChatDefinition New_Notice()
	{
		return new ChatDefinition(ECHAT_ACTION.Notice);
	}

	public static ChatDefinition New_System()
	{
		return new ChatDefinition(ECHAT_ACTION.System);
	}
	public static ChatDefinition New_SystemFixedStart()
	{
		return new ChatDefinition(ECHAT_ACTION.System_Fixed_Start);
	}
	public static ChatDefinition New_SystemFixedEnd()
	{
		return new ChatDefinition(ECHAT_ACTION.System_Fixed_End);
	}

	public static ChatDefinition New_Whisper()
	{
		return new ChatDefinition(ECHAT_ACTION.Whisper, GetPlayerNickName());
	}

	public static ChatDefinition New_Whisper(string friend)
	{
		return new ChatDefinition(ECHAT_ACTION.Whisper, GetPlayerNickName(), friend);
	}

	/// <summary>
	/// Grows the array by exactly one, keeping order; for example, two segments become a new array
	/// of three. Returns this for chaining.
	/// </summary>
	public ChatDefinition AddSegmentDefinition(ChatSegmentDefinition csd)
	{
		if (Sentence == null)
		{
			Sentence = new ChatSegmentDefinition[1];
			Sentence[0] = csd;
		}
		else
		{
			ChatSegmentDefinition[] temp = new ChatSegmentDefinition[Sentence.Length];
			Array.Copy(Sentence, temp, Sentence.Length);

			Sentence = new ChatSegmentDefinition[Sentence.Length + 1];
			Array.Copy(temp, Sentence, temp.Length);
			Sentence[Sentence.Length - 1] = csd;
		}
		return this;
	}

	public ChatDefinition AddSimpleSegment(ECHAT_OBJECT type, string content)
	{
		return AddSegmentDefinition(new ChatSegmentDefinition(type, content));
	}

	public ChatDefinition AddLinkedSegment(ECHAT_OBJECT type, string content, string methodName, string methodParam)
	{
		return AddSegmentDefinition(new ChatSegmentDefinition(type, content, methodName, methodParam));
	}

	/// <summary>
	/// The prefix content is used as-is, while each segment's content is tried as a dynamic locale
	/// key and falls back to the raw text. For example, a normal message from another sender "P1"
	/// with segment "hello" and no locale entry gives "P1:hello".
	/// </summary>
	public string GetFullMsg()
	{
		ChatSegmentDefinition prefix = GetPrefixSegment();
		string fullMsg = prefix == null
			? string.Empty
			: string.IsNullOrEmpty(prefix.Content) == false ? prefix.Content : string.Empty;

		string localeText;
		string localeKey;
		foreach (ChatSegmentDefinition csd in Sentence)
		{
			localeKey = string.IsNullOrEmpty(csd.Content) == false ? csd.Content : string.Empty;
			localeText = DynamicTextLocaleDefinition.GetCurrentLocaleText(localeKey);
			if (string.IsNullOrEmpty(localeText))
			{
				fullMsg += localeKey;
			}
			else
			{
				fullMsg += localeText;
			}
		}
		return fullMsg;
	}

	/// <summary>
	/// Counts the segments whose locale text is not yet available and requests each one with a
	/// callback. The callback that brings the count back to 0 builds the string. When everything is
	/// already available, the string is built right away.
	/// </summary>
	public void FullMsg(StringDelegate del)
	{
		int count = 0;
		// pre-fetch locale-text
		string localeText;
		string localeKey;
		foreach (ChatSegmentDefinition csd in Sentence)
		{
			localeKey = string.IsNullOrEmpty(csd.Content) == false ? csd.Content : string.Empty;
			localeText = DynamicTextLocaleDefinition.GetCurrentLocaleText(localeKey);
			if (string.IsNullOrEmpty(localeText))
			{
				count++;
				DynamicTextLocaleDefinition.GetCurrentLocaleText(localeKey, (string str) =>
				{
					count--;
					if (count == 0)
					{
						Done(del);
					}
				});
			}
		}
		if (count == 0)
		{
			Done(del);
		}
	}

	/// <summary>
	/// Rebuilds the string the same way GetFullMsg does, now that the requested texts can be found.
	/// A null callback makes this do nothing.
	/// </summary>
	void Done(StringDelegate del)
	{
		if (del != null)
		{
			ChatSegmentDefinition prefix = GetPrefixSegment();
			string fullMsg = prefix == null
				? string.Empty
				: string.IsNullOrEmpty(prefix.Content) == false ? prefix.Content : string.Empty;

			string localeText;
			string localeKey;
			foreach (ChatSegmentDefinition csd in Sentence)
			{
				localeKey = string.IsNullOrEmpty(csd.Content) == false ? csd.Content : string.Empty;
				localeText = DynamicTextLocaleDefinition.GetCurrentLocaleText(localeKey);
				if (string.IsNullOrEmpty(localeText))
				{
					fullMsg += localeKey;
				}
				else
				{
					fullMsg += localeText;
				}
			}

			del(fullMsg);
		}
	}

	#region Helper
	static string GetPlayerNickName()
	{
		// Falls back to "Player" when the nickname is null or empty.
		return string.IsNullOrEmpty(PlayerInfo.Shared.NickName) == false
			? PlayerInfo.Shared.NickName
			: "Player";
	}

	/// <summary>
	/// For your own normal message the prefix is a plain "name:". For someone else's, it becomes a
	/// friend link once the friend tutorial is recorded. A whisper you sent shows the receiver and
	/// one you received shows the sender. All other types have no prefix.
	/// </summary>
	public ChatSegmentDefinition GetPrefixSegment()
	{
		if (ActionType == ECHAT_ACTION.Normal)
		{
			if (Sender == PlayerInfo.Shared.NickName)
			{
				return ChatSegmentDefinition.New_NormalForm(Sender);
			}
			else
			{
				return ChatSegmentDefinition.New_NormalForm_Other(Sender);
			}
		}
		else if (ActionType == ECHAT_ACTION.Whisper)
		{
			if (Sender == PlayerInfo.Shared.NickName)
			{
				return ChatSegmentDefinition.New_WhisperForm_Receiver(Receiver);
			}
			else
			{
				return ChatSegmentDefinition.New_WhisperForm_Sender(Sender);
			}
		}

		return null;
	}
	#endregion

	#region JSON Serializing
	public string Serialize()
	{
		return JsonWriter.Serialize(this);
	}

	public static ChatDefinition Deserialize(string jsonString)
	{
		return JsonReader.Deserialize<ChatDefinition>(jsonString);
	}
	#endregion
}

/// <summary>
/// Content is either literal text or a locale key. MethodName and MethodParam are set only for
/// linked segments.
/// </summary>
public class ChatSegmentDefinition
{
	public ECHAT_OBJECT Type;
	public string Content;

	public string MethodName;
	public string MethodParam;

	public ChatSegmentDefinition()
	{ }

	public ChatSegmentDefinition(ECHAT_OBJECT type)
	{
		Type = type;
	}

	public ChatSegmentDefinition(ECHAT_OBJECT type, string content)
	{
		Type = type;
		Content = content;
	}

	public ChatSegmentDefinition(ECHAT_OBJECT type, string content, string methodName, string methodParam = "")
	{
		Type = type;
		Content = content;
		MethodName = methodName;
		MethodParam = methodParam;
	}

	public static ChatSegmentDefinition New_NormalForm(string content = "")
	{
		return new ChatSegmentDefinition(ECHAT_OBJECT.Text_Normal, content + ":");
	}

	public static ChatSegmentDefinition New_NormalForm_Other(string content = "")
	{
		// The friend popup link is offered only after the TUTO_FRIEND cutscene has been recorded;
		// before that the name is plain text.
		if (false == PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_FRIEND.ToString()))
		{
			return new ChatSegmentDefinition(ECHAT_OBJECT.Text_Normal, content + ":");
		}

		return new ChatSegmentDefinition(ECHAT_OBJECT.Text_Friend, content + ":",
			"ShowFriendPopup", content);
	}

	public static ChatSegmentDefinition New_WhisperForm_Sender(string content = "")
	{
		if (false == PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_FRIEND.ToString()))
		{
			// The sender is formatted into plain whisper text with no method link.
			return new ChatSegmentDefinition(ECHAT_OBJECT.Text_Whisper,
				string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAT_WHISPER_FROM"), content),
				string.Empty, string.Empty);
		}

		return new ChatSegmentDefinition(ECHAT_OBJECT.Text_Friend,
			string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAT_WHISPER_FROM"), content),
			"ShowFriendPopup", content);
	}

	public static ChatSegmentDefinition New_WhisperForm_Receiver(string content = "")
	{
		if (false == PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_FRIEND.ToString()))
		{
			return new ChatSegmentDefinition(ECHAT_OBJECT.Text_Whisper,
				string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAT_WHISPER_TO"), content),
				string.Empty, string.Empty);
		}

		return new ChatSegmentDefinition(ECHAT_OBJECT.Text_Friend,
			string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAT_WHISPER_TO"), content),
			"ShowFriendPopup", content);
	}

	public static ChatSegmentDefinition New_NoticeForm(string content = "")
	{
		return new ChatSegmentDefinition(ECHAT_OBJECT.Text_Notice, content);
	}
}

public static class ChatDefinitionTemplate
{
	static Dictionary<string, int> fbf;

  /// <summary>
  /// Looks the key up first as a hero and then as a weapon, returning null if it is neither. A
  /// grade 6 hero gets the Star6 style and any other hero gets Star5. A weapon of grade 5 or more
  /// gets Star6.
  /// </summary>
  public static ChatDefinition Build_HeroLinkedText_Star(string nickName, string key, string howto)
  {
    int grade = 0;
    string nameKey = string.Empty;
    string methodName = string.Empty;

    ECHAT_OBJECT echat;
    BattleCharacterDefinition cd = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(key);
    if (cd != null)
    {
      grade = cd.grade;
      nameKey = cd.name;
      methodName = "ShowHeroPopup";
      if( grade == 6 )
      {
        echat = ECHAT_OBJECT.Text_LinkedText_Star6;
      }
      else if( grade == 5 )
      {
        echat = ECHAT_OBJECT.Text_LinkedText_Star5;
      }
      else
      {
        echat = ECHAT_OBJECT.Text_LinkedText_Star5;
      }
    }
    else
    {
      BattleWeaponDefinition wd = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(key);
      if (wd == null)
        return null;

      methodName = "ShowWeaponPopup";
      grade = wd.grade;
      nameKey = wd.name;
      if (grade >= 5)
      {
        echat = ECHAT_OBJECT.Text_LinkedText_Star6;
      }
      else
      {
        echat = ECHAT_OBJECT.Text_LinkedText_Star5;
      }
    }

    string fix1 = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BROADCAST_GACHA_1");
    string fix2 = string.Format(
        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BROADCAST_GACHA_2"),
        grade,
        TextLocaleDefinition.GetCurrentLocaleText(nameKey));
    string fix3 = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BROADCAST_GACHA_3");

    ChatDefinition def = ChatDefinition.New_Notice();

    // For your own broadcast, or before the friend tutorial, the first template is formatted as
    // plain text, with {0} as the nickname and {1} as howto.
    if (nickName == PlayerInfo.Shared.NickName || false == PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_FRIEND.ToString()))
    {
      def.AddSimpleSegment(ECHAT_OBJECT.Text_Notice, string.Format(fix1, nickName, howto));
    }
    else
    {
      // Splitting a text such as "{0} got it via {1}!" on braces gives "", "0", " got it via ",
      // "1", "!". The pieces "0" and "1" become the nickname link and the howto text, and the
      // other non-empty pieces become notice text.
      string[] split = fix1.Split(new char[] { '{', '}' });
      for (int j = 0; j < split.Length; j++)
      {
        if (string.IsNullOrEmpty(split[j]) == false)
        {
          switch (split[j])
          {
            case "0":
              def.AddLinkedSegment(ECHAT_OBJECT.Text_Friend, nickName, "ShowFriendPopup", nickName);
              break;

            case "1":
              def.AddSimpleSegment(ECHAT_OBJECT.Text_Notice, howto);
              break;

            default:
              def.AddSimpleSegment(ECHAT_OBJECT.Text_Notice, split[j]);
              break;
          }
        }
      }
    }

    // The closing part is a link showing the grade and localized name, with the key as the method
    // parameter, followed by the third template text.
    def.AddLinkedSegment(echat, fix2, methodName, key)
          .AddSimpleSegment(ECHAT_OBJECT.Text_Notice, fix3);
    return def;
  }
}
