using System;
using System.Linq.Expressions;

namespace Topten.JsonKit
{
	/// <summary>
	/// Wraps construction failures so the error names the type that could not be created.
	/// </summary>
	static class DecoratingActivator
	{
		// Create an instance of a type with good error message
		public static object CreateInstance(Type t)
		{
			try
			{
				return Activator.CreateInstance(t);
			}
			catch (Exception x)
			{
				// The original failure stays available as the inner exception.
				throw new InvalidOperationException(string.Format("Failed to create instance of type '{0}'", t.FullName), x);
			}
		}
	}
}
