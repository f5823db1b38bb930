/*
 * A question view offering yes, no and not-applicable radio buttons for a nullable boolean answer.
 * SetAnswer maps the stored value onto the buttons, and Value maps the checked button back.
 * Not-applicable stands for null.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Footprints.Android.Surveys.Views
{
    public class TrueOrFalseQuestionView : QuestionView
    {
        public const int QuestionTypeId = 8;

        public TrueOrFalseQuestionView(Context context) : base(context)
        {
            Initialize();
        }

        public TrueOrFalseQuestionView(Context context, bool isEditMode = false)
            : base(context)
        {
            IsEditMode = isEditMode;
            Initialize();
        }

        public TrueOrFalseQuestionView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public TrueOrFalseQuestionView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        public void Initialize()
        {
            base.Initialize();

            // All three buttons share one RadioGroup, so checking one unchecks the others.
            Choices = new RadioGroup(Context) {Orientation = Orientation.Horizontal};

            True = new RadioButton(Context) {Text = Context.GetString(Resource.String.yes)};
            False = new RadioButton(Context) {Text = Context.GetString(Resource.String.no)};
            NA = new RadioButton(Context) { Text = Context.GetString(Resource.String.na) };

            Choices.AddView(True);
            Choices.AddView(False);
            Choices.AddView(NA);
            AddView(Choices);
        }

        public override void SetAnswer(Payload.Answer answer)
        {
            base.SetAnswer(answer);
            True.Checked = answer.BooleanValue.HasValue && answer.BooleanValue.Value == true;
            False.Checked = answer.BooleanValue.HasValue && answer.BooleanValue.Value == false;
            // A missing value selects not-applicable: a null BooleanValue checks NA and leaves yes
            // and no unchecked.
            NA.Checked = !answer.BooleanValue.HasValue;
        }

        public bool? Value
        {
            get
            {
                if (True.Checked)
                    return true;
                if (False.Checked)
                    return false;
                // Returns null both when NA is checked and when nothing is checked.
                return null;
            }
        }

        public RadioGroup Choices { get; set; }
        public RadioButton True { get; set; }
        public RadioButton False { get; set; }
        public RadioButton NA { get; set; }
    }
}
