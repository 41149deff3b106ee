/*
 * Shows a timed text bubble: SetTextBox sets the text, sizes the background and parents the
 * bubble, then Update counts lifetime down, raises OnFinished once it drops below zero and
 * destroys the object.
 */
using UnityEngine;

public class TextBoxController : MonoBehaviour
{
	[SerializeField]tk2dTextMesh	_text;
	[SerializeField]tk2dSlicedSprite _bg;
	
	public event VoidDelegate OnFinished;
	
	// Use this for initialization
	void Start () 
	{
	
	}
	
	void Update()
	{
		lifetime -= Time.deltaTime;
		if(lifetime < 0.0f)
		{
			if(OnFinished != null)
				OnFinished();
            Destroy(this.gameObject);
		}
	}
	
    public void SetTextBox(float time, string txt, Transform parent, float localZ)
    {
    	_text.text = txt;
		lifetime = time;

		// bg setting
    	Bounds	bounds	= _text.GetEstimatedMeshBoundsForString(_text.text);
    	// Width stays as set; height is a third of the estimated text height plus 10, e.g. 90
    	// gives 40.
    	_bg.dimensions = new Vector2(_bg.dimensions.x, bounds.size.y/3.0f + 10);
    	transform.parent = parent;
		transform.Reset();
        transform.localPosition = new Vector3(0, 150, - localZ);
	}
	
	float lifetime;
}
