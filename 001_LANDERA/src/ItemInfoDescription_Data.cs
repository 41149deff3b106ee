/*
 * Holds one label-and-value row and fills both text meshes when Set is called.
 */
using UnityEngine;

public class ItemInfoDescription_Data : MonoBehaviour
{
    [SerializeField]
    tk2dTextMesh txtName;

    [SerializeField]
    tk2dTextMesh txtValue;

    public void Set(string name, string value)
    {      
        txtName.text = name;
        txtValue.text = value;
    }
}
