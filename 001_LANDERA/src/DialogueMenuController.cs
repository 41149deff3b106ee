/*
 * Builds a vertical scroll list of dialogue menu items, one per key, from a prefab. Each item is
 * placed below the previous one at a fixed row height, and the scroll length is kept equal to rows
 * times that height. A selection is forwarded to the owning DialogueManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogueMenuController : tk2dUIBaseDemoController
{
    [SerializeField] private DialogueManager _owner;
    [SerializeField] private tk2dUIScrollableArea _scrollableArea;
    [SerializeField] private DialogueMenu _prefab;
    
    public float _ySize;

    private Dictionary<string, DialogueMenu> _views = new Dictionary<string, DialogueMenu>();

    private void Awake()
    {
        // The row height is the prefab layout's bounds extent on y. Every position and the content
        // length depend on it, so Awake must run before items are added.
        _ySize = (_prefab.GetComponent<tk2dUILayout>().GetMaxBounds() - _prefab.GetComponent<tk2dUILayout>().GetMinBounds()).y;
    }

    #region PUBLIC FUNCTION
    public void InitScrollView(List<string> keys)
    {
        // A rebuild starts from an empty list, so old rows never stay mixed with new ones.
        if (_views.Count > 0)
        {
            this.RemoveAllViews();
        }

        foreach (string s in keys)
        {
            var go = Instantiate(_prefab.gameObject) as GameObject;
            var item = go.GetComponent<DialogueMenu>();
            this.AddItem(s, item);
        }
    }

    public void RemoveAllViews()
    {
        foreach (var i in _views)
        {
            var item = i.Value;
            Destroy(item.gameObject);
        }

        _views.Clear();
        _scrollableArea.ContentLength = 0;
    }

    public void SelectedView(string id)
    {
        _owner.SelectedMenu(id);
    }
    #endregion

    #region PRIVATE FUNCTION
    private void AddItem(string key, DialogueMenu item)
    {
        item.transform.parent = _scrollableArea.contentContainer.transform;
        // The position is read before the item is added, so the current count acts as the row
        // index. With _ySize 40, the third item lands at y -80, and the content length becomes
        // 120.
        item.transform.localPosition = this.GetNextLocalPosition();
        this.DoSetActive(item.transform, true);

        item.SetView(key, this);
        // A duplicate key makes Dictionary.Add throw, even though the item has already been
        // parented and positioned.
        _views.Add(key, item);
        _scrollableArea.ContentLength = _views.Count * _ySize;
    }

    private Vector3 GetNextLocalPosition() { return Vector3.down * _views.Count * _ySize; }

    /// <summary>
    /// Only the first matching key gets a target added; an unknown key does nothing.
    /// </summary>
    public void FindTutoTarget(string key)
    {
        foreach (var i in _views)
        {
            if (i.Key == key)
            {
                i.Value.TargetFinder.Add();
                break;
            }
        }
    }
    #endregion

    private void OnDestroy()
    {
        _prefab = null;
    }
}
