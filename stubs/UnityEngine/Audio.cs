// Stand-in for Unity's AudioSource, AudioClip and AudioSettings: nothing is heard; the source keeps
// its clip and settings and Play/Pause/Stop record whether it is playing.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public float time;
		public bool playOnAwake = true;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; time = 0f; }
		public void PlayOneShot(AudioClip clip) { }
	}

	public static class AudioSettings
	{
		// Seconds of the audio clock: it runs with the frame loop's unscaled time.
		public static double dspTime { get { return Time.unscaledTime; } }
	}
}
