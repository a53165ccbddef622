using System;

namespace Fuml.Elbenix.Library
{
	/// <summary>
	/// Library (semantic translation) exceptions are used to signal structural problems in the use of a
	/// library (semantic translation) for a given source model.
	/// </summary>
	public class LibraryException : FumlException
	{
		/// <summary>
		/// Passes the underlying cause to the base so it is kept with the message.
		/// </summary>
		public LibraryException(string str, Exception t)
			: base(str, t)
		{
		}

		/// <summary>
		/// For structural problems that have no underlying exception.
		/// </summary>
		public LibraryException(string msg)
			: base(msg)
		{
		}
		
		private static long serialVersionUID = 1L;
	}
}
