using UnityEngine;


namespace App
{
	public class AdxZipPathManager: MonoBehaviour
	{
		/// <summary>
		/// Both helpers only join a folder with the cue name; GetRiderTrans joins Rider/SE and
		/// GetRiderSp joins Rider/Trans.
		/// </summary>
		public static string GetRiderTrans(string cueName)
		{
			string path = PathManager.Combine("Rider/SE", cueName);
			return path;
		}

		public static string GetRiderSp(string cueName)
		{
			string path = PathManager.Combine("Rider/Trans", cueName);
			return path;
		}
	}
}
