using System;
using System.Globalization;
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
				// Parses the same dd/MM/yyyy layout that is written, using the current culture's
				// date separator; other text, such as the pickers' yyyy-MM-dd, is read with the
				// current culture. Empty or partial text gives false.
				DateTime parsed;
				if (DateTime.TryParseExact(str, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed)
					|| DateTime.TryParse(str, out parsed))
				{
					result = parsed;
					return true;
				}
				result = null;
				return false;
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
