/*
 * Response model for the battle list request, carrying cleared battles and missions.
 */
using System.Collections.Generic;
using App.Model;

namespace App.Service
{
	/// <summary>
	/// バトルリスト用。
	/// </summary>
	public class ResponseBattleList : CommonResponse
	{
		public List<Battle> battles;			// クリアした各バトルのリスト。

		public List<Mission> missions;			// ミッションリスト。
	}
}
