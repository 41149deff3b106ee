using UnityEngine;

/// <summary>
/// Shown after a successful nickname purchase with the new name.
/// </summary>
public class NickNameConfirmUI : Popup
{
    [SerializeField]
    private DynamicText NickName;

    public override void Init(){}

    public void Set( string name )
    {
        NickName.Text = name;
    }

    /// <summary>
    /// OK sends the game back to the title scene.
    /// </summary>
    void Btn_OK()
    {
        GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
    }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
