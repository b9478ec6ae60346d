using System;

namespace App.Util
{
	/// <summary>
	/// A countdown in whole seconds. It counts down on the engine's unscaled clock while started,
	/// and keeps its remaining time while stopped.
	/// </summary>
	public class Timer
	{
		/// <summary>the full length in seconds</summary>
		public int time { get; private set; }

		private float remainAtStart;
		private float startedAt;
		private bool isRunning;

		public void Initialize(int time)
		{
			Initialize(time, time);
		}

		public void Initialize(int time, int remainTime)
		{
			this.time = time;
			this.remainAtStart = remainTime;
			this.isRunning = false;
		}

		/// <summary>A timer of the given length that began at date (server time).</summary>
		public void Initialize(DateTime date, int time)
		{
			var elapsed = (AppTime.Now - date).TotalSeconds;
			Initialize(time, (int)Math.Ceiling(time - elapsed));
		}

		public void Start()
		{
			if (isRunning)
			{
				return;
			}
			startedAt = UnityEngine.Time.realtimeSinceStartup;
			isRunning = true;
		}

		public void Stop()
		{
			if (!isRunning)
			{
				return;
			}
			remainAtStart = RemainSeconds();
			isRunning = false;
		}

		private float RemainSeconds()
		{
			float remain = remainAtStart;
			if (isRunning)
			{
				remain -= UnityEngine.Time.realtimeSinceStartup - startedAt;
			}
			return remain > 0f ? remain : 0f;
		}

		/// <summary>seconds left, rounded up</summary>
		public int remainTime
		{
			get { return (int)Math.Ceiling(RemainSeconds()); }
		}

		public bool isFinished
		{
			get { return remainTime <= 0; }
		}
	}
}
