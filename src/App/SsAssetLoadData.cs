/*
 * Load data whose constructor derives the bundle and asset paths from a project name and an
 * animation name; SsProjectName and SsAnimName are not set by it, and GetInfoText returns an empty
 * string.
 */
using UnityEngine;

namespace App
{
	public class SsAssetLoadData : GameObjectLoadData
	{
		public SsAssetLoadData(string projName, string animName)
		{
			AbRelativePath = AbPathManager.GetSpriteStudio(projName);
			AssetRelativePath = AssetPathManager.GetSpriteStudio(projName, animName);
		}

		public string SsProjectName
		{
			get;
			set;
		}
		
		public string SsAnimName
		{
			get;
			set;
		}

		public override string GetInfoText()
		{
			string info = string.Empty;

			return info;
		}
	}
}
