/*
 * Specializes the short text question so its field takes digits only and its value reads back as
 * an int for QuestionView.GetAnswer.
 */
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Widget;

namespace Footprints.Android.Surveys.Views
{
	public class IntegerQuestionView : ShortTextQuestionView
	{
		public const int QuestionTypeId = 9;

		public IntegerQuestionView(Context context) : base(context) { Initialize(); }
		public IntegerQuestionView(Context context, bool isEditMode = false) : base(context, isEditMode)
		{
			IsEditMode = isEditMode;
			Initialize();
		}
		public IntegerQuestionView(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
		public IntegerQuestionView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }

		public new void Initialize()
		{
			base.Initialize();

			if (Answer != null)
				Answer.InputType = InputTypes.ClassNumber;
		}

		public override void SetAnswer(Footprints.Payload.Answer answer)
		{
			base.SetAnswer(answer);
			// A missing integer value leaves the field empty rather than writing 0.
			Answer.Text = answer.IntValue?.ToString();
		}

		public int? Value
		{
			get
			{
				int val;
				// Empty text, non-digits or a value past the range of int all return null.
				if (int.TryParse(Answer.Text, out val))
					return val;
				return null;
			}
		}
	}
}
