/*
 * Turns each failure into a code, a message and an optional payload. The failure can be an
 * exception, explicit values, a Unity WWW error string or a WebException. Response bodies are read
 * as JSON of the form {"error":{code,message,payload}} through the private InnerError wrapper. Any
 * failure while reading or parsing a body gives code 99999 with the exception's message. The named
 * constants are the codes callers compare against Code.
 */
using System;
using System.Net;
using System.Collections;
using System.IO;
using JsonFx;
using UnityEngine;

namespace Sollevik
{
	public class Error
	{	
		public Error () {}
		/// <summary>
		/// Payload is left null here, unlike the (code, message) constructor.
		/// </summary>
		public Error (Exception e)
		{
			Code = 99999;
			Message = e.Message;
		}
		public Error (int code, string message)
		{
			Code = code;
			Message = message;
			Payload = new Hashtable();
		}
		public Error (int code, string message, Hashtable payload)
		{
			Code = code;
			Message = message;
			Payload = payload;
		}
		public Error (WWW www)
		{
			Message = www.error;

			// The error string is expected to start with a three-digit status. For example, "404
			// Not Found" gives Code 404 and Message "Not Found". If the string is five characters
			// or fewer, Code stays 0 and Payload stays null. If the first three characters are not
			// a number, Code stays 0 and the whole string stays as Message.
			if (www.error.Length > 5)
			{
				int code;
				bool result = Int32.TryParse(www.error.Substring(0, 3), out code);
				if (result)
				{
					Code = code;
					Message = www.error.Substring(4).TrimEnd();
				}

				Payload = new Hashtable();
			}
		}
		public Error (WebException e)
		{
			// A missing Response means no HTTP reply arrived. The WebExceptionStatus name becomes
			// the message, and the exception itself is kept under "exception" in the payload.
			if (e.Response == null)
			{
				Code = Error.NETWORK_ERROR;
				Message = e.Status.ToString();
				Hashtable payload = new Hashtable();
				payload.Add("exception", e);
				Payload = payload;
			}
			else
			{
				try
				{
					using (Stream stream = e.Response.GetResponseStream())
					using (StreamReader reader = new StreamReader(stream))
					{
						string message = reader.ReadToEnd();
						Debug.Log("Error:" + message);
						InnerError err = JsonReader.Deserialize<InnerError>(message);
						Code = err.err.Code;
						Message = err.err.Message;
						Payload = err.err.Payload;
					}
				}
				catch (Exception exception)
				{
					Code = 99999;
					Message = exception.Message;
				}
			}
		}

		/// <summary>
		/// Matches the top-level "error" key of a response body so JsonReader can deserialize the
		/// nested Error.
		/// </summary>
		private class InnerError
		{
			[JsonName("error")]
			public Error err;
		}

		[JsonName("code")]
		public int Code { get; set; }
		[JsonName("message")]
		public string Message { get; set; }
		[JsonName("payload")]
		public Hashtable Payload{ get; set; }

		public const int INVALID_PARAMETERS = 10000;
		public const int INVALID_CREDENTIALS = 10001;
		public const int INVALID_SESSION = 10002;
		public const int INVALID_ACCOUNT_RECOVERY_TOKEN = 10003;
		public const int INVALID_EMAIL_VALIDATION_TOKEN = 10004;
		public const int INVALID_SNS_CREDENTIAL = 10005;
		public const int NOT_FOUND = 10100;
		public const int NOT_LOADED_YET = 10101;
		public const int NOT_AUTHENTICATED = 10102;
		public const int NOT_AUTHORIZED = 10103;
		public const int MISSING_APP_ID_OR_PLATFORM = 10200;
		public const int MISSING_SESSION_ID = 10201;
		public const int MISSING_DEVICE_TOKEN = 10202;
		public const int NOTHING_TO_UPDATE = 10300;
		public const int ALREADY_EXISTS = 10301;
		public const int INVALID_RECEIPT = 10401;
		public const int INVALID_PRODUCT = 10402;
		public const int ALREADY_PROCESSED_TRANSACTION = 10403;

		public const int SERVICE_NOT_FOUND = 20000;
		public const int METHOD_NOT_FOUND = 20001;
		public const int INVALID_MODEL = 20003;
		public const int NETWORK_ERROR = 20005;

		// AWS
		public const int DUPLICATE_ENTRY = 23000;

		// HTTP POST
		public const int TIMEOUT = -1001;
	}
}
