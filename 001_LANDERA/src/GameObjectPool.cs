/*
 * Holds two helpers. ComboBox is an immediate-mode GUI dropdown whose Show runs on every OnGUI
 * pass, keeping its open state and selection per instance, while two static fields let a click on
 * one combo close a list opened by another. GameObjectPoolItem ties a GameObject to a pool context
 * and either hands itself back to that context or destroys its object.
 */
using UnityEngine;

public class ComboBox{
	
	/// <summary>
	/// Shared by all instances: raised when a different combo is clicked and consumed by the next
	/// Show call of any instance, which closes its own list.
	/// </summary>
	private static bool					forceToUnShow	= false;
	private			bool				isClickedComboButton 	= false;
	private			int					selectedItemIndex 		= 0;
	private			Rect 				rect;
	private			GUIContent			buttonContent;
	private			GUIContent[]		listContent;
	private			string	 			buttonStyle;
	private			string	 			boxStyle;
	private			GUIStyle 			listStyle;
	private			Vector2				scrollPos				= Vector2.zero;
	private			bool				isChanged				= false;
	
	public ComboBox( Rect rect, GUIContent buttonContent, GUIContent[] listContent, GUIStyle listStyle ) {
		this.rect = rect;
		this.buttonContent = buttonContent;
		this.listContent = listContent;
		this.buttonStyle = "button";
		this.boxStyle = "box";
		this.listStyle = listStyle;
	}
	
	public ComboBox( Rect rect, GUIContent buttonContent, GUIContent[] listContent, string buttonStyle, string boxStyle, GUIStyle listStyle ) {
		this.rect = rect;
		this.buttonContent = buttonContent;
		this.listContent = listContent;
		this.buttonStyle = buttonStyle;
		this.boxStyle = boxStyle;
		this.listStyle = listStyle;
	}

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="rect">Rect型を指定.</param>
	/// <param name="list_content">表示の内容</param>
	public ComboBox( Rect rect, GUIContent[] list_content) {
		this.rect = rect;
		this.ListContent = list_content;
		this.buttonStyle = "button";
		this.boxStyle = "box";
		this.listStyle = ComboBox.GetDefaultStyle();
	}

	/// <summary>
	/// Passes a null list, so Show returns -1 until ListContent is set.
	/// </summary>
	public ComboBox( Rect rect) : this(rect, null){
	}
	
	
	/// <summary>
	/// Control ID of the last clicked combo, shared by all instances; -1 until the first click.
	/// </summary>
	private static int useControlID = -1;
	
	public Rect Rect {
		get {
			return rect;
		}
		set {
			rect = value;
		}
	}
	
	public GUIContent[] ListContent {
		get {
			return listContent;
		}
		set {
			listContent = value;
			// A non-null array needs at least one element, since element 0 becomes the button
			// label; any assignment resets the selection to 0.
			if(listContent!=null){
				this.buttonContent = listContent[0];
			}
			this.selectedItemIndex = 0;
		}
	}

	public GUIContent SelectedItem {
		get {
			// Indexes the list directly, so a null list or an out-of-range index throws.
			return this.listContent[this.SelectedItemIndex];
		}
	}

	public string SelectedText {
		get {
			return this.SelectedItem.text;
		}
	}

	/// <summary>
	/// デフォルトでのスタイルを取得.
	/// </summary>
	/// <returns>The default style.</returns>
	public static GUIStyle GetDefaultStyle(){
		GUIStyle so = new GUIStyle ();
		so.normal.textColor = Color.white;
		Texture2D texture = new Texture2D(2, 2);
		// A new 2x2 texture serves as the hover background for list items.
		so.hover.background = so.onHover.background = texture;
		so.padding.bottom =
		so.padding.top =
		so.padding.right =
		so.padding.left = 3;
		return so;
	}

	public bool IsChanged {
		get {
			return isChanged;
		}
		protected set {
			isChanged = value;
		}
	}

