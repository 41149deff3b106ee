// Stand-in for the shortcut properties of Unity's Component and GameObject (renderer, collider, camera,
// animation, audio, rigidbody, particleSystem): each is the first component of that kind on the object, or null.
namespace UnityEngine
{
	public partial class Component
	{
		public Renderer renderer { get { return _go.GetComponent<Renderer>(); } }

		public Collider collider { get { return _go.GetComponent<Collider>(); } }

		public Camera camera { get { return _go.GetComponent<Camera>(); } }

		public Animation animation { get { return _go.GetComponent<Animation>(); } }

		public AudioSource audio { get { return _go.GetComponent<AudioSource>(); } }

		public Rigidbody rigidbody { get { return _go.GetComponent<Rigidbody>(); } }

		public ParticleSystem particleSystem { get { return _go.GetComponent<ParticleSystem>(); } }
	}

	public sealed partial class GameObject
	{
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public Collider collider { get { return GetComponent<Collider>(); } }

		public Animation animation { get { return GetComponent<Animation>(); } }
	}
}
