/*
 * Shows one background prefab at a time under this object, starting with the first. A screen
 * button destroys it and instantiates the next, wrapping to the first after the last. backgrounds
 * needs at least one entry.
 */
using UnityEngine;

public class bgswitch : MonoBehaviour
{
    public Object[] backgrounds = null;
    GameObject curBack = null;
    int idx = 0;

    void Start()
    {
        curBack = Instantiate(backgrounds[0]) as GameObject;
        curBack.transform.parent = this.transform;
        curBack.transform.localPosition = new Vector3(0, 0, 0);

    }

    void Update()
    {

    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(0, Screen.height - 30, 100, 30), "Buttn")) 
        {
            DestroyImmediate(curBack);
            curBack = Instantiate(backgrounds[(++idx) % backgrounds.Length]) as GameObject;
            curBack.transform.parent = this.transform;
            curBack.transform.localPosition = new Vector3(0, 0, 0);
        }
    }

}
