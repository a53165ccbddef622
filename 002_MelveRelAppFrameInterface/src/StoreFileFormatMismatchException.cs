/*
 * A sealed, serializable exception type whose constructors pass any message and inner exception
 * straight to the base Exception.
 */
using System;

namespace MelveRel.AppFrame.Interface;

[Serializable]
public sealed class StoreFileFormatMismatchException : Exception
{
	/// <summary>
	/// Sets no message of its own, so the base Exception supplies its default text.
	/// </summary>
	public StoreFileFormatMismatchException() { }

	public StoreFileFormatMismatchException(string message) : base(message) { }

	public StoreFileFormatMismatchException(string message, Exception innerException) : base(message, innerException) { }
}
