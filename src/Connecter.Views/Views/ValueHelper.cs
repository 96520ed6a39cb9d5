/*
 * Fills MinValue and MaxValue with the full range of a built-in numeric type, stored as boxed
 * values of that same type.
 */
using System;

namespace Connecter.Views
{
	internal static class ValueHelper
	{
		public static void SetMinAndMaxValue(IHoldMinAndMaxValues obj, Type genericParamType)
		{
			// Reference types, bool and DateTime return without touching the limits. Value types
			// not listed below, such as decimal, sbyte, char or enums, also leave them unchanged.
			if (!genericParamType.IsValueType || genericParamType == typeof(bool) || genericParamType == typeof(string) || genericParamType == typeof(DateTime))
				return;

			if (genericParamType == typeof(int))
			{
				// Limits are boxed as the type itself; for int, MinValue is the boxed int
				// -2147483648, not a double.
				obj.MinValue = int.MinValue;
				obj.MaxValue = int.MaxValue;
			}
			else if (genericParamType == typeof(float))
			{
				obj.MinValue = float.MinValue;
				obj.MaxValue = float.MaxValue;
			}
			else if (genericParamType == typeof(double))
			{
				obj.MinValue = double.MinValue;
				obj.MaxValue = double.MaxValue;
			}
			else if (genericParamType == typeof(long))
			{
				obj.MinValue = long.MinValue;
				obj.MaxValue = long.MaxValue;
			}
			else if (genericParamType == typeof(uint))
			{
				// Unsigned types get 0 as their minimum.
				obj.MinValue = uint.MinValue;
				obj.MaxValue = uint.MaxValue;
			}
			else if (genericParamType == typeof(ulong))
			{
				obj.MinValue = ulong.MinValue;
				obj.MaxValue = ulong.MaxValue;
			}
			else if (genericParamType == typeof(short))
			{
				obj.MinValue = short.MinValue;
				obj.MaxValue = short.MaxValue;
			}
			else if (genericParamType == typeof(ushort))
			{
				obj.MinValue = ushort.MinValue;
				obj.MaxValue = ushort.MaxValue;
			}
			else if (genericParamType == typeof(byte))
			{
				obj.MinValue = byte.MinValue;
				obj.MaxValue = byte.MaxValue;
			}
		}
	}
}