	/// <summary>
	/// 表示<summary>
	public int Show () {
		if (ListContent == null) {
			return -1;
		}
		isChanged = false;
		int oldSelectedItemIndex = this.SelectedItemIndex;
		if (forceToUnShow) {
			forceToUnShow = false;
			isClickedComboButton = false;
		}
		bool done = false;
		// A mouse-up seen for this control while the list is open marks it to close after this
		// pass has drawn the list.
		int controlID = GUIUtility.GetControlID (FocusType.Passive);
		switch (Event.current.GetTypeForControl (controlID)) {
		case EventType.MouseUp: {
			if (isClickedComboButton) {
				done = true;                
			}
		}
			break;
		}
		
		if (GUI.Button (rect, buttonContent, buttonStyle)) {
			if (useControlID == -1) {
				useControlID = controlID;
				isClickedComboButton = false;
			}
			
			// A click on a combo other than the last clicked one raises the shared close flag.
			if (useControlID != controlID) {
				forceToUnShow = true;
				useControlID = controlID;
			}
			isClickedComboButton = true;
		}
		
		if (isClickedComboButton) {
			
			// The list starts one item height below the button's top and is one item height times
			// the item count tall, e.g. 20 px items and 5 items give a 100 px list.
			Rect listRect = new Rect (rect.x, rect.y + this.listStyle.CalcHeight( listContent[0], 1.0f ), 
			                          rect.width, this.listStyle.CalcHeight( listContent[0], 1.0f ) * listContent.Length);
			
			Rect scrollViewRect = listRect;
			scrollViewRect.height = 300f;
			// If the 300 px scroll view would pass the screen bottom, both top edges are raised by
			// their height plus one item; setting yMin keeps yMax, so the areas grow upward.
			if (Screen.height < scrollViewRect.yMax) {
				scrollViewRect.yMin -= ( scrollViewRect.height + this.listStyle.CalcHeight( listContent[0], 1.0f ) );
				listRect.yMin -= ( listRect.height + this.listStyle.CalcHeight( listContent[0], 1.0f ) );
			}
			
			
			scrollPos = GUI.BeginScrollView (scrollViewRect, scrollPos, listRect);
			
			GUI.Box (listRect, string.Empty, boxStyle);
			int newSelectedItemIndex = GUI.SelectionGrid (listRect, selectedItemIndex, listContent, 1, this.listStyle);
			if (newSelectedItemIndex != selectedItemIndex) {
				selectedItemIndex = newSelectedItemIndex;
				buttonContent = listContent[selectedItemIndex];
			}
			
			GUI.EndScrollView ();
		}
		
		if (done) {
			isClickedComboButton = false;
		}
		// IsChanged is true only when this call changed the selection.
		this.IsChanged = (oldSelectedItemIndex != this.SelectedItemIndex);
		return selectedItemIndex;
		
	}

	/// <summary>
	/// Gets or sets the index of the selected item.
	/// </summary>
	/// <value>The index of the selected item.</value>
	public int SelectedItemIndex {
		get {
			return this.selectedItemIndex;
		}
		set {
			this.selectedItemIndex = value;
		}
	}
}

public class GameObjectPoolItem : MonoBehaviour {

	private GameObjectPoolManager.PoolContext poolContext;

	public GameObjectPoolManager.PoolContext PoolContext {
		get {
			return this.poolContext;
		}
		set {
			this.poolContext = value;
		}
	}

	public void Release(){
		this.PoolContext.Release (this);
	}

	/// <summary>
	/// Detaches from its pool and destroys the object immediately; any exception from the destroy
	/// is swallowed.
	/// </summary>
	public void Dispose(){
		this.PoolContext = null;
		try{
			DestroyImmediate(this.gameObject);
		} catch {
		}
	}

	public static bool DestoryOrRelease(GameObject go){
		// GetComponentsInChildren includes go itself but skips inactive children; every item found
		// is released and true returned, otherwise go is destroyed and false returned.
		GameObjectPoolItem[] items = go.GetComponentsInChildren<GameObjectPoolItem> ();
		if(items!=null && items.Length>0){
			foreach(GameObjectPoolItem item in items){
				item.Release();
			}
			return true;
		} else {
			DestroyImmediate(go);
			return false;
		}
	}
}
