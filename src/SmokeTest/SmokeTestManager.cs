using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SmokeTest
{
	/// <summary>
	/// Driver of an unattended smoke-test run. While a run is on, result and confirm screens ask it
	/// to press their default button after a delay so the run moves through them by itself; with no
	/// run switched on (the normal case) TrySimple does nothing.
	/// </summary>
	public class SmokeTestManager
	{
		private static readonly Dictionary<string, SmokeTestManager> instances = new Dictionary<string, SmokeTestManager>();

		public string Name { get; private set; }

		/// <summary>スモークテスト実行中か</summary>
		public bool IsRunning { get; set; }

		private SmokeTestManager(string name)
		{
			Name = name;
		}

		public static SmokeTestManager GetInstance(string name)
		{
			SmokeTestManager instance;
			if (!instances.TryGetValue(name, out instance))
			{
				instance = new SmokeTestManager(name);
				instances.Add(name, instance);
			}
			return instance;
		}

		/// <summary>
		/// 実行中なら delay 秒後に action を呼ぶ
		/// </summary>
		public void TrySimple(Action action, float delay = 0f)
		{
			if (!IsRunning || action == null)
			{
				return;
			}
			Singleton<GameManager>.Instance.StartCoroutine(Run(action, delay));
		}

		private static IEnumerator Run(Action action, float delay)
		{
			if (delay > 0f)
			{
				yield return new WaitForSeconds(delay);
			}
			action();
		}
	}
}
