// Stand-in for Unity's ParticleSystem and the older ParticleEmitter: nothing is emitted; a played
// system runs one cycle of Unity's default duration (5 seconds of game time), as the one-shot effects
// the game waits for do, and is then done; Stop ends it at once.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float startSize = 1f;
		public float startSpeed = 5f;
		public float startRotation;
		public float playbackSpeed = 1f;
		public float time;
		const float kDURATION = 5f;
		float _end = float.NegativeInfinity;

		public bool isPlaying { get { return Time.time < _end; } }

		public void Play() { _end = Time.time + kDURATION; }
		public void Play(bool withChildren) { Play(); }
		public void Stop() { _end = float.NegativeInfinity; }
		public void Clear() { }
	}

	public class ParticleEmitter : Component
	{
		public void ClearParticles() { }
	}
}
