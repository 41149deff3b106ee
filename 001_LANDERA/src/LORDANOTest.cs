/*
 * Exercises several UI and share helpers: it logs number formatting, builds a share button group
 * under a toggle button, fills a text mesh with line-limited text, draws two IMGUI share buttons,
 * and logs a random value once a second.
 */
using UnityEngine;
using System;
using System.Collections;

public class LORDANOTest : MonoBehaviour {

	DateTime		expiredDateTime;

	[SerializeField] tk2dTextMesh _txtTest;
	[SerializeField] tk2dUIToggleButton _toggleBtn;
	[SerializeField] tk2dTextMesh _txtTest2;

	void Start()
	{
		Debug.Log(KyUtil.DecimalToString(10.1f, 2, true));
		Debug.Log(KyUtil.DecimalToString(10.1f, 2, false));

		var go = Instantiate(Resources.Load("UI/ShareToggleGroup_BtnB")) as GameObject;
		go.transform.SetParent(_toggleBtn.onStateGO.transform);
		// The group is placed at a local y of 1.5 times the on-state sprite's height, so a height
		// of 40 gives a y of 60.
		go.transform.SetLocalY((_toggleBtn.onStateGO.GetComponent<tk2dSlicedSprite>().dimensions.y * 0.5f) * 3);

		var script = go.GetComponent<ShareToggleGroupControl>();
		script.BodyBorderSize = new Vector2(3f, 4f);
		script.ButtonMargin = 3f;
		script.OnButtonClick = OnShareButtonClick;

		var types = new ShareToggleGroupControl.ShareType[] { 
			ShareToggleGroupControl.ShareType.Twitter, ShareToggleGroupControl.ShareType.Facebook, ShareToggleGroupControl.ShareType.Line , ShareToggleGroupControl.ShareType.QQ, ShareToggleGroupControl.ShareType.Wechat
		};

		script.InitButtons(types, new Vector2(56f, 17f));

		_txtTest2.text = KyUtil.tk2dTextFormattedDetruncationByLineCntLimit("테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다테스트입니다", _txtTest2, 4);


		StartCoroutine(Co_Run());
	}

	void Update()
	{

	}

	/// <summary>
	/// Splits seconds into hours, minutes and seconds, so 3725 becomes 01:02:05.
	/// </summary>
	string toTimeFormat(int seconds)
	{
		int hour = seconds / 3600;
		int restSec = seconds % 3600;
		int minute = restSec / 60;
		int ret = restSec=restSec % 60;

		return string.Format("{0:00}:{1:00}:{2:00}", hour, minute, ret);
	}

	void OnGUI()
	{
		if (GUI.Button(new Rect(10, 10, 150, 100), "QQ"))
		{
			NativeShareMethods.Shared.ShareToQQ("Title", "Contents", Config.LikeimgLink + "like_wa_1_1.png", null);
		}

		if (GUI.Button(new Rect(170, 10, 150, 100), "WeChat"))
		{
			NativeShareMethods.Shared.ShareToWeChat("Title", "Contents", Config.LikeimgLink + "like_wa_1_1.png", null);
		}
	}

	void OnShareButtonClick(ShareToggleGroupControl.ShareType clickedType)
	{
		Debug.LogError("Clicked Type is : " + clickedType);
	}

	IEnumerator Co_Run()
	{
		// The loop has no exit of its own; it ends only when Unity stops the coroutine, such as
		// when the object is destroyed.
		while (true)
		{
			Debug.LogError(UnityEngine.Random.Range(0, 1));
			yield return new WaitForSeconds(1f);
		}
	}
}
