/*
 * Builds a delegate that parses an object's string form as enum T, ignoring case.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
	public class Converters  
	{
		public static Func<object, object> StringToEnum<T>()
		{
			return o => Enum.Parse(typeof(T), o.ToString(), true);
		}
	}
}
