/*
 * Shows one chat line as a short-lived preview and can run a handler named by its segments.
 * SetText replaces any earlier preview and starts a timer that Update advances until
 * DestroyPrevText removes it after _kCLEAR_TIME seconds. The collider is enabled only when a
 * segment names a method, which is looked up by reflection on ChatObjectHandler and invoked
 * statically by ExecuteMethod.
 */
using UnityEngine;
using System.Reflection;

public class ChatPreview : MonoBehaviour
{
	const float _kCLEAR_TIME = 3f;

	[SerializeField] Transform _PreviewPosition;
	[SerializeField] Collider  _collider;
	ChatObject _preview;
	float _timer = 0;
	bool _onTimer = false;

	MethodInfo _mi = null;
	ChatSegmentDefinition _def;
	
	private void Update()
	{
		if( !_onTimer ) return;
		
		_timer += Time.smoothDeltaTime;
		
		if( _timer > _kCLEAR_TIME )
		{
			_onTimer = false;
			DestroyPrevText();
		}
	}
	void ResetTimer()
	{
		_timer = 0;
		_onTimer  = true;
	}
	public void SetText( ChatDefinition def )
	{	if( def == null ) return;
		DestroyPrevText();
		_preview = ChatObject.BuildForPreview( def );
		_preview.transform.parent = _PreviewPosition;
		
		_preview.transform.localPosition = Vector3.zero;
		
		_preview.SetActiveCollider( false );
		
		ResetTimer();

		bool isSetting = false;
		// The first segment with a non-empty MethodName wins and later ones are ignored.
		foreach( ChatSegmentDefinition d in def.Sentence )
		{
			if( FindMethod( d ) )
			{
				isSetting = true;
				_def = d;
				break;
			}
		}
		_collider.enabled = isSetting;
	}
	
	void DestroyPrevText()
	{
		if( _preview != null && _preview.gameObject != null )
		{
			Destroy( _preview.gameObject );
			_preview = null;
			// The collider goes off with the preview it belonged to.
			_collider.enabled = false;
		}
	}
	
	bool FindMethod( ChatSegmentDefinition Def )
	{
		if( string.IsNullOrEmpty( Def.MethodName ) ) return false;
		
		if( string.IsNullOrEmpty( Def.MethodParam ) )
			_mi = typeof( ChatObjectHandler ).GetMethod( Def.MethodName );
		else
			_mi = typeof( ChatObjectHandler ).GetMethod( Def.MethodName, new System.Type[] { typeof( string ) } );
		
		return true;
	}
	
	protected void ExecuteMethod()
	{
		if( _mi == null ) return;
		if( ChatManager.IsTopDepth ) return;
		_mi.Invoke( null, new object[] { _def.MethodParam } );
	}
}
