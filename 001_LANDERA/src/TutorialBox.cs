using UnityEngine;

public class TutorialBox : MonoBehaviour {

    public tk2dSlicedSprite sprBox;
    public tk2dTextMesh textDesc;

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    public void SetTutorialBox(string s)
    {
		textDesc.text = s;
    	Bounds	bounds	= textDesc.GetEstimatedMeshBoundsForString(s);
    	// The width is fixed at 539; the height is the text height plus 42, so 100 gives 142.
    	sprBox.dimensions = new Vector2(539, bounds.size.y + 42);
    }
}
