/*
 * Describes one notice with localized image, link, title and content, built from a server
 * hashtable. Each parsed notice is added to a shared static OrderedList under its priority unless
 * PlayerPrefs marks it as hidden for today; ClearDefinition empties that list. The four text
 * setters pass the incoming value through DynamicTextLocaleDefinition, so the value read back is
 * the current-locale text rather than the raw one.
 */
using System;
using System.Collections;
using UnityEngine;

public class NoticeDefinition : IKeyDefinitionData
{
	private string id;

	private float priority;

	private string imageUrl;

	private string _linkUrl;

	private string _txtTitle;

	private string _txtContent;

	private bool useDailyNotice;

	private string postDone;

	private bool showPostdate;

	/// <summary>
	/// Shared by all instances: ParseRemote fills it and ClearDefinition empties it.
	/// </summary>
	private static OrderedList<NoticeDefinition> noticeList = new OrderedList<NoticeDefinition>();

	public string ID
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	public float Priority
	{
		get
		{
			return priority;
		}
		set
		{
			priority = value;
		}
	}

	public string ImageUrl
	{
		get
		{
			return imageUrl;
		}
		set
		{
			imageUrl = DynamicTextLocaleDefinition.GetCurrentLocaleText(value);
		}
	}

	public string LinkUrl
	{
		get
		{
			return _linkUrl;
		}
		set
		{
			_linkUrl = DynamicTextLocaleDefinition.GetCurrentLocaleText(value);
		}
	}

	public string TxtTitle
	{
		get
		{
			return _txtTitle;
		}
		set
		{
			_txtTitle = DynamicTextLocaleDefinition.GetCurrentLocaleText(value);
		}
	}

	public string TxtContent
	{
		get
		{
			return _txtContent;
		}
		set
		{
			_txtContent = DynamicTextLocaleDefinition.GetCurrentLocaleText(value);
		}
	}

	public bool UseDailyNotice
	{
		get
		{
			return useDailyNotice;
		}
		set
		{
			useDailyNotice = value;
		}
	}

	public string PostDone
	{
		get
		{
			return postDone;
		}
		set
		{
			postDone = value;
		}
	}

	public bool ShowPostdate
	{
		get
		{
			return showPostdate;
		}
		set
		{
			showPostdate = value;
		}
	}

	public static OrderedList<NoticeDefinition> NoticeList
	{
		get
		{
			return noticeList;
		}
		set
		{
			noticeList = value;
		}
	}

	public string GetDefinitionKeyName()
	{
		return id;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public override string ToString()
	{
		return string.Format("[NoticeDefinition: ID={0}, Priority={1}, ImageUrl={2}, LinkUrl={3}, TxtTitle={4}, TxtContent={5}, UseDailyNotice={6}]", ID, Priority, ImageUrl, LinkUrl, TxtTitle, TxtContent, UseDailyNotice);
	}

	public static void ClearDefinition()
	{
		NoticeList.ClearAll();
	}

	public static NoticeDefinition ParseRemote(Hashtable h)
	{
		NoticeDefinition noticeDefinition = new NoticeDefinition();
		IEnumerator enumerator = h.Keys.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				string text = (string)enumerator.Current;
				switch (text)
				{
				case "id":
					noticeDefinition.ID = (h[text] as string);
					break;
				case "priority":
					// priority must be boxed as a float, and dailynotice and show_postdate as
					// bools; any other boxed type throws when unboxed.
					noticeDefinition.Priority = (float)h[text];
					break;
				case "image":
					// A null image still goes through the setter, as an empty string, whereas a
					// null link below leaves LinkUrl unset.
					if (h[text] != null)
					{
						noticeDefinition.ImageUrl = (h[text] as string);
					}
					else
					{
						noticeDefinition.ImageUrl = string.Empty;
					}
					break;
				case "link":
					if (h[text] != null)
					{
						// This is a hard cast, so a non-string link throws InvalidCastException
						// instead of becoming null.
						noticeDefinition.LinkUrl = (string)h[text];
					}
					break;
				case "title":
					noticeDefinition.TxtTitle = (h[text] as string);
					break;
				case "content":
					noticeDefinition.TxtContent = (h[text] as string);
					break;
				case "dailynotice":
					noticeDefinition.UseDailyNotice = (bool)h[text];
					break;
				case "post_done":
					noticeDefinition.PostDone = (h[text] as string);
					break;
				case "show_postdate":
					noticeDefinition.ShowPostdate = (bool)h[text];
					break;
				}
			}
		}
		finally
		{
			IDisposable disposable;
			if ((disposable = (enumerator as IDisposable)) != null)
			{
				disposable.Dispose();
			}
		}
		// The stored value is compared with today's OLE Automation date truncated to a whole day.
		// A missing key yields -1, so the notice is listed. A match hides it for the rest of the
		// day, but it is still returned to the caller.
		if (PlayerPrefs.GetInt("Notice_" + noticeDefinition.id, -1) != (int)DateTime.Today.ToOADate())
		{
			NoticeList.Add(noticeDefinition.priority, noticeDefinition);
		}
		return noticeDefinition;
	}
}
