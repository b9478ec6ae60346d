/*
 * Turns server, download and WWW failures, or explicit codes, into one error record: an ErrorCode,
 * the raw code string, a message, an option, debug text and the follow-up action a caller should
 * take. The HttpResponse constructor hands off to a private one that prefers the parsed server
 * error and falls back to the HTTP status code. The download and WWW constructors map failures to
 * download codes and localized messages. The two predicates then sort the chosen action for
 * callers.
 */
using System;
using System.Linq;
using App.Error;
using App.Service;
using UnityEngine;

namespace App.Core
{
	public class AppError
	{
		public ErrorCode code { get; protected set; }
		public string codeStr { get; protected set; }
		public string message { get; protected set; }
		public string debug { get; protected set; }
		public string option { get; protected set; }
		public ErrorActionType actionType;

		public AppError ()
		{
			this.code = ErrorCode.ApplicationError;
			this.message = string.Empty;
			this.option = string.Empty;
			this.debug = string.Empty;
			this.actionType = ErrorActionType.Title;
		}

		/// <summary>
		/// The server error message and the numeric status are both passed on, so the private
		/// constructor can choose between them.
		/// </summary>
		public AppError (HttpResponse res) :
				this (res.phpErrorMessage,
				      (int)res.header.StatusCode, res)
		{
		}

		public AppError (string codeString, string messageString)
		{
			this.codeStr = codeString;
			this.message = messageString;
			// Enum.Parse accepts a member name or a number, and throws on any other string.
			this.code = (ErrorCode)Enum.Parse (typeof(ErrorCode), codeStr);
			this.option = string.Empty;
			this.debug = string.Empty;
			this.actionType = ErrorActionType.Title;
			if (this.code == ErrorCode.RequestTimeout) {
				this.actionType = ErrorActionType.Retry;
			}
		}

		public AppError (ErrorCode code, string messageString)
		{
			this.codeStr = ((int)code).ToString ();
			this.message = messageString;
			this.code = code;
			this.option = string.Empty;
			this.debug = string.Empty;
			this.actionType = ErrorActionType.Title;
			if (this.code == ErrorCode.RequestTimeout) {
				this.actionType = ErrorActionType.Retry;
			}
		}

		public AppError (
			ErrorCode code,
			string messageString,
			ErrorActionType actionType,
			Action onRetry,
			Action onDispose)
		{
			this.message = messageString;
			this.code = code;
			this.codeStr = ((int)this.code).ToString ();
			this.option = string.Empty;
			this.debug = string.Empty;
			this.actionType = actionType;
		}

		public AppError (
			int code,
			string messageString,
			ErrorActionType actionType,
			Action onRetry = null,
			Action onDispose = null)
		{
			this.message = messageString;
			// Builds the decimal strings of every defined ErrorCode value so the int can be
			// checked before it is cast.
			var enumerable = Enum.GetValues(typeof(ErrorCode)).Cast<ErrorCode>().Select(e => ((int)e).ToString());
			// For example, an int that matches no defined value becomes Unknown, while codeStr
			// below still keeps that int's digits.
			this.code = enumerable.Contains(code.ToString()) ?
				(ErrorCode)Enum.Parse(
								typeof(ErrorCode), code.ToString()
								) : ErrorCode.Unknown;
			this.codeStr = code.ToString();
			this.option = string.Empty;
			this.debug = string.Empty;
			this.actionType = actionType;
		}

		public AppError (string codeString, string messageString, ErrorActionType actType)
		{
			this.codeStr = codeString;
			this.message = messageString;
			this.code = (ErrorCode)Enum.Parse (typeof(ErrorCode), codeStr);
			this.option = string.Empty;
			this.debug = string.Empty;
			this.actionType = actType;
		}

