/*
 * A cutscene control button (fast forward, skip or quit) loaded from a prefab whose path comes
 * from the enum name, and parented by New. Start places it once near the top edge. In lobby, logo,
 * title and unknown scenes it uses fixed 480x320 half-extents plus scaled screen margins;
 * elsewhere it uses the camera's view extents. Update keeps it 5 units past the main camera's near
 * clip plane each frame. Enable toggles the BoxColliders on the _onOff objects. Color applies only
 * the given color's alpha to its sprites and text.
 */
using UnityEngine;

public class CutsceneControlBox : MonoBehaviour 
{
	const float _kYMax = 315.0f;
	
	[SerializeField] Renderer _sampleRenderer = null;
	[SerializeField] tk2dSlicedSprite[] _buttonImgs;
	[SerializeField] tk2dTextMesh[] _texts;
	[SerializeField] GameObject[] _onOff;
	
	public enum ECONTROL_TYPE
	{
		FastFoward,
		Skip,
		Quit,
	}
	
	public static CutsceneControlBox New(CutsceneControlBox.ECONTROL_TYPE type, Transform parent) {
		// The enum's name forms the path, e.g. Skip loads "Cutscene/Skip", so prefab names must
		// match the enum members.
		string path = string.Format("Cutscene/{0}", type);
		
		GameObject go = Instantiate(LANDERA.Resources.Load(path)) as GameObject;
		CutsceneControlBox instance = go.GetComponent<CutsceneControlBox>();
		instance.transform.parent = parent;
		instance.Type = type;
		
		return instance;
	}
	
	
	/// <summary>
	/// New sets this before Start runs, and Start reads it to choose the position.
	/// </summary>
	CutsceneControlBox.ECONTROL_TYPE Type { set; get; }
	
	void Update() 
	{
		if(Camera.main != null) {
			transform.SetZ(Camera.main.transform.position.z + Camera.main.nearClipPlane + 5.0f);
		}
	}
	
	public bool Enable 
	{
		set
		{
			foreach(GameObject go in _onOff) {
				// Each _onOff object is expected to carry a BoxCollider; GetComponent would return
				// null otherwise.
				go.GetComponent<BoxCollider>().enabled = value;
			}
		}
	}
	
	public Color Color 
	{
		set
		{
			foreach(tk2dSlicedSprite sprite in _buttonImgs) {
				sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, value.a);
			}
			
			foreach(tk2dTextMesh textMesh in _texts) {
				textMesh.GetComponent<tk2dTextBoxHelper>().Alpha = value.a;
			}
		}
	}
	
	void Start() 
	{
		// 씬별로 다른 자리에 그리도록 한다.

		if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY || 
			GlobalSceneManager.Shared.CurrentSceneType == SceneType.Logo ||
			GlobalSceneManager.Shared.CurrentSceneType == SceneType.TITLE ||
			GlobalSceneManager.Shared.CurrentSceneType == SceneType.UNKNOWN)
		{
			float xMargin = UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;
			float yMargin = UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio;
			
			float xMax = 480.0f;
			float yMax = 320.0f;
			
			switch(Type) 
			{
				case ECONTROL_TYPE.FastFoward:	transform.position = new Vector3(xMax - 15.0f, yMax - 15.0f); break;	// 오른쪽에서 15 씩 안으로 떨어진 곳에 위치시킨다.
				// Skip sits to the left of fast forward: with a 40-wide sample renderer, Skip is
				// at x = 480-25-40 = 415 while fast forward is at 465. Quit mirrors this on the
				// left edge.
				case ECONTROL_TYPE.Skip: 		transform.position = new Vector3(xMax - 25.0f - _sampleRenderer.bounds.size.x, yMax - 15.0f); break;
				case ECONTROL_TYPE.Quit: 		transform.position = new Vector3( -xMax + 15.0f + _sampleRenderer.bounds.size.x, yMax - 15.0f); break;
			}

			// The scaled margins push the button outward; Quit, on the left, gets a negative x
			// margin.
			transform.AddLocalY(yMargin);										// 시뮬 상황을 고려하여 y값을 offset 한다.
			switch(Type) 
			{
				case ECONTROL_TYPE.FastFoward:	transform.AddLocalX(xMargin); 	break;								// 시뮬 상황을 고려하여 x값을 offset 한다.
				case ECONTROL_TYPE.Skip: 		transform.AddLocalX(xMargin); 	break;								// 시뮬 상황을 고려하여 x값을 offset 한다.
				case ECONTROL_TYPE.Quit: 		transform.AddLocalX(-xMargin); 	break;								// 시뮬 상황을 고려하여 x값을 offset 한다.
			}

			
			// The coordinates above are relative to screen center, so the camera's position is
			// added to follow a moved camera; the other branch does not add it.
			if(Camera.main != null)
				transform.position += new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, 0);	// 카메라가 이동하는 경우에 대한 추가 offset 값 처리.
		}
		else 
		{
			float xMax = ScreenHelper.Shared.CameraScreenRight;
			float yMax = ScreenHelper.Shared.CameraViewSize.y / 2.0f;
		
			switch(Type) 
			{
				case ECONTROL_TYPE.FastFoward:	transform.position = new Vector3(xMax - 15.0f, yMax - 15.0f); break;	// 오른쪽에서 15 씩 안으로 떨어진 곳에 위치시킨다.
				case ECONTROL_TYPE.Skip: 		transform.position = new Vector3(xMax - 25.0f - _sampleRenderer.bounds.size.x, yMax - 15.0f); break;
				case ECONTROL_TYPE.Quit: 		transform.position = new Vector3( -xMax + 15.0f + _sampleRenderer.bounds.size.x, yMax - 15.0f); break;
			}
		}
	}
}
