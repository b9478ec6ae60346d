/*
 * Records a closed floor's id, name, round and closing date.
 */
using System;

namespace App.Model
{
	public class GcFloorLog
	{
		public int floor_id;
		public string floor_name;
		public int round;	// 周回数
		public DateTime close_date;
	}
}