		private AppError (PhpErrorMessage phpError, int statusCodeInt, HttpResponse res)
		{
			// A server error supplies its own error_code string; otherwise the HTTP status number
			// is used, so both go through the same Enum.Parse.
			this.codeStr = phpError != null ? phpError.error_code : statusCodeInt.ToString ();
			this.code = (ErrorCode)Enum.Parse (typeof(ErrorCode), codeStr);
			this.message = phpError != null ? phpError.message : Singleton<LocaleTextManager>.Instance.GetText ("ERROR_SYSTEM");
			this.option = (phpError != null) ? phpError.error_option : string.Empty;
			this.debug = (phpError != null) ? phpError.debug : res.header.ToString ();
            // Precedence: an explicit server error_action wins, then a timeout code, then an empty
            // response text (both Retry), and otherwise Title.
            if (phpError != null && !String.IsNullOrEmpty(phpError.error_action)) {
                this.actionType = (ErrorActionType)Enum.Parse(typeof(ErrorActionType), phpError.error_action);
            } else if (this.code == ErrorCode.RequestTimeout) {
				this.actionType = ErrorActionType.Retry;
			} else if (res.ToString() == string.Empty) {
				this.actionType = ErrorActionType.Retry;
			} else {
				this.actionType = ErrorActionType.Title;
			}
		}

		public AppError (IDownloadOperation op)
		{
			this.code = op.GetError ();
			this.codeStr = ((int)code).ToString ();
			this.message = GetMessageDownloadError (code);
			this.option = string.Empty;
			this.debug = string.Empty;
			this.actionType = ErrorActionType.RetryAssetDownload;
		}

		public AppError (WWW www)
		{
			var error = www.error;
			// The explicit Unknown matters because WWWError2ErrorCode would map an empty error to
			// Ok.
			this.code = string.IsNullOrEmpty (error) ? ErrorCode.Unknown :
 				WWWError2ErrorCode (error);
			this.codeStr = ((int)code).ToString ();
			this.message = GetMessageDownloadError (code);
			this.option = string.Empty;
			this.debug = string.Empty;
			this.actionType = ErrorActionType.RetryWWW;
		}

		public bool IsActionRetry ()
		{
		    // Only Retry and RetryAuth count here; RetryAssetDownload and RetryWWW return false.
		    return this.actionType == ErrorActionType.Retry ||
				this.actionType == ErrorActionType.RetryAuth;
		}

		public bool IsActionTypeStopping()
		{
			// AppVersion and Quit are the only actions reported as stopping; every other action
			// returns false.
			switch (this.actionType) {
			case ErrorActionType.AppVersion:
			case ErrorActionType.Quit:
				return true;
			default:
				return false;
			}
		}

		public static ErrorCode WWWError2ErrorCode (string downloadErrorString)
		{
			// A null or empty WWW error string means the request did not fail.
			if (string.IsNullOrEmpty (downloadErrorString)) {
				return ErrorCode.Ok;
			}
			// Matching is by prefix and case-sensitive, so "403 Forbidden" maps to Forbidden,
			// while a "Timeout" appearing mid-string falls through to Unknown.
			if (downloadErrorString.StartsWith ("403")) {
				return ErrorCode.Forbidden;
			}
			if (downloadErrorString.StartsWith ("Operation timed out") || downloadErrorString.StartsWith ("Timeout")) {
				return ErrorCode.RequestTimeout;
			}
			return ErrorCode.Unknown;
		}

		public string GetMessageDownloadError (ErrorCode code)
		{
			// Any code other than Forbidden and RequestTimeout uses the unknown-load text.
			switch (code) {
			case ErrorCode.Forbidden:
				return Singleton<LocaleTextManager>.Instance.GetText ("ERROR_LOAD_FORBIDDEN");
			case ErrorCode.RequestTimeout:
				return Singleton<LocaleTextManager>.Instance.GetText ("ERROR_LOAD_REQUEST_TIMEOUT");
			case ErrorCode.Unknown:
			default:
				return Singleton<LocaleTextManager>.Instance.GetText ("ERROR_LOAD_UNKNOWN");
			}
		}
	}
}
