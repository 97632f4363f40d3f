using System;
using UnityEngine;

/// <summary>
/// On a chameleon cell's background: Run plays the colour change once and, when it has run for
/// its duration, calls the finish callbacks.
/// </summary>
public class ColorRunner : MonoBehaviour
{
	public float duration = 0.5f;

	private Action onFinish;

	public void AddFinishCallback(Action callback)
	{
		onFinish += callback;
	}

	public void Run()
	{
		Invoke("Finish", duration);
	}

	private void Finish()
	{
		if (onFinish != null) {
			onFinish();
		}
	}
}
