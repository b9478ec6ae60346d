/*
 * Logs an error (without throwing) when a value equals a value it must not hold, by default the
 * type's default value.
 */
using UnityEngine;

namespace BattleScene
{
	public static class BattleAssert
	{
		public static void UnexpectedCheck<T>(T value, T unexpectedValue = default(T))
		{
			if (Equals(value, unexpectedValue))
			{
				var type = typeof(T);
				// Values equal to default(T) are printed as "null", which for value types includes
				// 0 and false.
				var message = string.Format("Assert: Unexpected value is set. value[{0}] unexpectedValue[{1}] type[{2}]",
											Equals(value, default(T)) ? "null" : value.ToString(),
											Equals(unexpectedValue, default(T)) ? "null" : unexpectedValue.ToString(),
											type.ToString());
				Debug.LogErrorFormat(message);
			}
		}
	}
}
