// Stand-in for Unity's Camera: keeps what is set and draws nothing. Camera.main is the first camera
// made that still stands and is enabled.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly System.Collections.Generic.List<Camera> _all = new System.Collections.Generic.List<Camera>();

		public float orthographicSize = 5f;
		public float aspect = 1f;
		public float nearClipPlane = 0.3f;
		public RenderTexture targetTexture;
		public Rect pixelRect;
		public Matrix4x4 worldToCameraMatrix = Matrix4x4.identity;

		public Camera() { _all.Add(this); }

		public static Camera main
		{
			get
			{
				foreach (Camera c in _all) if (c != null && c.enabled) return c;
				return null;
			}
		}
		public static Camera current { get { return main; } }
	}
}
