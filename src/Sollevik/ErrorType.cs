/*
 * Declares integer error codes as public constants. Most sit in blocks of a hundred within
 * 10000–10403 and 20000–20003; 23000, 500, -1001 and 123456789 lie outside those blocks, so a
 * range test over the blocks does not catch them.
 */
using Sollevik;

namespace Sollevik
{
	//API領域
	public class ErrorType
	{
		//ARGUMENT ERROR
		public const int InvalidParameters = 10000;

		public const int InvalidCredentials = 10001;

		public const int InvalidSession = 10002;

		public const int InvalidAccountRecoveryToken = 10003;

		public const int InvalidEmailValidationToken = 10004;

		public const int InvalidSnsCredential = 10005;

		//Class Presence Process
		public const int NotFound = 10100;

		public const int NotLoadedYet = 10101;

		public const int NotAuthenticated = 10102;

		public const int NotAuthorized = 10103;

		public const int MissingAppIdOrPlatform = 10200;

		public const int MissingSessionId = 10201;

		public const int MissingDeviceToken = 10202;

		public const int NothingToUpdate = 10300;

		public const int AlreadyExists = 10301;

		/// <summary>
		/// Declared among the 103xx codes but numbered outside every block, so compare against this
		/// constant directly.
		/// </summary>
		public const int DuplicateEntry = 23000;

		public const int InvalidReceipt = 10401;

		public const int InvalidProduct = 10402;

		public const int AlreadyProcessedTransaction = 10403;

		public const int ServiceNotFound = 20000;

		public const int MethodNotFound = 20001;

		public const int InvalidModel = 20003;

		public const int Timeout = -1001;

		public const int Server = 500;

		public const int UserCancel = 123456789;
	}
}
