/*
 * Two dialog fragments wrap the platform time and date pickers and pass the user's choice to a
 * callback supplied through NewInstance. Each starts with a no-op handler, so an instance built
 * through the parameterless constructor still opens but drops the result.
 */
using System;
using Android.App;
using Android.Net;
using Android.OS;
using Android.Widget;
using Footprints.Android.Utils;
using Java.IO;
using Java.Lang;

namespace Footprints.Android.Utils
{
	public class TimePickerFragment : DialogFragment, TimePickerDialog.IOnTimeSetListener
	{
		public static readonly string TAG = "X:" + typeof(TimePickerFragment).Name.ToUpper();

		int _initialHour;
		int _initialMinute;

		Action<TimeSpan> _timeSelectedHandler = delegate { };

		public static TimePickerFragment NewInstance(Action<TimeSpan> onTimeSelected, int hour, int minute)
		{
			return new TimePickerFragment(hour, minute) { _timeSelectedHandler = onTimeSelected };
		}

		public TimePickerFragment()
		{
		}

		public TimePickerFragment(int hour, int minute)
		{
			_initialHour = hour;
			_initialMinute = minute;
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			TimeSpan currentTime = TimeSpan.Zero;

			// Only a positive hour or minute replaces the zero default. For example, 14 and 5 open
			// the dialog at 2:05 PM, shown in 12-hour mode because the last argument is false.
			if (_initialHour > 0 || _initialMinute > 0)
			{
				currentTime = new TimeSpan(_initialHour, _initialMinute, 0);
			}

			return new TimePickerDialog(Activity, this, currentTime.Hours, currentTime.Minutes, false);
		}

		public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
		{
			TimeSpan selectedTime = new TimeSpan(hourOfDay, minute, 0);

			// The callback gets a TimeSpan of hours and minutes, with seconds always zero.
			_timeSelectedHandler(selectedTime);
		}
	}
}

namespace Footprints.Android.Utils
{
	public class DatePickerFragment : DialogFragment, DatePickerDialog.IOnDateSetListener
	{
		public static readonly string TAG = "X:" + typeof(DatePickerFragment).Name.ToUpper();

		Action<DateTime> _dateSelectedHandler = delegate { };

		public static DatePickerFragment NewInstance(Action<DateTime> onDateSelected)
		{
			return new DatePickerFragment { _dateSelectedHandler = onDateSelected };
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			DateTime currently = DateTime.Now;

			// DatePickerDialog counts months from 0, so March (Month 3) is passed as 2; the dialog
			// always starts on today's date.
			return new DatePickerDialog(Activity,
					this,
					currently.Year,
					currently.Month - 1,
					currently.Day);
		}

		public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
		{
			// Note: monthOfYear is a value between 0 and 11, not 1 and 12!
			DateTime selectedDate = new DateTime(year, monthOfYear + 1, dayOfMonth);

			_dateSelectedHandler(selectedDate);
		}
	}
}
