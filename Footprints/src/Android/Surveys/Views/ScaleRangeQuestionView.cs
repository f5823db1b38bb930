/*
 * Renders a numeric scale as a seek bar running from 0 to the question's range maximum. A
 * right-aligned "progress / maximum" label sits above the bar and is updated on each move. Value
 * reports the bar position as the integer answer. SetQuestion must run before SetAnswer, because a
 * seek bar limits progress to its current Max.
 */
using System;
using System.Linq;
using Android.Content;

using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Footprints.Payload;

namespace Footprints.Android.Surveys.Views
{
	public class ScaleRangeQuestionView : QuestionView
	{
		public const int QuestionTypeId = 13;

		public ScaleRangeQuestionView(Context context) : base(context) { Initialize(); }
		public ScaleRangeQuestionView(Context context, bool isEditMode = false) : base(context)
		{
			IsEditMode = isEditMode;
			Initialize();
		}
		public ScaleRangeQuestionView(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
		public ScaleRangeQuestionView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }

		public new void Initialize()
		{
			base.Initialize();

			MaxValue = new TextView(Context);
			MaxValue.Gravity = GravityFlags.Right;
			AddView(MaxValue);

			Answer = new SeekBar(Context);
			// The limit defaults to 10 until SetQuestion applies the question's own maximum.
			Answer.Max = 10;
			AddView(Answer);
			Answer.ProgressChanged += delegate (object src, SeekBar.ProgressChangedEventArgs ev)
			{
				if (MaxValue != null)
					MaxValue.Text = string.Format("{0} / {1}", Answer.Progress, RangeMaximum);
			};
		}

		public override void SetQuestion(Question question, bool hideText = false)
		{
			base.SetQuestion(question, hideText);
			// A question without a maximum uses 10, giving a label such as "4 / 10".
			RangeMaximum = question.RangeMaximum ?? 10;
			MaxValue.Text = MaxValue.Text = string.Format("{0} / {1}", Answer.Progress, RangeMaximum);
			Answer.Max = RangeMaximum;
		}

		public override void SetAnswer(Answer answer)
		{
			base.SetAnswer(answer);
			// Negative or missing values become 0. Example: with RangeMaximum 20, a stored 15
			// survives only if Max was already raised from 10.
			Answer.Progress = answer.IntValue.HasValue ? Math.Max(answer.IntValue.Value, 0) : 0;
		}

		public int? Value
		{
			get { return Answer.Progress; }
		}

		public int RangeMaximum { get; set; }
		public TextView MaxValue { get; set; }
		public SeekBar Answer { get; set; }
	}
}
