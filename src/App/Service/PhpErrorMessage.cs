/*
 * Holds an error reply's fields; IsErrorActionReturn is true when error_action equals the name of
 * ErrorActionType.Return.
 */
using App.Core;

namespace App.Service
{
	public class PhpErrorMessage
	{
		public string error_code;
		public string message;
		public string debug;
		public string error_action;
		public string error_option;

		public PhpErrorMessage() { }

		public bool IsErrorActionReturn { get { return error_action == ErrorActionType.Return.ToString(); } }
	}
}
