/*
 * Standard HTTP codes and, from 10000 up, codes for failures with no HTTP status.
 */
namespace Sollevik
{
	/// <summary>
	/// HTTPステータスコード
	/// </summary>
	public enum HttpStatusCode
	{
		Ok					= 200,
		BadRequest			= 400,
		Unauthorized		= 401,
		Forbidden			= 403,
		NotFound			= 404,
		InternalServerError	= 500,
		Unknown				= 10000,
		ConnectionFailed	= 10001,
		ParserFailed		= 10002,
		ApplicationError	= 10003,
	}
}
