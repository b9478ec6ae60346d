// Stand-in for CRI Sofdec (CRI Mana) in Unity: CriManaMovieController and CriMana.Player. No movie
// is decoded or shown: a started player plays a blank movie of MovieSeconds in the engine's frame
// loop and then reports PlayEnd. The controller starts its player on Start when playOnStart is set,
// as the scenes that hold a movie set it.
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

		/// <summary>Seconds a movie plays: no movie file is here, so each is a blank one of this length.</summary>
		private const float MovieSeconds = 1f;

		private float startTime;

		public Status status { get; private set; }

		public void Start()
		{
			status = Status.Playing;
			startTime = Time.time;
		}

		public void Stop()
		{
			status = Status.Stop;
		}

		/// <summary>One frame of playback: a playing movie reaches its end.</summary>
		internal void Update()
		{
			if (status == Status.Playing && Time.time >= startTime + MovieSeconds)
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
