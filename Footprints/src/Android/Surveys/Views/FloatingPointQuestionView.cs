/*
 * Specializes the short text question so its field accepts decimal numbers and its value reads
 * back as a float for QuestionView.GetAnswer.
 */
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Widget;
using System.Globalization;

namespace Footprints.Android.Surveys.Views
{
	public class FloatingPointQuestionView : ShortTextQuestionView
	{
		public const int QuestionTypeId = 10;

		public FloatingPointQuestionView(Context context) : base(context) { Initialize(); }
		public FloatingPointQuestionView(Context context, bool isEditMode = false) : base(context, isEditMode)
		{
			IsEditMode = isEditMode;
			Initialize();
		}
		public FloatingPointQuestionView(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
		public FloatingPointQuestionView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }

		public new void Initialize()
		{
			base.Initialize();

			if (Answer != null)
				Answer.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
		}

		public override void SetAnswer(Footprints.Payload.Answer answer)
		{
			base.SetAnswer(answer);
			// Writing and reading both use the invariant culture, so 2.5 shows as "2.5" and parses
			// back the same whatever the device locale.
			Answer.Text = answer.FloatValue?.ToString(CultureInfo.InvariantCulture);
		}

		public float? Value
		{
			get
			{
				float val;
				// These styles do not allow thousands separators, so text such as "1,5" returns
				// null, as does an empty field.
				if (float.TryParse(Answer.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
					return val;
				return null;
			}
		}
	}
}
