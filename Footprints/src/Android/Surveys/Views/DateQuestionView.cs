/*
 * Shows a month spinner and a year spinner for a date answer, and converts between their selection
 * and a DateTime. Initialize builds both lists with a prompt at position 0, so position 0 means
 * nothing chosen and month positions line up with month numbers. SetAnswer loads a stored date
 * into the spinners, and the Date getter reads them back. When only a year is given, the date is
 * stored as Dec 31 of that year.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Footprints.Payload;
using System;
using System.Collections.Generic;

namespace Footprints.Android.Surveys.Views
{
  public class DateQuestionView : QuestionView
  {
    public const int QuestionTypeId = 11;

    /// <summary>
    /// Holds exactly the strings the Year spinner shows, so a spinner position is also an index
    /// into this list in both SetAnswer and Date.
    /// </summary>
    List<string> yearList = new List<string>();
    List<string> monthList = new List<string>();

    public DateQuestionView(Context context) :
      base(context)
    {
      Initialize();
    }

    public DateQuestionView(Context context, bool isEditMode = false) :
      base(context)
    {
      // Assigned before Initialize so the flag is already set while the view is being built.
      IsEditMode = isEditMode;
      Initialize();
    }

    public DateQuestionView(Context context, IAttributeSet attrs) :
      base(context, attrs)
    {
      Initialize();
    }

    public DateQuestionView(Context context, IAttributeSet attrs, int defStyle) :
      base(context, attrs, defStyle)
    {
      Initialize();
    }

    public void Initialize()
    {
      base.Initialize();

      yearList = GetYears();
      monthList = GetMonths();
      var monthTextView = new TextView(Context);
      monthTextView.Text = Context.GetString(Resource.String.month_prompt);
      AddView(monthTextView);

      Month = new Spinner(Context);
      // The adapter is backed by monthList, so position i shows monthList[i], with the prompt at
      // 0.
      Month.Adapter = new ArrayAdapter<string>(Context, Resource.Layout.support_simple_spinner_dropdown_item, monthList);
      AddView(Month);

      var yearTextView = new TextView(Context);
      yearTextView.Text = Context.GetString(Resource.String.year_prompt);
      AddView(yearTextView);

      Year = new Spinner(Context);
      Year.Adapter = new ArrayAdapter<string>(Context, Resource.Layout.support_simple_spinner_dropdown_item, yearList);
      AddView(Year);

      Month.RequestFocusFromTouch();
    }

    public override void SetAnswer(Answer answer)
    {
      base.SetAnswer(answer);

      if (answer.Date.HasValue)
      {
        var date = answer.Date.Value;
        // Compares the year as text with the list entries, giving the matching Year spinner
        // position.
        var year = yearList.FindIndex(c => c == date.Year.ToString());
        Year.SetSelection(year);

        // We don't want to show month if the day is Dec 31, as this is 
        // a special indicator that only the year was selected.
        if (!(date.Month == 12 && date.Day == 31))
        {
          // The month number is used directly as the position because the prompt occupies 0. For
          // example, March (3) selects position 3.
          Month.SetSelection(date.Month);
        }
      }
    }

    List<string> GetMonths()
    {
      var list = new List<string>(Resources.GetStringArray(Resource.Array.months));
      list.Insert(0, Context.GetString(Resource.String.default_prompt));
      return list;
    }

    List<string> GetYears()
    {
      var list = new List<string>();
      list.Add(Context.GetString(Resource.String.default_prompt));
      // The list runs from the current year down to NUMBER_OF_YEARS years earlier, inclusive,
      // newest first, after the prompt.
      var startYear = DateTime.Now.Year - Config.NUMBER_OF_YEARS;
      for (int year = DateTime.Now.Year; year >= startYear; year--)
      {
        list.Add(year.ToString());
      }
      return list;
    }

    public Spinner Month { get; set; }

    public Spinner Year { get; set; }

    public EditText Answer { get; set; }

    public DateTime? Date
    {
      get
      {
        int yearIndex = Year.SelectedItemPosition;
        int monthIndex = Month.SelectedItemPosition;

        // 0 is the prompt and -1 means no selection, so neither gives a date.
        if (yearIndex <= 0)
          return null;

        var year = yearList[yearIndex];
        // If a month isn't selected, we set it to Dec 31 as a special indicator.
        int month = monthIndex;
        int day = 1;
        if (monthIndex == 0)
        {
          month = 12;
          day = 31;
        }
        // For example, month position 3 with a chosen year gives the 1st of March of that year,
        // while month position 0 gives Dec 31.
        return new DateTime(int.Parse(year), month, day);
      }
    }
  }
}
