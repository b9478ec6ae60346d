// Stand-in for CRI Sofdec (CRI Mana) in Unity: CriManaMovieController and CriMana.Player. No movie
// is decoded or shown: a started player plays until the next frame of the engine's frame loop and
// then reports PlayEnd. The controller starts its player on Start when playOnStart is set, as the scenes
// that hold a movie set it.
using UnityEngine;

namespace CriMana
{
	public class Player
	{
		public enum Status
		{
			Stop,
			Dechead,
			WaitPrep,
			Prep,
			Ready,
			Playing,
			PlayEnd,
			Error,
			StopProcessing,
		}

		private int startFrame;

		public Status status { get; private set; }

		public void Start()
		{
			status = Status.Playing;
			startFrame = Time.frameCount;
		}

		public void Stop()
		{
			status = Status.Stop;
		}

		/// <summary>One frame of playback: a playing movie reaches its end.</summary>
		internal void Update()
		{
			if (status == Status.Playing && Time.frameCount > startFrame)
			{
				status = Status.PlayEnd;
			}
		}
	}
}

public class CriManaMovieController : MonoBehaviour
{
	public bool playOnStart = true;

	public CriMana.Player player { get; private set; } = new CriMana.Player();

	private void Start()
	{
		if (playOnStart)
		{
			Play();
		}
	}

	private void Update()
	{
		player.Update();
	}

	public void Play()
	{
		player.Start();
	}

	public void Stop()
	{
		player.Stop();
	}
}
