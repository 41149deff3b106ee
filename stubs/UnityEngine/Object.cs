// Stand-in for Unity's object model (UnityEngine.Object, Component, Behaviour, MonoBehaviour,
// GameObject, Transform): a first skeleton, filled in by the engine stand-in's part 1.
namespace UnityEngine
{
	public class Object
	{
		public string name;
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform;
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class ScriptableObject : Object
	{
	}

	public sealed class GameObject : Object
	{
		public Transform transform;
	}

	public class Transform : Component
	{
	}

	[System.AttributeUsage(System.AttributeTargets.Field)]
	public sealed class SerializeField : System.Attribute
	{
	}
}
