/*
 * A lazily created singleton MonoBehaviour that plays a movie file full-screen through Handheld
 * and then calls the one-shot OnFinished callback. Inst creates a "_MovieManager" GameObject when
 * no instance exists. Awake and OnDestroy keep the static reference matched to the live instance.
 */
using UnityEngine;
using System.Collections;

public class MovieManager : MonoBehaviour
{
    private const string	_kTAG = "[ Movie Manager ] ";
    private static MovieManager	_inst = null;
    public static MovieManager	Inst
    {
        get
        {
			// AddComponent runs Awake immediately, so _inst is already set when the assignment
			// below happens.
			if (_inst == null)
			{
				GameObject go = new GameObject("_MovieManager");
				_inst = go.AddComponent<MovieManager>();
			}
            return _inst;
        }
    }

    private void Awake()
    {
        _inst = this;
    }

    void OnDestroy()
    {
        _inst = null;
    }
    public void Play (string path)
	{
		if (Config.IsDebug)
		{
			Debug.Log(string.Format("{0}{1}", _kTAG, path));
		}
        StartCoroutine(PlayStreamingVideo("file://" + path));
	}

	public VoidDelegate OnFinished { get; set; }

	IEnumerator PlayStreamingVideo(string path)
	{
		if (Config.IsDebug)
		{
			Debug.Log(string.Format("{0}{1}", _kTAG, path));
		}
        // Black background, fill scaling, and any input cancels playback. The two end-of-frame
        // waits let two frames pass after the call returns and before the callback runs.
        Handheld.PlayFullScreenMovie(path, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.Fill);
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if (Config.IsDebug)
		{
			Debug.Log(string.Format("{0}Video playback completed", _kTAG));
		}

		ExeOnFinish();
	}

	private void ExeOnFinish()
	{
		if (OnFinished != null)
		{
			VoidDelegate callback = OnFinished;
			// The callback is cleared before it runs, so each one fires once and must be set again
			// before the next Play.
			OnFinished = null;
			callback();
		}
	}
}
