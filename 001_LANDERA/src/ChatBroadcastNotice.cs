/*
 * Shows one broadcast banner attached to the main camera. A banner made by New destroys itself
 * after 5 seconds. SetTextForFixed marks the banner fixed, so it is never timed out, and sizes its
 * background to the line count. Every text change moves the side arrows to 30 units beyond the
 * text's half-width. GetFormmatedText and GetLineHeight overwrite the shown text in order to
 * measure it.
 */
using UnityEngine;

public class ChatBroadcastNotice : MonoBehaviour 
{
	const float kTIME = 5f;
	
	
	[SerializeField] tk2dTextMesh _text;
	[SerializeField] tk2dTextBoxHelper _textBoxHelper;
    [SerializeField] tk2dSlicedSprite _bg;
    [SerializeField] tk2dSprite _leftArrow;
    [SerializeField] tk2dSprite _rightArrow;
	
	bool bFixed = false;
	float _timer;

	public Transform Trans { get; private set; }
	
    public float Pivot
    {
        get
        {
            // A fifth of the screen height in pixels, used as the vertical offset; a 1080-pixel
            // screen gives 216.
            return Screen.height/5f;
        }
    }

	public bool Fixed
	{
		get
		{
			return bFixed;
		}
		set
		{
			bFixed = value;
		}
	}
	
	void Awake()
	{
		Trans = transform;
		
		if(Camera.main != null)
		{
			Trans.parent = Camera.main.transform;
			// Sits 10 units beyond the near clip plane so it renders in front of the scene.
			Trans.position = new Vector3(Camera.main.transform.position.x,
			                             Camera.main.transform.position.y + Pivot,
			                             Camera.main.transform.position.z + Camera.main.nearClipPlane + 10);
		}
	}
	
	void Update()
	{
		if(!Fixed)
		{
			_timer += Time.deltaTime;
			if( _timer > kTIME )
			{
				// Immediate destruction makes the manager see this entry as null on its next
				// purge.
				DestroyImmediate(this.gameObject);
			}
		}
	}
	
	public static ChatBroadcastNotice New(string text)
	{
		GameObject gg = (GameObject)GameObject.Instantiate(Resources.Load("UI/Chat/ChatBroadcastNotice"));
		
		ChatBroadcastNotice ret = gg.GetComponent<ChatBroadcastNotice>();
		ret.SetText(text);

		return ret;
	}
	
	void SetText(string text)
	{
		_text.text = text;
		_text.Commit();
		
        // A text half-width of 100 puts the right arrow at x 130 and the left arrow at -130.
        _rightArrow.transform.localPosition = new Vector3(_text.renderer.bounds.extents.x + 30, _rightArrow.transform.localPosition.y, _rightArrow.transform.localPosition.z);
        _leftArrow.transform.localPosition = new Vector3(-_text.renderer.bounds.extents.x - 30, _leftArrow.transform.localPosition.y, _leftArrow.transform.localPosition.z);
		
	}
	
	public void SetTextForFixed(string text)
	{
		Fixed = true;
		
		_text.text = text;
		_text.Commit();
		
        _rightArrow.transform.localPosition = new Vector3(_text.renderer.bounds.extents.x + 30, _rightArrow.transform.localPosition.y, _rightArrow.transform.localPosition.z);
        _leftArrow.transform.localPosition = new Vector3(-_text.renderer.bounds.extents.x - 30, _leftArrow.transform.localPosition.y, _leftArrow.transform.localPosition.z);
		// Width is kept and height becomes 16 plus the line count times the line spacing; for
		// example, 2 lines at spacing 20 give 56.
		_bg.dimensions = new Vector2(_bg.dimensions.x, 16 + _text.LineCount * _text.LineSpacing);
	}
	
	public float GetLineHeight()
	{
		// Returns half the rendered height of "A" and leaves "A" as the shown text.
		_text.text = "A";
		_text.Commit();
		return _text.renderer.bounds.extents.y;
	}
	
	
	
	/// <summary>
	/// Returns tk2d's wrapped text, which the manager splits on newlines.
	/// </summary>
	public string GetFormmatedText(string text)
	{
		_text.text = text;
		_text.Commit();
		return _text.FormattedText;
	}
	
	
}
