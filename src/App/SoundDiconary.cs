/*
 * Maps sound-effect and music ids to cue-name strings through two dictionaries filled once by the
 * static constructor, so the lookups need no setup call.
 */
using UnityEngine;
using System.Collections.Generic;

namespace App
{
	public static class SoundDiconary
	{
		static Dictionary<SeId, string> se;
		static Dictionary<BgmId, string> bgm;

		public static string GetSeCueName(SeId id)
		{
			// The indexer throws KeyNotFoundException for an id missing from the table, and
			// SeId.None returns null.
			return se[id];
		}

		public static string GetBgmCueName(BgmId id)
		{
			return bgm[id];
		}

		static SoundDiconary()
		{
			// Several ids share one cue: Click and OkOrSkip both give SE0003, and MenuSelect and
			// WindowOpen both give SE0005.
			se = new Dictionary<SeId, string>
			{
				{ SeId.None, null },
				{ SeId.ResultNumber, "SE0001" },
				{ SeId.Click, "SE0003" },
				{ SeId.Info, "SE0002" },
				{ SeId.OkOrSkip, "SE0003" },
				{ SeId.StrongOk, "SE0004" },
				{ SeId.MenuSelect, "SE0005" },
				{ SeId.Unselectable, "SE0006" },
				{ SeId.CancelOrBack, "SE0007" },
				{ SeId.WindowOpen, "SE0005" },
				{ SeId.WindowClose, "SE0009" },
				{ SeId.Swipe, "SE0011" },
				{ SeId.Sortie, "SE0089" },
			};

			bgm = new Dictionary<BgmId, string>
			{
				{ BgmId.None, null },
				{ BgmId.Title, "BGM0001" },
			};
		}
	}
}
