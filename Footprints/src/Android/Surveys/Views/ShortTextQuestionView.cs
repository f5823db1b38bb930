/*
 * A question view whose answer is a single free-text box, created once and filled from the
 * answer's string value.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Footprints.Android.Surveys.Views
{
    public class ShortTextQuestionView : QuestionView
    {
        public const int QuestionTypeId = 1;

        public ShortTextQuestionView(Context context) : base(context)
        {
            Initialize();
        }

        public ShortTextQuestionView(Context context, bool isEditMode = false) : base(context, isEditMode)
        {
            IsEditMode = isEditMode;
            Initialize();
        }

        public ShortTextQuestionView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ShortTextQuestionView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        public void Initialize()
        {
            // The null check keeps repeated calls from adding a second text box, and base
            // initialization runs only on the first call.
            if (Answer == null)
            {
                base.Initialize();
                Answer = new EditText(Context);
                AddView(Answer);
                // Focus goes to the box only when the view is not in edit mode.
                if (!IsEditMode)
                    Answer.RequestFocus();
            }
        }

        public override void SetAnswer(Payload.Answer answer)
        {
            base.SetAnswer(answer);
            // A null answer clears the text here rather than throwing.
            Answer.Text = answer?.StringValue;
        }

        public EditText Answer { get; set; }
    }
}
