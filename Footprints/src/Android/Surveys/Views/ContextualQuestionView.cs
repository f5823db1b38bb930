/*
 * A yes/no question view that can ask for extra free text after a yes. The headline decides,
 * through needAdditional, whether the text box may appear at all. The radio buttons' change
 * handlers show the box on yes and hide it on no, and SetAnswer restores both the choice and the
 * saved text. Value and ExtraString read the current state back.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Footprints.Android.Surveys.Views
{
    public class ContextualQuestionView : QuestionView
    {
        public const int QuestionTypeId = 15;

        public ContextualQuestionView(Context context) : base(context)
        {
            Initialize();
        }

        public ContextualQuestionView(Context context, bool isEditMode = false) : base(context, isEditMode)
        {
            IsEditMode = isEditMode;
            Initialize();
        }

        public ContextualQuestionView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ContextualQuestionView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        public void Initialize()
        {
            Choices = new RadioGroup(Context) {Orientation = Orientation.Horizontal};

            True = new RadioButton(Context) {Text = Context.GetString(Resource.String.yes)};
            False = new RadioButton(Context) {Text = Context.GetString(Resource.String.no)};

            // Shows the text box only when yes is checked and the headline asks for extra input.
            // needAdditional is read when the event fires, so a headline set later still applies.
            True.CheckedChange += (src, ev) =>
            {
                if (True.Checked && needAdditional)
                {
                    AdditionalInput.Visibility = ViewStates.Visible;
                }
            };
            // Choosing no always hides the text box, whatever the headline says.
            False.CheckedChange += (src, ev) =>
            {
                if (False.Checked)
                {
                    AdditionalInput.Visibility = ViewStates.Gone;
                }
            };

            Choices.AddView(True);
            Choices.AddView(False);
            AddView(Choices);

            // Starts hidden and is added after the radio group, so it follows the group among the
            // view's children.
            AdditionalInput = new EditText(Context) {Visibility = ViewStates.Gone};

            AddView(AdditionalInput);
        }

        private bool needAdditional = false;

        public override void SetQuestion(Payload.Question question, bool hideText = false)
        {
            base.SetQuestion(question, hideText);
        }

        public override void SetHeadline(Payload.QuestionHeadline headline)
        {
            base.SetHeadline(headline);
            // SetAnswer and the yes handler both read this flag, so the headline has to be set
            // before the answer for the text box to show.
            needAdditional = headline.NeedsAdditionalInput;
        }

        public override void SetAnswer(Payload.Answer answer)
        {
            base.SetAnswer(answer);

            // With no boolean value, both buttons end up unchecked. Setting Checked fires the
            // handlers above, which can also change the text box's visibility.
            True.Checked = answer.BooleanValue.HasValue && answer.BooleanValue.Value == true;
            False.Checked = answer.BooleanValue.HasValue && answer.BooleanValue.Value == false;
            if (answer.BooleanValue.HasValue && (answer.BooleanValue.Value == true && needAdditional))
            {
                AdditionalInput.Visibility = ViewStates.Visible;
            }
            // The saved text is restored even when the box stays hidden.
            AdditionalInput.Text = answer.StringValue;
        }

        public bool? Value
        {
            get
            {
                // An unanswered question, with neither button checked, reads as false rather than
                // null.
                if (True.Checked)
                    return true;
                return false;
            }
        }

        public string ExtraString
        {
            get
            {
                // Returns the text only when the box can be visible; otherwise it returns empty,
                // even if text was typed before switching to no.
                if (needAdditional && True.Checked)
                    return AdditionalInput.Text;
                return string.Empty;
            }
        }

        public RadioGroup Choices { get; set; }
        public RadioButton True { get; set; }
        public RadioButton False { get; set; }
        public EditText AdditionalInput { get; set; }
    }
}
