using UnityEngine;


namespace App
{
	public class AdxZipPathManager: MonoBehaviour
	{
		/// <summary>
		/// Both helpers only join a folder with the cue name; GetRiderTrans joins Rider/Trans and
		/// GetRiderSp joins Rider/SE.
		/// </summary>
		public static string GetRiderTrans(string cueName)
		{
			return PathManager.Combine("Rider/Trans", cueName);
		}

		public static string GetRiderSp(string cueName)
		{
			return PathManager.Combine("Rider/SE", cueName);
		}
	}
}
