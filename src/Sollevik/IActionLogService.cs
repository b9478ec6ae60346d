/*
 * Action logging with a user id setter and boot, tap and event logs; Sendable reports Unknown, Yes
 * or No.
 */
using System.Collections.Generic;

namespace Sollevik
{
	public enum SendableStatus
	{
		Unknown = 0,
		Yes     = 1,
		No      = 2
	}

	public interface IActionLogService
	{
		SendableStatus Sendable{ get; }
		void SetUserId(string userId);
		void LogBoot();
		void LogTap(string src, string dst);
		void LogEvent(string type, Dictionary<string, string> parameters);
	}
}
