/*
 * Pops up a timed hint for one tool. Show activates the hint, hides the other tools' panels and
 * starts the in animation with a countdown of _showTime seconds. When the countdown ends or the
 * hint is clicked, Hide starts the out animation, and Update deactivates the object once that
 * finishes. All timing uses real time, so it keeps running while the game is paused.
 */
using System;
using UnityEngine;

public class ControlInfoHint : MonoBehaviour
{
	[Serializable]
	public class InfoMsg
	{
		public ETool toolType;

		public GameObject infoRoot;
	}

	[SerializeField]
	private float _showTime = 6f;

	[SerializeField]
	private InfoMsg[] _msgs;

	[SerializeField]
	private Animation _animator;

	[SerializeField]
	private string _inClip;

	[SerializeField]
	private string _outClip;

	private float lastTime;

	private float timer;

	private bool playingOut;

	private void Awake()
	{
		Core.Utility.Misc.SetActiveRecursively(base.gameObject, false);
	}

	private void GUI_Clicked()
	{
		Hide();
	}

	public void Show(ETool forTool)
	{
		Core.Utility.Misc.SetActiveRecursively(base.gameObject, true);
		InfoMsg[] msgs = _msgs;
		foreach (InfoMsg infoMsg in msgs)
		{
			if (infoMsg.toolType != forTool)
			{
				// The matching tool's panel is left as the recursive activation above set it.
				Core.Utility.Misc.SetActiveRecursively(infoMsg.infoRoot, false);
			}
		}
		_animator.Play(_inClip);
		// Sampling applies the clip's first frame at once.
		_animator.Sample();
		timer = _showTime;
		playingOut = false;
		lastTime = Time.realtimeSinceStartup;
	}

	public void Hide()
	{
		if (!playingOut && base.gameObject.active)
		{
			_animator.Play(_outClip);
			playingOut = true;
		}
	}

	private void Update()
	{
		float elapsed = Time.realtimeSinceStartup - lastTime;
		lastTime = Time.realtimeSinceStartup;
		bool stillPlaying = false;
		// With the time scale near zero the Animation component does not advance, so each state is
		// stepped by hand with real elapsed time and clamped to [0, length]. Playback counts as
		// finished when every state reaches its end, or its start for a negative speed.
		if (Time.timeScale < 0.0001f)
		{
			if (_animator.isPlaying)
			{
				foreach (AnimationState animationState in _animator)
				{
					float step = animationState.speed * elapsed;
					animationState.time += step;
					if (step < 0f)
					{
						if (animationState.time > 0f)
						{
							stillPlaying = true;
						}
						else
						{
							animationState.time = 0f;
						}
					}
					else if (animationState.time < animationState.length)
					{
						stillPlaying = true;
					}
					else
					{
						animationState.time = animationState.length;
					}
				}
				_animator.Sample();
				if (!stillPlaying)
				{
					// Rewinding and stopping makes isPlaying false for the next frame.
					_animator.Rewind();
					_animator.Stop();
				}
			}
		}
		else
		{
			stillPlaying = _animator.isPlaying;
		}
		if (playingOut)
		{
			if (!stillPlaying)
			{
				Core.Utility.Misc.SetActiveRecursively(base.gameObject, false);
			}
		}
		else if ((timer -= elapsed) <= 0f)
		{
			Hide();
		}
	}
}
