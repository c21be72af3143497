using System;

namespace Utils
{
	public class General
	{
		/// <summary>
		/// The exception's message followed by those of its inner exceptions, a line each.
		/// </summary>
		public static string BuildExceptionMessage(Exception Err)
		{
			string Message = Err.Message;
			for (Exception Inner = Err.InnerException; Inner != null; Inner = Inner.InnerException)
				Message += "\r\n" + Inner.Message;
			return Message;
		}
	}
}
