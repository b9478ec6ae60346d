using System;
using UnityEngine;
using BattleScene.UI;
using BattleScene.Logic;

namespace BattleScene.Logic
{
	/// <summary>
	/// バトル設定情報クラス
	/// </summary>
	[Serializable]
	public class BattleConfigData
	{
		// バトルスピード(1 or 2 or 3倍速）
		public int			battleSpeed;
		// オートモードのON/off
		public bool			battleAutoMode;
	}
}
