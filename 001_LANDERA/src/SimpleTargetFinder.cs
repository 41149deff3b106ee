/*
 * Keeps a static registry from string keys to finder components, so other code can fetch a scene
 * object by key. Finders register in Awake when _isAutoAddition is set, or through Add, and remove
 * themselves in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleTargetFinder : MonoBehaviour
{
    static Dictionary<string, SimpleTargetFinder> _container = new Dictionary<string, SimpleTargetFinder>();
    [SerializeField]
    string _key = null;
    [SerializeField]
    GameObject _target = null;
    [SerializeField]
    bool _isAutoAddition = true;

    public string Key { set { _key = value; } }
    public static GameObject GetTarget(string key)
    {
        if (_container.ContainsKey(key) == true) return _container[key]._target;
        return null;
    }
    public static SimpleTargetFinder GetFinder(string key)
    {
        if (_container.ContainsKey(key) == true) return _container[key];
        return null;
    }
    /// <summary>
    /// A second finder with the same key replaces the first, so lookups return the newest one.
    /// </summary>
    public void Add()
    {
        if (_container.ContainsKey(_key) == false) _container.Add(_key, this);
        else _container[_key] = this;
    }

    void Awake()
    {
        if (_isAutoAddition) Add();
    }
    void OnDestroy()
    {
        // The entry under this key is removed only if it still belongs to this finder, not to
        // another finder that replaced this one.
        if (string.IsNullOrEmpty(_key) == false && 
            _container.ContainsKey(_key)== true && _container[_key] == this)
        {
            _container[_key]._target = null;
            _container.Remove(_key);
        }
    }

    /// <summary>
    /// Each finder's _target is set to null before the registry is emptied, so a finder still held
    /// elsewhere no longer points at its object.
    /// </summary>
    public static void Clear()
    {
        foreach (string key in _container.Keys)
        {
            _container[key]._target = null;
        }
        _container.Clear();
    }
}
