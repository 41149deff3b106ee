/*
 * Places two optional transforms at the left and right edges of the text drawn by the tk2dTextMesh
 * on the same object, and moves them again whenever that text changes. Start subscribes to
 * OnChangeText and aligns once, and OnDestroy removes the subscription.
 */
using UnityEngine;

public class AlignSide : MonoBehaviour
{
    private tk2dTextMesh _targetTextMesh;
    
    [SerializeField] private Transform _right;
    [SerializeField] private Transform _left;
    
    private void Awake()
    {
    }

    private void Start()
    {
        _targetTextMesh = GetComponent<tk2dTextMesh>();
        if (_targetTextMesh)
        {
            _targetTextMesh.OnChangeText += OnTextChanged;
            Align();
        }
    }

    private void OnDestroy()
    {
        if (_targetTextMesh)
        {
            _targetTextMesh.OnChangeText -= OnTextChanged;
        }
    }

    private void Align()
    {
        if (_targetTextMesh == null)
        {
            return;
        }

        // The width comes from the estimated bounds of the current string. For example, a width of
        // 4 puts _left at x = -2 and _right at x = 2, both at y = 0, symmetric about the local
        // origin.
        float xSize = _targetTextMesh.GetEstimatedMeshBoundsForString(_targetTextMesh.text).size.x;
        
        if (_left)
        {
            _left.SetLocalX(-xSize * 0.5f);
            _left.SetLocalY(0.0f);
        }
        if (_right)
        {
            _right.SetLocalX(xSize * 0.5f);
            _right.SetLocalY(0.0f);
        }
    }

    private void OnTextChanged()
    {
        Align();
    }
}
