// Stand-in for the trigger part of Unity's physics step, run each frame before Update: two enabled colliders
// on active objects touch when their world boxes overlap; a touching pair where one collider is a trigger
// and one of the two has a Rigidbody (on its object or above it) gets OnTriggerEnter on the first frame,
// OnTriggerStay on the next ones and OnTriggerExit when they part, sent to the scripts of both objects with
// the other collider. A pair whose collider is disabled, inactive or destroyed is dropped without a message.
// A box collider's box is its center and size scaled by its object's scale and moved to its position
// (rotation is not applied); another collider's box is its bounds. Physics.Raycast hits the same boxes.
// No other physics runs.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Triggers
	{
		static readonly HashSet<KeyValuePair<Collider, Collider>> _touching = new HashSet<KeyValuePair<Collider, Collider>>();

		/// <summary>The enabled colliders on active objects.</summary>
		internal static List<Collider> Colliders()
		{
			List<Collider> colliders = new List<Collider>();
			foreach (GameObject go in Engine.Objects)
			{
				if (go._destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go._components)
				{
					Collider col = c as Collider;
					if (col != null && col.enabled && !col._destroyed) colliders.Add(col);
				}
			}
			return colliders;
		}

		internal static void Step()
		{
			List<Collider> colliders = Colliders();

			HashSet<KeyValuePair<Collider, Collider>> now = new HashSet<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < colliders.Count; i++)
			{
				Collider a = colliders[i];
				Bounds ba = WorldBox(a);
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider b = colliders[j];
					if (!a.isTrigger && !b.isTrigger) continue;
					if (Body(a) == null && Body(b) == null) continue;
					if (Overlap(ba, WorldBox(b))) now.Add(new KeyValuePair<Collider, Collider>(a, b));
				}
			}

			foreach (KeyValuePair<Collider, Collider> pair in now)
				Tell(pair, _touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach (KeyValuePair<Collider, Collider> pair in _touching)
			{
				if (now.Contains(pair)) continue;
				if (Live(pair.Key) && Live(pair.Value)) Tell(pair, "OnTriggerExit");
			}
			_touching.Clear();
			_touching.UnionWith(now);
		}

		static bool Live(Collider c)
		{
			return !c._destroyed && c.enabled && !c._go._destroyed && c._go.activeInHierarchy;
		}

		static void Tell(KeyValuePair<Collider, Collider> pair, string message)
		{
			if (Live(pair.Key) && Live(pair.Value)) Engine.Send(pair.Key._go, message, pair.Value);
			if (Live(pair.Key) && Live(pair.Value)) Engine.Send(pair.Value._go, message, pair.Key);
		}

		static Rigidbody Body(Collider c)
		{
			for (Transform t = c._go._transform; (object)t != null; t = t._parent)
			{
				Rigidbody r = t._go.GetComponent<Rigidbody>();
				if (r != null) return r;
			}
			return null;
		}

		internal static Bounds WorldBox(Collider c)
		{
			BoxCollider box = c as BoxCollider;
			if (box == null) return c.bounds;
			Transform t = c._go._transform;
			Vector3 scale = t.lossyScale;
			Vector3 size = Vector3.Scale(box.size, scale);
			return new Bounds(t.position + Vector3.Scale(box.center, scale), new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
		}

		static bool Overlap(Bounds a, Bounds b)
		{
			Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
			return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
		}

		internal static void Reset()
		{
			_touching.Clear();
		}
	}
}
