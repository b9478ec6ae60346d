using System;

namespace App.Service
{
	/// <summary>
	/// Carries only a message, with no error code or inner exception.
	/// </summary>
	public class ServiceException : Exception
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="message"></param>
		public ServiceException( string message ) : base( message )
		{
		}
	}
}
