// Stand-in for Unity's colliders, Rigidbody and ContactPoint: no physics runs; they keep what is set.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public Bounds bounds;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size;
	}

	public class Rigidbody : Component
	{
		public bool useGravity = true;
		public bool isKinematic;
	}

	public struct ContactPoint
	{
		public Vector3 normal;
	}
}
