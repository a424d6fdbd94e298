/*
 * Turns a kind from either enum into a thrown exception with its fixed text, so no call of Throw
 * returns normally.
 */
using System;

namespace Cysavan.Net.Exceptions
{
	/// <summary>
	/// Throws the library's exceptions with their messages.
	/// </summary>
	internal static class ExceptionManager
	{
		public static void Throw(ArgumentExceptionType type)
		{
			switch (type)
			{
				case ArgumentExceptionType.CanNotBeOfValueType:
					throw new ArgumentException("The argument can not be of a value type.");
				// A value without its own case still throws, with the exception type's default
				// message.
				default:
					throw new ArgumentException();
			}
		}

		public static void Throw(InvalidOperationType type)
		{
			switch (type)
			{
				case InvalidOperationType.CollectionChanged:
					throw new InvalidOperationException("The collection was modified; the enumeration can not go on.");
				default:
					throw new InvalidOperationException();
			}
		}
	}
}
