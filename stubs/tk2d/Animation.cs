// Stand-in for 2D Toolkit's sprite animation (tk2dSpriteAnimator, tk2dUISpriteAnimator and the
// animation library, clips and frames): the animator keeps its playing clip and frame, steps through
// the clip's frames over the engine's frames (setting them on the sprite beside it), and raises
// AnimationCompleted after the last frame. Nothing is drawn.
using System;
using UnityEngine;

public class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
}

public class tk2dSpriteAnimationClip
{
	public string name;
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	public float fps = 30;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	[SerializeField] private tk2dSpriteAnimation library;
	[SerializeField] private int defaultClipId;
	private tk2dSpriteAnimationClip currentClip;
	private int frame;
	private float clipTime;
	private bool playing;

	/// <summary>Speed factor of playback (1 plays at the clip's rate).</summary>
	public float MotionSpeed = 1;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	/// <summary>The clip played last, or the library's default clip before any was played.</summary>
	public tk2dSpriteAnimationClip CurrentClip
	{
		get
		{
			if (currentClip == null && library != null && defaultClipId >= 0 && defaultClipId < library.clips.Length) return library.clips[defaultClipId];
			return currentClip;
		}
	}

	/// <summary>Plays the current clip from its start, or the library's default clip when none was played yet.</summary>
	public void Play()
	{
		if (currentClip == null && library != null && defaultClipId >= 0 && defaultClipId < library.clips.Length)
			currentClip = library.clips[defaultClipId];
		clipTime = 0;
		playing = currentClip != null;
		SetFrame(0);
	}

	/// <summary>Plays the library's clip of that name from its start; without such a clip the animator stops.</summary>
	public void Play(string name)
	{
		currentClip = null;
		if (library != null)
		{
			foreach (tk2dSpriteAnimationClip clip in library.clips)
			{
				if (clip != null && clip.name == name) currentClip = clip;
			}
		}
		clipTime = 0;
		playing = currentClip != null;
		SetFrame(0);
	}

	public void Stop()
	{
		playing = false;
	}

	public void StopAndResetFrame()
	{
		Stop();
		SetFrame(0);
	}

	public void SetFrame(int currFrame)
	{
		frame = currFrame;
		if (currentClip == null || frame < 0 || frame >= currentClip.frames.Length) return;
		tk2dSpriteAnimationFrame f = currentClip.frames[frame];
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (f != null && sprite != null) sprite.SetSprite(f.spriteCollection, f.spriteId);
	}

	protected virtual float DeltaTime
	{
		get { return Time.deltaTime; }
	}

	void Update()
	{
		if (!playing || currentClip == null) return;
		clipTime += DeltaTime * MotionSpeed;
		int next = (int)(clipTime * currentClip.fps);
		if (next >= currentClip.frames.Length)
		{
			playing = false;
			SetFrame(currentClip.frames.Length - 1);
			if (AnimationCompleted != null) AnimationCompleted(this, currentClip);
		}
		else if (next != frame)
		{
			SetFrame(next);
		}
	}
}

/// <summary>An animator timed by the UI clock (tk2dUITime).</summary>
public class tk2dUISpriteAnimator : tk2dSpriteAnimator
{
	protected override float DeltaTime
	{
		get { return tk2dUITime.deltaTime; }
	}
}
