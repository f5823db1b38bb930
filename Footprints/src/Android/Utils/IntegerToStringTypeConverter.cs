/*
 * ReactiveUI binding converter between int and string, claiming affinity 10 for those two
 * directions and 0 for any other pair.
 */
using System;
using ReactiveUI;
using Splat;

namespace Footprints.Android.Utils
{
	public class IntegerToStringTypeConverter : IBindingTypeConverter, IEnableLogger
	{
		public int GetAffinityForObjects(Type fromType, Type toType)
		{
			if (fromType == typeof(string) && toType == typeof(int))
			{
				return 10;
			}
			else if (fromType == typeof(int) && toType == typeof(string))
			{
				return 10;
			}

			return 0;
		}

		public bool TryConvert(object from, Type toType, object conversionHint, out object result)
		{
			if (toType == typeof(int))
			{
				var str = from as string;
				// int.TryParse returns false on null, empty or non-numeric text.
				int parsed;
				var success = int.TryParse(str, out parsed);
				// When parsing fails, int.TryParse leaves parsed at 0, so result is 0 while false
				// is returned.
				result = parsed;
				return success;
			}
			else
			{
				// Unboxing needs a boxed int; any other value throws InvalidCastException.
				var int32 = (int)from;
				result = int32.ToString();
				return true;
			}
		}
	}
}
