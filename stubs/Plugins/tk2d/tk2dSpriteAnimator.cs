// Stand-in for 2D Toolkit 2: tk2dSpriteAnimator, tk2dSpriteAnimation, tk2dSpriteAnimationClip (clips play for a fixed time in the frame loop).
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteAnimationClip
{
	public enum WrapMode { Loop, Once, Single }

	public string name = "";
	public float fps = 30f;
	// No frame data: a clip is this many frames long (0.5 s at 30 fps).
	public int frameCount = 15;
	public WrapMode wrapMode = WrapMode.Once;

	public float Duration { get { return fps > 0f ? frameCount / fps : 0f; } }
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	public tk2dSpriteAnimationClip GetClipByName(string name) { return Array.Find(clips, c => c != null && c.name == name); }
	public tk2dSpriteAnimationClip GetClipById(int id) { return id >= 0 && id < clips.Length ? clips[id] : null; }
}

// A Once clip runs Duration seconds, then fires AnimationEventTriggered (last frame) and AnimationCompleted.
// A Loop clip fires AnimationEventTriggered at the end of each pass and never completes.
public class tk2dSpriteAnimator : MonoBehaviour
{
	public int DefaultClipId;
	public bool playAutomatically;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;

	readonly Dictionary<string, tk2dSpriteAnimationClip> mMadeClips = new Dictionary<string, tk2dSpriteAnimationClip>();
	tk2dSpriteAnimationClip mClip;
	float mClipTime;
	bool mPlaying;

	// A property, so the engine's scene set-up leaves it empty.
	public tk2dSpriteAnimation Library { get; set; }

	public tk2dSpriteAnimationClip DefaultClip
	{
		get
		{
			tk2dSpriteAnimationClip c = Library != null ? Library.GetClipById(DefaultClipId) : null;
			return c ?? GetClipByName("default");
		}
	}

	public tk2dSpriteAnimationClip CurrentClip { get { return mClip ?? DefaultClip; } }
	// Seconds played of the current clip.
	public float ClipTimeSeconds { get { return mClipTime; } }
	public bool Playing { get { return mPlaying; } }

	// A clip the library lacks is made on first use (the clip data is not available).
	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		tk2dSpriteAnimationClip c = Library != null ? Library.GetClipByName(name) : null;
		if (c != null) return c;
		if (!mMadeClips.TryGetValue(name, out c))
		{
			c = new tk2dSpriteAnimationClip { name = name };
			mMadeClips[name] = c;
		}
		return c;
	}

	protected virtual void Start()
	{
		if (playAutomatically && !mPlaying) Play();
	}

	public void Play() { Play(mClip ?? DefaultClip); }
	public void Play(string name) { Play(GetClipByName(name)); }

	public void Play(tk2dSpriteAnimationClip clip)
	{
		PlayFromFrame(clip, 0);
	}

	public void PlayFromFrame(int frame) { PlayFromFrame(mClip ?? DefaultClip, frame); }

	public void PlayFromFrame(tk2dSpriteAnimationClip clip, int frame)
	{
		if (clip == null) return;
		mClip = clip;
		mClipTime = clip.fps > 0f ? frame / clip.fps : 0f;
		mPlaying = true;
	}

	public void Stop() { mPlaying = false; }

	public bool IsPlaying(string name) { return mPlaying && mClip != null && mClip.name == name; }

	protected virtual void Update()
	{
		if (!mPlaying || mClip == null) return;
		tk2dSpriteAnimationClip clip = mClip;
		mClipTime += Time.deltaTime;
		if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Single || mClipTime < clip.Duration) return;
		if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop)
		{
			mClipTime -= clip.Duration;
			if (AnimationEventTriggered != null) AnimationEventTriggered(this, clip, clip.frameCount - 1);
			return;
		}
		mClipTime = clip.Duration;
		mPlaying = false;
		if (AnimationEventTriggered != null) AnimationEventTriggered(this, clip, clip.frameCount - 1);
		if (AnimationCompleted != null && mClip == clip && !mPlaying) AnimationCompleted(this, clip);
	}
}
