// Stand-in for Unity's Camera: draws nothing. Its cameras are orthographic and fill the screen; the
// screen-to-world conversions are computed from the camera's transform. Camera.main is the first
// enabled camera in the scene tagged "MainCamera".
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public RenderTexture targetTexture;

		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}
		public static Camera[] allCameras { get { return System.Array.FindAll(FindObjectsOfType<Camera>(), c => c.isActiveAndEnabled); } }
		// Nothing is drawn, so no camera is ever in the middle of drawing: the main camera stands for it.
		public static Camera current { get { return main; } }

		public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
		public float aspect { get { Rect r = pixelRect; return r.width / r.height; } }

		// World space to the camera's own space, in which the camera looks down -z.
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
				m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
				return m;
			}
		}

		// A screen point (pixels, and z in world units in front of the camera) in the world.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect r = pixelRect;
			float nx = (position.x - r.x) / r.width * 2f - 1f, ny = (position.y - r.y) / r.height * 2f - 1f;
			Vector3 local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, position.z);
			return transform.position + transform.rotation * local;
		}

		// The ray from the near plane at a screen point, along the camera's view.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, transform.rotation * Vector3.forward);
		}
	}
}
