/*
 * Wraps one HTTP result. The constructor derives isError from the error string and the header
 * status. It then fills phpErrorMessage, either with a built error when the content-length check
 * fails, or with the error object parsed from a failed response's JSON body. ConnectionFailed and
 * ConnectionAbort serialize a Retry error into a JSON body and pass it through the same
 * constructor, which parses it back.
 */
using System.Collections.Generic;
using JsonFx;

using App.Core;
using App.Service;
using App.Util;

namespace App.Service
{
    public class HttpResponse
    {
        protected string mText;
        protected byte[] mBytes;
        protected string mUrl;
        protected PhpErrorMessage mPhpError;
        protected HttpResponseHeader mHeader;
        protected float mDuration;
        protected int mSize;

        protected HttpResponse() { }

        /// <summary>
        /// inHeader must not be null; it is read at once.
        /// </summary>
        public HttpResponse(string inUrl, HttpResponseHeader inHeader, string inText, string inError = null, float inDuration = 0.0f, int inSize = 0, byte[] bytes = null)
        {
            mUrl = inUrl;
            mHeader = inHeader;
            mText = inText;
            mDuration = inDuration;
            mSize = inSize;
            mBytes = bytes;

            // A non-null inError marks an error even with an Ok status.
            if (inError != null || mHeader.StatusCode != ErrorCode.Ok)
            {
                isError = true;
            }
            else
            {
                isError = false;
            }

            // A size mismatch overrides everything: the body is dropped so ToString returns null,
            // and code 30105 is set. If the status was Ok, the message is ERROR_NETWORK with a
            // Retry action; otherwise it is ERROR_SYSTEM with no action.
            if (mHeader.CheckContentLength(mSize) == false)
            {
                mPhpError = new PhpErrorMessage();
                mPhpError.error_code = 30105.ToString();
                if (mHeader.StatusCode == ErrorCode.Ok)
                {
                    mPhpError.message = Singleton<LocaleTextManager>.Instance.GetText("ERROR_NETWORK");
                    mPhpError.error_action = ErrorActionType.Retry.ToString();
                }
                else
                {
                    mPhpError.message = Singleton<LocaleTextManager>.Instance.GetText("ERROR_SYSTEM");
                }
                mText = null;
                mBytes = null;
                isError = true;
                return;
            }

            try
            {
                // Only error responses are parsed. A non-empty body is read as CommonResponse and
                // its error kept (nothing is kept if it deserializes to null); an empty body gets
                // code 30104 with ERROR_NETWORK and Retry.
                if (isError)
                {
                    if (string.IsNullOrEmpty(mText) == false)
                    {
                        CommonResponse temp = JsonReader.Deserialize<CommonResponse>(mText);

                        if (temp != null)
                        {
                            mPhpError = temp.error;
                        }
                    }
                    else
                    {
                        mPhpError = new PhpErrorMessage();
                        mPhpError.error_code = 30104.ToString();
                        mPhpError.message = Singleton<LocaleTextManager>.Instance.GetText("ERROR_NETWORK");
                        mPhpError.error_action = ErrorActionType.Retry.ToString();
                    }
                }
            }
            catch
            {
                // Parse failures are swallowed; the response stays an error, and phpErrorMessage
                // can remain null.
                isError = true;
            }
        }

        /// <summary>
        /// Builds code 30101 with ERROR_CONNECTION and Retry under "error", so the constructor can
        /// read it back through CommonResponse.error; the non-null error string forces isError.
        /// </summary>
        public static HttpResponse ConnectionFailed(string inUrl)
        {
            PhpErrorMessage error = new PhpErrorMessage();
            error.error_code = 30101.ToString();
            error.message = Singleton<LocaleTextManager>.Instance.GetText("ERROR_CONNECTION");
            error.error_action = ErrorActionType.Retry.ToString();
            Dictionary<string, object> temp = new Dictionary<string, object>();
            temp.Add("error", error);
            string err = JsonWriter.Serialize(temp);

            HttpResponse ret = new HttpResponse(inUrl, HttpResponseHeader.ConnectionFailed, err, "connection failed.");
            return ret;
        }

        /// <summary>
        /// Same as ConnectionFailed but with code 30102, ERROR_TIMEOUT and the ConnectionAbort
        /// header.
        /// </summary>
        public static HttpResponse ConnectionAbort(string inUrl)
        {
            PhpErrorMessage error = new PhpErrorMessage();
            error.error_code = 30102.ToString();
            error.message = Singleton<LocaleTextManager>.Instance.GetText("ERROR_TIMEOUT");
            error.error_action = ErrorActionType.Retry.ToString();
            Dictionary<string, object> temp = new Dictionary<string, object>();
            temp.Add("error", error);
            string err = JsonWriter.Serialize(temp);

            HttpResponse ret = new HttpResponse(inUrl, HttpResponseHeader.ConnectionAbort, err, "timeout.");
            return ret;
        }

        /// <summary>
        /// Bytes take precedence and are decoded with Encoding.Default; otherwise the text is
        /// returned.
        /// </summary>
        public override string ToString()
        {
            if(mBytes != null)
                return System.Text.Encoding.Default.GetString(mBytes);

            return mText;
        }

        public bool isError { get; private set; }

        public PhpErrorMessage phpErrorMessage
        {
            get { return mPhpError; }
        }

        public string url
        {
            get { return mUrl; }
        }

        public byte[] bytes
        {
            get { return mBytes; }
        }

        public HttpResponseHeader header
        {
            get { return mHeader; }
        }

        public float duration
        {
            get { return mDuration; }
        }

        public int size
        {
            get { return mSize; }
        }
    }
}
