/*
 * Forwards a GameObject's Unity lifecycle callbacks (enable, start, disable, destroy) to public
 * events, so other code can react without its own MonoBehaviour.
 */
using UnityEngine;

public class AssetObserver : MonoBehaviour
{
	public event VoidDelegate OnEnableEvent;
	public event VoidDelegate OnStartEvent;
	public event VoidDelegate OnDisableEvent;
	public event VoidDelegate OnDestroyEvent;
	
	private void OnEnable()
	{
		// With no subscribers the event is null, so it is only invoked when someone is listening.
		if (this.OnEnableEvent != null)
		{
			this.OnEnableEvent();
		}
	}
	
	private void Start()
	{
		if (this.OnStartEvent != null)
		{
			this.OnStartEvent();
		}
	}
	
	private void OnDisable()
	{
		if (this.OnDisableEvent != null)
		{
			this.OnDisableEvent();
		}
	}
	
	private void OnDestroy()
	{
		if (this.OnDestroyEvent != null)
		{
			this.OnDestroyEvent();
		}
	}
}
