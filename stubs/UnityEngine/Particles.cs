// Stand-in for Unity's ParticleSystem and the older ParticleEmitter: nothing is emitted; Play and
// Stop record whether the system is playing.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float startSize = 1f;
		public float startSpeed = 5f;
		public float startRotation;
		public float playbackSpeed = 1f;
		public float time;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Play(bool withChildren) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Clear() { }
	}

	public class ParticleEmitter : Component
	{
		public void ClearParticles() { }
	}
}
