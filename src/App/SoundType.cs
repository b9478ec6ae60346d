/*
 * Sound kinds; None is -1, so Se starts at 0.
 */
using UnityEngine;

namespace App
{
	public enum SoundType
	{
		None = -1,

		Se,
		Bgm,
		DownloadSe,
		DownloadBgm
	}
}
