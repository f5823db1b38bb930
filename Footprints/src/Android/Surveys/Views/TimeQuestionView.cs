/*
 * Shows a single text field holding a time as hh:mm, filled in through a time picker dialog that
 * opens on click. The field's text is the only state: SetAnswer writes a stored TimeValue into it,
 * and the Time getter parses it back.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Footprints.Android.Utils;
using Footprints.Payload;
using System;

namespace Footprints.Android.Surveys.Views
{
  public class TimeQuestionView : QuestionView
  {
    public const int QuestionTypeId = 7;

    public TimeQuestionView(Context context) :
      base(context)
    {
      Initialize();
    }

    public TimeQuestionView(Context context, bool isEditMode = false) :
      base(context)
    {
      IsEditMode = isEditMode;
      Initialize();
    }

    public TimeQuestionView(Context context, IAttributeSet attrs) :
      base(context, attrs)
    {
      Initialize();
    }

    public TimeQuestionView(Context context, IAttributeSet attrs, int defStyle) :
      base(context, attrs, defStyle)
    {
      Initialize();
    }

    public void Initialize()
    {
      base.Initialize();

      Answer = new EditText(Context);

      Answer.Click += (sender, ev) =>
      {
        TimeSpan currentTime = TimeSpan.Zero;
        // If the text does not parse, TryParse leaves currentTime at zero, so the picker opens at
        // 00:00.
        TimeSpan.TryParse(Answer.Text, out currentTime);
        var timePickerFragment = TimePickerFragment.NewInstance(
            delegate (TimeSpan time)
            {
              // A picked time of 9 hours 5 minutes becomes "09:05", which TimeSpan.TryParse reads
              // back in Time.
              Answer.Text = time.ToString(@"hh\:mm");
            }, currentTime.Hours, currentTime.Minutes);

        // The view's Context is cast to an Activity to reach its FragmentManager, so this works
        // only when the view is hosted by an Activity.
        timePickerFragment.Show((Context as global::Android.App.Activity).FragmentManager, TimePickerFragment.TAG);
      };

      AddView(Answer);

      // We don't want to request focus when we're in edit mode because the keyboard
      // shows up unnecessarily.
      if (!IsEditMode)
        Answer.RequestFocus();
    }

    public override void SetAnswer(Answer answer)
    {
      base.SetAnswer(answer);

      // A null TimeValue sets the text to null, leaving the field empty.
      Answer.Text = answer.TimeValue?.ToString(@"hh\:mm");
    }

    public EditText Answer { get; set; }

    public TimeSpan? Time
    {
      get
      {
        TimeSpan time;
        // Empty or unparseable text yields null rather than zero.
        if (TimeSpan.TryParse(Answer.Text, out time))
          return time;
        else
          return null;
      }
    }
  }
}
