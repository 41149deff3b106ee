// Stand-in for Unity's legacy Animation component, AnimationState and AnimationClip: nothing is
// animated; the component keeps a state for each clip added, and Play/CrossFade/Stop record which
// one is playing. A model's clips are named in its prefab text: "clips=name:seconds,name:seconds".
namespace UnityEngine
{
	public enum PlayMode { StopAll }
	public enum WrapMode { Once, Loop }
	public enum AnimationCullingType { AlwaysAnimate }
	public enum AnimationBlendMode { Blend }

	public class AnimationClip : Object
	{
		public float length;

		public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve) { }
	}

	[System.Serializable]
	public class AnimationState
	{
		public AnimationClip clip;
		public string name;
		public bool enabled;
		public float speed = 1f;
		public float time;
		public float normalizedTime;
		public float weight;
		public int layer;
		public AnimationBlendMode blendMode;
		public WrapMode wrapMode;
		public float length { get { return clip != null ? clip.length : 0f; } }
	}

	public class Animation : Behaviour, System.Collections.IEnumerable
	{
		System.Collections.Generic.List<AnimationState> _states = new System.Collections.Generic.List<AnimationState>();
		string _playing;	// the name of the state playing, or null

		public AnimationClip clip;
		public WrapMode wrapMode;
		public AnimationCullingType cullingType;

		public bool isPlaying { get { return _playing != null; } }
		public bool IsPlaying(string name) { return _playing != null && _playing == name; }

		// The default clip has a state of its own, like each clip added.
		public AnimationState this[string name]
		{
			get
			{
				AddDefaultClip();
				return Find(name);
			}
		}

		// The states as they stand now, so clips may be added or removed while they are listed.
		public System.Collections.IEnumerator GetEnumerator()
		{
			AddDefaultClip();
			return _states.ToArray().GetEnumerator();
		}

		// The clips of the model the component sits on, as its prefab text names them; each gets its
		// state the first time the states are asked for.
		[SerializeField] string clips;

		void AddDefaultClip()
		{
			if (clips != null)
			{
				string named = clips;
				clips = null;
				foreach (string entry in named.Split(','))
				{
					string[] parts = entry.Split(':');
					AnimationClip c = new AnimationClip();
					c.name = parts[0];
					c.length = float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
					AddClip(c, c.name);
				}
			}
			if (clip != null && Find(clip.name) == null) AddClip(clip, clip.name);
		}

		AnimationState Find(string name)
		{
			foreach (AnimationState s in _states) if (s.name == name) return s;
			return null;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			AnimationState s = new AnimationState();
			s.clip = clip;
			s.name = newName;
			s.wrapMode = wrapMode;
			_states.Add(s);
		}

		public void RemoveClip(string clipName)
		{
			AnimationState s = Find(clipName);
			if (s == null) return;
			_states.Remove(s);
			if (_playing == clipName) _playing = null;
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = this[name];
			return s != null ? s.clip : null;
		}

		// Plays the default clip; false when there is none.
		public bool Play()
		{
			if (clip == null) return false;
			return Play(clip.name);
		}
		// Plays the named clip from its start; false when the component has no clip of that name.
		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			Stop();
			s.time = 0f;
			s.normalizedTime = 0f;
			s.enabled = true;
			s.weight = 1f;
			_playing = animation;
			return true;
		}
		public bool Play(string animation, PlayMode mode) { return Play(animation); }
		// Nothing is blended: the named clip simply starts playing.
		public void CrossFade(string animation, float fadeLength) { Play(animation); }

		public void Stop()
		{
			if (_playing != null) Find(_playing).enabled = false;
			_playing = null;
		}

		public void Sample() { }
	}
}
