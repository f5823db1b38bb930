using System;
using ReactiveUI;
using Splat;

namespace Footprints.Android.Utils
{
	public class DateTimeToStringTypeConverter : IBindingTypeConverter, IEnableLogger
	{
		public int GetAffinityForObjects(Type fromType, Type toType)
		{
			if (fromType == typeof(string) && toType == typeof(DateTime))
			{
				return 10;
			}
			else if  (fromType == typeof(DateTime) && toType == typeof(string))
			{
				return 10;
			}

			return 0;
		}

		public bool TryConvert(object from, Type toType, object conversionHint, out object result)
		{
			if (toType == typeof(DateTime))
			{
				var str = from as string;
				// Parses with the current culture. Text written as dd/MM/yyyy reads back correctly
				// only where the culture puts the day first.
				result = DateTime.Parse(str);
				return true;
			}
			else
			{
				var d = (DateTime)from;
				// The 3rd of April gives text starting 03/04. The "/" is replaced by the culture's
				// date separator.
				result = d.ToString("dd/MM/yyyy");
				return true;
			}
		}
	}
}
