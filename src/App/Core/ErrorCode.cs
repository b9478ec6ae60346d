namespace App.Core
{
	/// <summary>
	/// エラーコード
	/// </summary>
	public enum ErrorCode
	{
		/// <summary>
		/// Codes 200 to 520 follow HTTP status numbers, while the five-digit values are
		/// app-defined, with 30000 and up covering connection, parsing, response, asset loading,
		/// user data and input errors.
		/// </summary>
		Ok = 200,
		BadRequest = 400,
		Unauthorized = 401,
		Forbidden = 403,
		NotFound = 404,
		RequestTimeout = 408,
		InternalServerError = 500,
		/// <summary>
		/// Unknown is 520 here, unlike HttpStatusCode.Unknown, which is 10000.
		/// </summary>
		Unknown = 520,
		GuildJoined = 25516, // ギルドに参加済み
		GuildNotSucout = 25517, // ギルドスカウトの条件を満たしていない
		FeatureGvgCantFightRival = 25601,	// 対戦相手となるユーザが決定していない
		ApplicationError = 30000,
		ConnectionFailed = 30101,
		ConnectionAbort = 30102,
		ParserFailed = 30103,
		EmptyResponse = 30104,
		BrokenResponse = 30105,
		AssetBundleLoadFailed = 30201,
		UserDataLimitOverFailed = 30301,
		InvalidInput = 30501,
	}
}
