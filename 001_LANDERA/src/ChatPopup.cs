/*
 * Manages the chat popup's pinned notices and helpers that size a UI item's collider. Init draws
 * the notices from ChatCommunicator.NoticeEntries and subscribes CheckNotice to OnNoticeUpdate,
 * and Exit removes that handler, so the two calls pair. CheckNotice rebuilds the notice column
 * only when the entry count changes, stacks the notices downward, then moves the notice panel, the
 * notice content and the top scroll mask by the stack's height. The bounds helpers walk an item's
 * transform tree, gather mesh bound corners in the item's local space and fit its box collider to
 * them.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChatPopup : Popup
{
	[SerializeField] tk2dSlicedSprite	_background;
	[SerializeField] GameObject			_tabbar;
	[SerializeField] tk2dUIItem[]		_colliders;
	[SerializeField] tk2dSlicedSprite[]	_inputSize;
	[SerializeField] GameObject			_mask;
	
	[SerializeField] tk2dUIScrollableArea	_scroll2;
	[SerializeField] tk2dSlicedSprite		_scrollBG2;
	[SerializeField] GameObject				_scorllTopMask2;
	[SerializeField] GameObject				_scorllBottomMask2;
	[SerializeField] tk2dUIScrollbar		_scrollBar2;
	[SerializeField] tk2dSlicedSprite		_scrollBarBG2;

	[SerializeField] GameObject           _scrollGO;

	[SerializeField] tk2dUIScrollableArea	_scroll;
	[SerializeField] tk2dSlicedSprite		_scrollBG;
	[SerializeField] GameObject				_scorllTopMask;
	[SerializeField] GameObject				_scorllBottomMask;
	[SerializeField] tk2dUIScrollbar		_scrollBar;
	[SerializeField] tk2dSlicedSprite		_scrollBarBG;

	[SerializeField] GameObject[] _masks;

	/// <summary>
	/// Together with _noticeCount, records what the last rebuild produced; _noticeCount equals
	/// _noticeList.Count after each rebuild.
	/// </summary>
	private List<ChatObject> _noticeList = new List<ChatObject>();
	private int _noticeCount = 0;

	[SerializeField] GameObject _noticeTr;
	[SerializeField] Transform _noticeContent;
	private float _pivot;
	private readonly float _kYOffset = 20;

	public Transform iOSBlock;

	public ChatManager manager;

	/// <summary>
	/// Sign patterns for the eight corners of a box; scaling a mesh's extents by each one and
	/// adding the centre yields every corner of its bounds.
	/// </summary>
	private static readonly Vector3[] boxExtents = new Vector3[] {
		new Vector3(-1, -1, -1),
		new Vector3( 1, -1, -1),
		new Vector3(-1,  1, -1),
		new Vector3( 1,  1, -1),

		new Vector3(-1, -1, 1),
		new Vector3( 1, -1, 1),
		new Vector3(-1,  1, 1),
		new Vector3( 1,  1, 1)
	};

	void Awake()
	{
		// Stays hidden until CheckNotice finds at least one fixed-start notice.
		_noticeTr.SetActive( false );
	}
	public void CheckNotice()
	{
		// A rebuild happens only when the entry count differs from the count built last time.
		if( ChatCommunicator.NoticeEntries.Count != _noticeCount  )
		{
			foreach( ChatObject c in _noticeList )
				Destroy( c.gameObject );

			_noticeCount = 0;
			_noticeList.Clear();

			foreach( ChatDefinition c in ChatCommunicator.NoticeEntries.Values )
			{
				// Only System_Fixed_Start entries get an object, so when other types are present
				// _noticeCount stays below the entry count and the next call rebuilds again.
				if( c.ActionType == ECHAT_ACTION.System_Fixed_Start )
				{
					ChatObject obj = ChatObject.Build( c, 0 );
					obj.transform.parent = _noticeContent;
					_noticeList.Add( obj );
					_noticeCount++;
				}
				else if( c.ActionType == ECHAT_ACTION.System_Fixed_End )
				{
				}
			}

			if( _noticeCount > 0 )
			{
				_noticeTr.SetActive( true );
				Vector3 pos = Vector3.zero;
				// Each notice sits directly below the previous one; e.g. heights 30 and 40 place
				// them at y 0 and -30 and leave pos.y at -70.
				foreach( ChatObject obj in _noticeList )
				{
					obj.transform.localPosition = pos;
					pos.y -= obj.GetHeight();
				}
				_noticeTr.transform.SetLocalY( pos.y );
				// With pos.y at -70, f is 85: the content moves to 85 and the top mask to -90,
				// five below.
				float f = Mathf.Abs( pos.y ) + 15;
				_noticeContent.SetLocalY( f );
				_scorllTopMask.SetLocalY( -f - 5 );
			}
			else
			{
				_noticeTr.SetActive( false );
				_scorllTopMask.SetLocalY( 0 );
			}

		}
	}
	
	public override void Init()
	{
		CheckNotice();
		// The handler removed in Exit, so each Init should be matched by an Exit.
		ChatCommunicator.OnNoticeUpdate += CheckNotice;
	}

	public override void Exit()
	{
		// The toggle button is reset and the notice handler removed even when this popup has
		// already been destroyed.
		if( manager != null )
			manager.toggleBtn.IsOn = false;
		ChatCommunicator.OnNoticeUpdate -= CheckNotice;

		// Unity's bool check is false once the object is destroyed, so the pop runs only on a live
		// popup.
		if( this )
		{
			PopupUIManager.Shared.ListPop(this, true);
		}	
	}
	
	private void FixColliderBounds (tk2dUIItem item)
	{
		// The box covers renderers under the item and under each extra root, skipping ignored
		// transforms and their subtrees, all measured in the item's local space.
		HashSet<Transform> ignoreItems = new HashSet<Transform>(item.editorIgnoreBounds);
		Transform root = item.transform;
		Collider col = item.collider;
		Bounds bounds = GetRendererBoundsInChildren(root, ignoreItems, root, false);
		foreach (Transform extraRoot in item.editorExtraBounds)
		{
			if (extraRoot != null) {
				Bounds b = GetRendererBoundsInChildren(root, ignoreItems, extraRoot, false);
				// An extra root with no meshes gives zero-size bounds at the origin, which
				// Encapsulate would otherwise stretch the box to include.
				if (b.size != Vector3.zero) {
					bounds.Encapsulate(b);
				}
			}
		}
		
		BoxCollider boxCollider = col as BoxCollider;
		if (boxCollider != null) {
			// Only x and y are fitted; the box keeps its existing depth and z centre.
			bounds.size = new Vector3(bounds.size.x, bounds.size.y, boxCollider.size.z);
			bounds.center = new Vector3(bounds.center.x, bounds.center.y, boxCollider.center.z);
			boxCollider.size = bounds.size;
			boxCollider.center = bounds.center;
		}
		
	}
	/// <summary>
	/// minMax[0] and minMax[1] carry the running minimum and maximum corner in root space across
	/// the recursion; an ignored transform is skipped together with its whole subtree.
	/// </summary>
	private void GetRendererBoundsInChildren(Matrix4x4 rootWorldToLocal, Vector3[] minMax, HashSet<Transform> ignoreItems, Transform t, bool includeAllChildren)
	{
		if (ignoreItems.Contains(t) == false)
		{
			MeshFilter meshFilter = t.GetComponent<MeshFilter>();
			if (meshFilter != null && meshFilter.sharedMesh != null)
			{
				Bounds _meshBounds = meshFilter.sharedMesh.bounds;
				// Maps points from this transform's space through world space into the root's
				// local space.
				Matrix4x4 xformSelfToRootMatrix = rootWorldToLocal * t.localToWorldMatrix;
				for (int i = 0; i < 8; ++i)
				{
					// E.g. centre (0,0,0), extents (2,1,0) and pattern (-1,1,-1) give the corner
					// (-2,1,0).
					Vector3 point = _meshBounds.center + Vector3.Scale(_meshBounds.extents, boxExtents[i]);
					Vector3 tx = xformSelfToRootMatrix.MultiplyPoint(point);
					
					minMax[0] = Vector3.Min(minMax[0], tx);
					minMax[1] = Vector3.Max(minMax[1], tx);
				}
			}
			
			for (int i = 0; i < t.childCount; ++i)
			{
				Transform child = t.GetChild(i);
				// skip any child with a collider - they're most likely a clickable touch item, which wants nothing to do with everyone else
				if (!includeAllChildren) 
				{
					if (child.collider != null) 
					{
						continue;
					}
				}
				GetRendererBoundsInChildren(rootWorldToLocal, minMax, ignoreItems, child, includeAllChildren);
			}
		}
	}
	
	private Bounds GetRendererBoundsInChildren(Transform root, HashSet<Transform> ignoreItems, Transform transform, bool includeAllChildren)
	{
		Vector3 maxValue = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		// Max starts at float.MinValue and min at float.MaxValue, so the first corner found
		// replaces both.
		Vector3 minValue = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		
		Vector3[] minmax = {minValue, maxValue};
		GetRendererBoundsInChildren(root.worldToLocalMatrix, minmax, ignoreItems, transform, includeAllChildren);
		
		Bounds _bounds = new Bounds();
		// If no mesh was found the seeds are unchanged and a zero-size Bounds at the origin is
		// returned.
		if (minmax[0] != minValue && minmax[1] != maxValue)
		{
			_bounds.SetMinMax(minmax[0], minmax[1]);
		}
		return _bounds;
	}
}
