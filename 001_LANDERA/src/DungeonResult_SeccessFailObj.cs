/*
 * Hides itself on start, and when IsOn is set true plays a half-second shrink from triple size to
 * normal, then calls OnFinishBoom; while on, it also spins the light effect each frame unless
 * _onLight is off.
 */
using UnityEngine;
using System.Collections;

public class DungeonResult_SeccessFailObj : MonoBehaviour
{
    [SerializeField]
    private Transform _effectObj;

    private bool _isOn;
    [SerializeField]
    private bool _onLight = true;

    public bool IsOn
    {
        set
        {
            _isOn = value;
            if (value)
            {
                // Unity cannot start a coroutine on an inactive object, so the object must be
                // activated before IsOn is set true.
                StartCoroutine(Co_Boom());
            }
        }
    }
    private void Start()
    {
        gameObject.SetActive(false);
        if (!_onLight)
        {
            _effectObj.gameObject.SetActive(false);
        }
    }

    public VoidDelegate OnFinishBoom { private get; set; }

    private IEnumerator Co_Boom()
    {
        float time = 0;
        while (time < 1)
        {
            // Scale is 3 - 2t³: t=0 gives 3, t=0.5 gives 2.75, t=1 gives 1. Time grows by twice
            // the frame delta, so the loop takes about half a second.
            transform.localScale = Vector3.one * (3 - 2 * (time * time * time));
            time += Time.smoothDeltaTime * 2;
            yield return null;
        }
        transform.localScale = Vector3.one;
        if (OnFinishBoom != null) OnFinishBoom();
    }

    private void Update()
    {
        if (!_isOn || !_onLight)
            return;

        _effectObj.Rotate(Vector3.forward * Time.smoothDeltaTime * 20);
    }
}
