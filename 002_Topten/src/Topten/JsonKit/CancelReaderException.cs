/*
 * Defines an internal exception type with no message or inner exception, built only through its
 * parameterless constructor.
 */
using System;

namespace Topten.JsonKit
{
	class CancelReaderException : Exception
	{
		public CancelReaderException()
			: base()
		{
		}
	}
}
