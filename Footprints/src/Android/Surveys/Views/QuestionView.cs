/*
 * Base for the survey question controls: a vertical layout holding an optional edit button, the
 * question text, and hidden headline and segment labels, with subclasses adding their own inputs
 * below. GetQuestionView picks a concrete view from a question type id. The caller then calls
 * SetQuestion, which stores that id, and may call SetAnswer to prefill the view. GetAnswer
 * switches on the stored id, casts this view to the matching subclass and copies its value into a
 * new Answer.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Widget;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Graphics;
using Footprints.Payload;

namespace Footprints.Android.Surveys.Views
{
	public abstract class QuestionView : LinearLayout
	{
		public bool IsEditMode;
		/// <summary>
		/// Receives the question Id as text when the edit button is tapped. It must be set before
		/// SetQuestion, which is where the click is wired.
		/// </summary>
		public Action<string> OnItemClick;

		public QuestionView(Context context) : base(context) { Initialize(); }
		public QuestionView(Context context, bool isEditMode = false) : base(context)
		{
			IsEditMode = isEditMode;
			Initialize();
		}

		public QuestionView(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
		public QuestionView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }

        protected void Initialize()
        {
            // Initialize can run more than once on one view: first from the base constructor, then
            // from the subclass's own Initialize. The null check on Edit keeps repeated calls from
            // adding a second edit button.
            if (IsEditMode && (Edit == null))
            {
                AddEditButton();
            }

            Orientation = Orientation.Vertical;
            this.Question = new TextView(Context);
            this.AddView(this.Question);

            this.Headline = new TextView(Context);
            this.Headline.SetTypeface(null, TypefaceStyle.Italic);
            this.Headline.Visibility = ViewStates.Gone;
            this.AddView(this.Headline);

            this.Segment = new TextView(Context);
            this.Segment.SetTypeface(null, TypefaceStyle.Italic);
            this.Segment.Visibility = ViewStates.Gone;
            this.AddView(this.Segment);
        }

        public void AddEditButton()
        {
            this.Edit = new ImageButton(Context);

			// Wrap-content size, right gravity and a transparent background keep the icon compact
			// at the right edge of the vertical stack.
			var parm = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			parm.Gravity = GravityFlags.Right;
			parm.TopMargin = 0;
			parm.BottomMargin = 0;
            Edit.LayoutParameters = parm;
            Edit.SetPadding(0, 0, 0, 0);
            Edit.SetScaleType(ImageView.ScaleType.FitCenter);
            Edit.SetAdjustViewBounds(true);
            Edit.SetImageResource(Resource.Drawable.icon_edit_big);
            Edit.SetBackgroundResource(global::Android.Graphics.Color.Transparent);
            this.AddView(Edit);
        }

		public virtual void SetQuestion(Question question, bool hideText = false)
        {
            this.QuestionId = question.Id;
			// GetAnswer depends on this stored id. If SetQuestion never ran, the id stays 0 and
			// GetAnswer falls to its default case.
			this._questionTypeId = question.QuestionTypeId;
			if (!hideText)
			{
				// For example, NumberForDisplay 3 and Content "Age?" display as "3. Age?".
				this.Question.Text = question.NumberForDisplay + ". " + question.Content;
			}

			// The click is wired only when an edit button exists and OnItemClick was set
			// beforehand; the lambda reports this question's Id.
			if (Edit != null && OnItemClick != null)
			{
				Edit.Click += (object src, EventArgs ev) =>
				{
					OnItemClick(question.Id.ToString());
				};
			}
        }

        /// <summary>
        /// The headline and segment labels start hidden. These setters reveal them with their text
        /// and keep the related id or number.
        /// </summary>
        public virtual void SetHeadline(QuestionHeadline headline)
        {
            this.HeadlineId = headline.Id;
            this.Headline.Visibility = ViewStates.Visible;
            this.Headline.Text = headline.Text;
        }

        public virtual void SetSegment(Segment segment)
        {
            this.segmentNumber = segment.Number;
            this.Segment.Visibility = ViewStates.Visible;
            this.Segment.Text = segment.Name;
        }

		/// <summary>
		/// Does nothing in the base. Subclasses override it to restore their inputs from the stored
		/// answer, and several of those overrides need SetQuestion to have run first.
		/// </summary>
		public virtual void SetAnswer(Answer answer)
		{

		}
		

		public Guid QuestionId { get; set; }
		private int _questionTypeId { get; set; }
        public TextView Question { get; set; }
        public ImageButton Edit { get; set; }
        public Guid? HeadlineId { get; set; }
        public TextView Headline { get; set; }
        public int? segmentNumber { get; set; }
        public TextView Segment { get; set; }

		public Answer GetAnswer()
		{
			var answer = new Answer();
			// Each case casts with as and ?., so a view whose class does not match the stored id
			// leaves that field null instead of throwing. Example: id 9 on an IntegerQuestionView
			// holding "42" sets IntValue to 42.
			switch (_questionTypeId)
			{
				case 11:
					answer.Date = (this as DateQuestionView)?.Date;
					break;
				case DateRangeQuestionView.QuestionTypeId:
					answer.IntValue = (this as DateRangeQuestionView)?.DateSpan;
					break;
				case DropdownListQuestionView.QuestionTypeId:
					var drpAnswer = (this as DropdownListQuestionView)?.SelectedChoice;
					if (drpAnswer != null)
						answer.ChoiceValues = new ChoiceAnswer[] { drpAnswer };
					break;
				case FloatingPointQuestionView.QuestionTypeId:
					answer.FloatValue = (this as FloatingPointQuestionView)?.Value;
					break;
				case IntegerQuestionView.QuestionTypeId:
					answer.IntValue = (this as IntegerQuestionView)?.Value;
					break;
				case MultipleChoicesQuestionView.QuestionTypeId:
					answer.ChoiceValues = (this as MultipleChoicesQuestionView)?.SelectedChoices;
					break;
				case 5:
					answer.ChoiceValues = (this as LanguageQuestionView)?.SelectedChoices;
					break;
				case ScaleRangeQuestionView.QuestionTypeId:
					answer.IntValue = (this as ScaleRangeQuestionView)?.Value;
					break;
				case 1:
					answer.StringValue = (this as ShortTextQuestionView)?.Answer.Text;
					break;
				case 8:
					answer.BooleanValue = (this as TrueOrFalseQuestionView)?.Value;
					break;
				case 15:
					answer.BooleanValue = (this as ContextualQuestionView)?.Value;
					answer.StringValue = (this as ContextualQuestionView)?.ExtraString;
					break;
				case 14:
					answer.SegmentStartLocation = (this as SegmentQuestionView)?.StartLocation;
					answer.SegmentEndLocation = (this as SegmentQuestionView)?.EndLocation;
					answer.BooleanValue = (this as SegmentQuestionView)?.AddNewPart;
					break;
				case 7:
					answer.TimeValue = (this as TimeQuestionView)?.Time;
					break;
				case 6:
					answer.LocationValue = (this as LocationQuestionView)?.Location;
					break;
				// An unknown id still captures text when the view is a ShortTextQuestionView,
				// which matches the fallback in GetQuestionView below.
				default:
					if (this is ShortTextQuestionView)
						answer.StringValue = (this as ShortTextQuestionView)?.Answer.Text;
					break;
			}

			return answer;
		}

		/// <summary>
		/// Maps a question type id to a new view. Ids 14 and 15 always get edit mode off, and any
		/// unknown id gets a ShortTextQuestionView.
		/// </summary>
		public static QuestionView GetQuestionView(int questionTypeId, Context context, bool isEditMode = false)
		{
			switch (questionTypeId)
			{
				case 11:
					return new DateQuestionView(context, isEditMode);
				case DateRangeQuestionView.QuestionTypeId:
					return new DateRangeQuestionView(context, isEditMode);
				case DropdownListQuestionView.QuestionTypeId:
					return new DropdownListQuestionView(context, isEditMode);
				case FloatingPointQuestionView.QuestionTypeId:
					return new FloatingPointQuestionView(context, isEditMode);
				case IntegerQuestionView.QuestionTypeId:
					return new IntegerQuestionView(context, isEditMode);
				case MultipleChoicesQuestionView.QuestionTypeId:
					return new MultipleChoicesQuestionView(context, isEditMode);
				case 5:
					return new LanguageQuestionView(context, isEditMode);
				case ScaleRangeQuestionView.QuestionTypeId:
					return new ScaleRangeQuestionView(context, isEditMode);
				case 1:
					return new ShortTextQuestionView(context, isEditMode);
				case 8:
					return new TrueOrFalseQuestionView(context, isEditMode);
				case 15:
					return new ContextualQuestionView(context, false);
				case 14:
					return new SegmentQuestionView(context, false);
				case 7:
					return new TimeQuestionView(context, isEditMode);
				case 6:
					return new LocationQuestionView(context, isEditMode);
				default:
					return new ShortTextQuestionView(context, isEditMode);
            }
		}
	}
}
