/*
 * Awake flattens the local bounds of each child skinned mesh renderer onto z = 0, keeping only
 * their x and y center and extents.
 */
using UnityEngine;

public class ACC_CheckBounds : MonoBehaviour
{		
	void Awake()
	{
		var skinned_mesh_renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
		if(skinned_mesh_renderers != null)
		{
			for(int i=0;i<skinned_mesh_renderers.Length;++i)
			{
				var center = skinned_mesh_renderers[i].localBounds.center;
				center.z = 0;
				
				var size = skinned_mesh_renderers[i].localBounds.extents;
				size.z = 0;
				
				skinned_mesh_renderers[i].localBounds = new Bounds(center, size * 2);
			}
		}
	}
}
