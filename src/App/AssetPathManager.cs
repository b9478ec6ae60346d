/*
 * Builds full project asset paths under "assets/resources/ab" or "assets/artwork/resources/ab" for
 * prefabs, sprites and images, ending in a file name. No name is lowercased, so the caller's
 * casing is kept. Several paths repeat the folder name as the file name, and some add ".prefab"
 * while image paths either add ".png" or take the extension from the caller. Every method formats
 * one string and keeps no state.
 */
using UnityEngine;
namespace App
{
	public class AssetPathManager : MonoBehaviour
	{
		public static string GetSpriteStudio(string projName, string animName)
		{
			return string.Format("assets/resources/ab/public/basic/ss/{0}/prefab/{1}.prefab", projName, animName);
		}
		public static string GetEffectPrefab(string effectPrefabName)
		{
			string text = PathManager.ConvertEffectPrefabToDirName(effectPrefabName);
			// The folder comes from the converted name but the file keeps the unconverted prefab
			// name.
			return string.Format("assets/artwork/resources/ab/public/add/effect/effectprefab/{0}/{1}.prefab", text, effectPrefabName);
		}
		public static string GetPrefabBase(string prefabName)
		{
			// Placeholder {0} is used twice, so "Home" gives
			// "assets/resources/ab/private/base/Home/Home.prefab".
			return string.Format("assets/resources/ab/private/base/{0}/{0}.prefab", prefabName);
		}
		public static string GetPrefabPackage(string prefabName)
		{
			return string.Format("assets/resources/ab/public/basic/prefab/ui/package/{0}.prefab", prefabName);
		}
		public static string GetPrefabModule(string prefabName)
		{
			return string.Format("assets/resources/ab/public/basic/prefab/ui/module/{0}.prefab", prefabName);
		}
		public static string GetPrefabParts(string prefabName)
		{
			return string.Format("assets/resources/ab/public/basic/prefab/ui/parts/{0}.prefab", prefabName);
		}
		public static string GetPrefabChar3d(string prefabName)
		{
			return string.Format("assets/artwork/resources/ab/private/character/{0}/{0}.prefab", prefabName);
		}
		/// <summary>
		/// The caller's assetName must hold any file extension, since none is added here.
		/// </summary>
		public static string GetSpritePublicAdd(string abName, string assetName)
		{
			return string.Format("assets/resources/ab/public/add/images/{0}/{1}", abName, assetName);
		}
		public static string GetSpritePublicBasic(string abName, string assetName)
		{
			return string.Format("assets/resources/ab/public/basic/images/{0}/{1}", abName, assetName);
		}
		public static string GetSpritePublicAddMulti(string abName, string assetName)
		{
			return string.Format("assets/resources/ab/public/add/images/{0}/{1}", abName, assetName);
		}
		public static string GetSpritePublicBasicMulti(string abName, string assetName)
		{
			return string.Format("assets/resources/ab/public/basic/images/{0}/{1}", abName, assetName);
		}
		public static string GetSpriteCard()
		{
			// Always gives "assets/resources/ab/public/basic/images/global/CharaSlot.png".
			return string.Format("assets/resources/ab/public/basic/images/{0}/{1}", "global", "CharaSlot.png");
		}
		public static string GetSpriteRiderDeck(string unitId)
		{
			// The format lists {1} before {0}, so "u01" gives ".../character/u01/deck_u01.png";
			// the icon getter differs only by the "icon" prefix.
			return string.Format("assets/artwork/resources/ab/private/character/{1}/{0}_{1}.png", "deck", unitId);
		}
		public static string GetSpriteRiderIcon(string unitId)
		{
			return string.Format("assets/artwork/resources/ab/private/character/{1}/{0}_{1}.png", "icon", unitId);
		}
		public static string GetSpriteAdvBg(string abName)
		{
			return string.Format("assets/resources/ab/private/adv/background/{0}/{0}.png", abName);
		}
		public static string GetSpriteAdvChar(string abName)
		{
			return string.Format("assets/resources/ab/private/adv/character/{0}/{0}.png", abName);
		}
	}
}
