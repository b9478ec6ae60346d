using System;
using System.Collections;
using UnityEngine;

namespace App.Core
{
	/// <summary>
	/// Starts coroutines from code that is no MonoBehaviour. Without an owner the routine runs on
	/// one shared runner object that survives scene changes, and StopCoroutine stops it there.
	/// </summary>
	public static class Coroutine
	{
		private class Runner : MonoBehaviour
		{
		}

		private static Runner runner;

		private static Runner GetRunner()
		{
			if (runner == null)
			{
				var obj = new GameObject("CoroutineRunner");
				UnityEngine.Object.DontDestroyOnLoad(obj);
				runner = obj.AddComponent<Runner>();
			}
			return runner;
		}

		public static UnityEngine.Coroutine BeginCoroutine(IEnumerator routine, MonoBehaviour owner = null)
		{
			MonoBehaviour target = (owner != null) ? owner : GetRunner();
			return target.StartCoroutine(routine);
		}

		public static void StopCoroutine(IEnumerator routine)
		{
			if (runner != null && routine != null)
			{
				runner.StopCoroutine(routine);
			}
		}

		/// <summary>
		/// Runs the routine to its end, then hands it to the callback.
		/// </summary>
		public static IEnumerator WaitAndCallback(IEnumerator routine, Action<IEnumerator> callback)
		{
			yield return routine;
			if (callback != null)
			{
				callback(routine);
			}
		}
	}
}
