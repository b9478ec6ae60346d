/*
 * Asks an Android plugin whether the device is rooted and holds the answer once it arrives.
 * CheckRoot passes this object's name and the current activity to the plugin, which is expected to
 * call OnRootCheckFinished back with a boolean string. The returned yield instruction lets a
 * caller's coroutine wait until that callback has run, and IsRooted should only be read after
 * that.
 */
using UnityEngine;
using System.Collections;

namespace App.Core
{
	public class RootCheck : Singleton<RootCheck>
	{
	
		public RootCheck ()
		{
		}
	
		private void Awake ()
		{
			DontDestroyOnLoad (gameObject);
		}

		private bool isChecked = false;
		private bool isRooted = false;

		public bool IsRooted {
			get {
				if (!isChecked) {
					Debug.LogError ("[RootCheck] Root is not checked");
				}
				return isRooted;
			}
		}

		public YieldInstruction CheckRoot ()
		{
			Debug.Log ("[RootCheck] CheckRoot Start");
			string gameObjectName = gameObject.transform.name;
			AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject context = jc.GetStatic<AndroidJavaObject> ("currentActivity");
			AndroidJavaClass jclass = new AndroidJavaClass ("jp.sollevik.plugin.rootcheck.RootCheck");	
			jclass.CallStatic ("isRooted", gameObjectName, context); // Callback: OnRootCheckFinished
			return StartCoroutine (WaitChecked ());
		}

		protected IEnumerator WaitChecked ()
		{
			while (!isChecked) {
				yield return 0;
			}
			Debug.Log ("[RootCheck] WaitChecked End");
		}

		public void OnRootCheckFinished (string val)
		{
			Debug.Log ("[RootCheck] OnRootCheckFinished: " + val);
			// Convert.ToBoolean accepts "true" or "false" in any case; isChecked is set after it,
			// so WaitChecked ends only once isRooted holds the parsed value.
			isRooted = System.Convert.ToBoolean (val);
			isChecked = true;
		}
	}
}
