/*
 * Shows a numeric text field followed by a localized label, so the respondent enters a whole count
 * of days. QuestionView.GetAnswer reads that count back through DateSpan into the answer's integer
 * value.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Widget;

using Footprints.Payload;

namespace Footprints.Android.Surveys.Views
{
	public class DateRangeQuestionView : QuestionView
	{
		public const int QuestionTypeId = 12;

		public DateRangeQuestionView(Context context) : base(context) { Initialize(); }
		public DateRangeQuestionView(Context context, bool isEditMode = false) : base(context)
		{
			IsEditMode = isEditMode;
			Initialize();
		}
		public DateRangeQuestionView(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
		public DateRangeQuestionView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }

		public new void Initialize()
		{
			base.Initialize();

			Answer = new EditText(Context);
			// With the number class and no signed or decimal flag, the keyboard suits whole day
			// counts.
			Answer.InputType = InputTypes.ClassNumber;
			base.AddView(Answer);
			var text = new TextView(Context);
			text.Text = Context.GetString(Resource.String.footprints_days_ago);
			base.AddView(text);
			if (!IsEditMode)
			{
				Answer.RequestFocus();
			}
		}

		public override void SetAnswer(Answer answer)
		{
			base.SetAnswer(answer);
			// A missing answer and a missing integer value both prefill 1, so after SetAnswer the
			// field always holds a number.
			Answer.Text = (answer?.IntValue ?? 1).ToString();
		}

		public EditText Answer { get; set; }
		public int? DateSpan 
		{
			get
			{
				int range;
				// Empty or non-numeric text, or a number too large for int, yields null rather
				// than an error.
				if (int.TryParse(Answer.Text, out range))
					return range;
				return null;
			}
		}
	}
}
