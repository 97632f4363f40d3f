// Stand-in for 2D Toolkit 2: tk2dSpriteAnimator, tk2dSpriteAnimationClip (clips play for a fixed time in the frame loop).
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteAnimationClip
{
	public string name = "";
	public float fps = 30f;
	// No frame data: a clip is this many frames long (0.5 s at 30 fps).
	public int frameCount = 15;

	public float Duration { get { return fps > 0f ? frameCount / fps : 0f; } }
}

// A clip runs Duration seconds, then fires AnimationEventTriggered (last frame) and AnimationCompleted.
public class tk2dSpriteAnimator : MonoBehaviour
{
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;

	readonly Dictionary<string, tk2dSpriteAnimationClip> mMadeClips = new Dictionary<string, tk2dSpriteAnimationClip>();
	tk2dSpriteAnimationClip mClip;
	float mClipTime;
	bool mPlaying;

	public tk2dSpriteAnimationClip DefaultClip { get { return GetClipByName("default"); } }

	public tk2dSpriteAnimationClip CurrentClip { get { return mClip ?? DefaultClip; } }
	// Seconds played of the current clip.
	public float ClipTimeSeconds { get { return mClipTime; } }

	// A clip is made on first use (the clip data is not available).
	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		tk2dSpriteAnimationClip c;
		if (!mMadeClips.TryGetValue(name, out c))
		{
			c = new tk2dSpriteAnimationClip { name = name };
			mMadeClips[name] = c;
		}
		return c;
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
		if (mClipTime < clip.Duration) return;
		mClipTime = clip.Duration;
		mPlaying = false;
		if (AnimationEventTriggered != null) AnimationEventTriggered(this, clip, clip.frameCount - 1);
		if (AnimationCompleted != null && mClip == clip && !mPlaying) AnimationCompleted(this, clip);
	}
}
