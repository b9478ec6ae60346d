/*
 * Builds lowercased relative paths, grouped into public and private roots, from a project, prefab,
 * unit or image name, with a fixed path for the effect object and one for the card sprite. Each
 * method only formats one string, keeps no state and needs no call order. Most run the caller's
 * name through ToLower, so "Title" and "title" give the same path. The effect path first maps the
 * prefab name through PathManager.ConvertEffectPrefabToDirName and lowercases that result.
 */
using System;
using UnityEngine;
namespace App
{
	public class AbPathManager : MonoBehaviour
	{
		public static string GetSpriteStudio(string ssProjectName)
		{
			// For example, "Title" gives "public/basic/ss/title".
			return string.Format("public/basic/ss/{0}", ssProjectName.ToLower());
		}
		public static string GetEffectObject()
		{
			return "public/add/effect/effectobject";
		}
		public static string GetEffectPrefab(string effectPrefabName)
		{
			string text = PathManager.ConvertEffectPrefabToDirName(effectPrefabName);
			return string.Format("public/add/effect/effectprefab/{0}", text.ToLower());
		}
		public static string GetPrefabBase(string prefabName)
		{
			return string.Format("private/base/{0}", prefabName.ToLower());
		}
		/// <summary>
		/// Package, module and parts prefabs all resolve to the same path, so the kind of prefab
		/// does not change the result.
		/// </summary>
		public static string GetPrefabPackage(string prefabName)
		{
			return string.Format("public/basic/prefab/{0}", prefabName.ToLower());
		}
		public static string GetPrefabModule(string prefabName)
		{
			return string.Format("public/basic/prefab/{0}", prefabName.ToLower());
		}
		public static string GetPrefabParts(string prefabName)
		{
			return string.Format("public/basic/prefab/{0}", prefabName.ToLower());
		}
		public static string GetPrefabChar3d(string unitId)
		{
			return string.Format("private/character/{0}", unitId.ToLower());
		}
		public static string GetSpritePublicAdd(string abName)
		{
			return string.Format("public/add/images/{0}", abName.ToLower());
		}
		public static string GetSpritePublicBasic(string abName)
		{
			return string.Format("public/basic/images/{0}", abName.ToLower());
		}
		public static string GetSpritePublicAddMulti(string abName)
		{
			return string.Format("public/add/images/{0}", abName.ToLower());
		}
		public static string GetSpritePublicBasicMulti(string abName)
		{
			return string.Format("public/basic/images/{0}", abName.ToLower());
		}
		/// <summary>
		/// Takes no argument: the name "global" is fixed, giving "public/basic/images/global".
		/// </summary>
		public static string GetSpriteCard()
		{
			return string.Format("public/basic/images/{0}", "global");
		}
		/// <summary>
		/// The unit id is inserted without ToLower, so its casing is kept in the path, unlike the
		/// other methods here; the deck and icon getters both return this same path.
		/// </summary>
		protected static string GetSpriteRider(string unitId)
		{
			return string.Format("private/character/{0}", unitId);
		}
		public static string GetSpriteRiderDeck(string unitId)
		{
			return AbPathManager.GetSpriteRider(unitId);
		}
		public static string GetSpriteRiderIcon(string unitId)
		{
			return AbPathManager.GetSpriteRider(unitId);
		}
		public static string GetSpriteAdvBg(string abName)
		{
			return string.Format("private/adv/background/{0}", abName.ToLower());
		}
		public static string GetSpriteAdvChar(string abName)
		{
			return string.Format("private/adv/character/{0}", abName.ToLower());
		}
	}
}
