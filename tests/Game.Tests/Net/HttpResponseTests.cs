/*
 * Builds HttpResponse objects directly from a header dictionary and a body, without the network,
 * to check how the status and the body length decide isError and the error block.
 */
using System.Collections.Generic;
using App.Core;
using App.Service;
using Xunit;

namespace Game.Tests.Net
{
	public class HttpResponseTests
	{
		/// <summary>
		/// Header keys are upper case: STATUS holds the status line, and CONTENT-LENGTH is added
		/// only when given.
		/// </summary>
		private static HttpResponseHeader Header(string status, string contentLength = null)
		{
			var dict = new Dictionary<string, string> { { "STATUS", status } };
			if (contentLength != null) dict.Add("CONTENT-LENGTH", contentLength);
			return new HttpResponseHeader(dict);
		}

		[Fact]
		public void ErrorStatusReadsTheServersErrorBlockAndOkDoesNot()
		{
			NetTestServer.ResetEngine();
			string body = "{\"error\":{\"error_code\":\"25516\",\"message\":\"joined\",\"error_action\":\"Return\"}}";
			// A 400 with an error block: its code and action come from the body, and error_action
			// Return sets IsErrorActionReturn.
			var error = new HttpResponse("http://127.0.0.1/guild/apply", Header("HTTP/1.1 400 Bad Request"), body, "400 Bad Request");

			Assert.True(error.isError);
			Assert.Equal(ErrorCode.BadRequest, error.header.StatusCode);
			Assert.Equal("25516", error.phpErrorMessage.error_code);
			Assert.True(error.phpErrorMessage.IsErrorActionReturn);

			var ok = new HttpResponse("http://127.0.0.1/servertime/index", Header("HTTP/1.1 200 OK"), "{\"server_time\":\"2020-01-02 03:04:05\"}");
			Assert.False(ok.isError);
			Assert.Null(ok.phpErrorMessage);
		}

		[Fact]
		public void BodyShorterThanItsContentLengthIsABrokenReplyToRetry()
		{
			NetTestServer.ResetEngine();
			// Content length 100 against a two-character body: the reply counts as broken,
			// ToString gives null, and the error block is made with BrokenResponse and Retry.
			var response = new HttpResponse("http://127.0.0.1/user/load", Header("HTTP/1.1 200 OK", "100"), "{}", null, 0f, 2);

			Assert.True(response.isError);
			Assert.Null(response.ToString());
			Assert.Equal(((int)ErrorCode.BrokenResponse).ToString(), response.phpErrorMessage.error_code);
			Assert.Equal(ErrorActionType.Retry.ToString(), response.phpErrorMessage.error_action);
		}
	}
}
