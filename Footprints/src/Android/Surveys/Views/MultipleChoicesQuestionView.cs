/*
 * Shows one checkbox per choice, sorted by text, each paired with a hidden text box. The box
 * appears while its checkbox is checked and the choice needs additional input. Answers and
 * AdditionalValues are filled in the same loop that walks Choices, so index i in all three lists
 * refers to the same choice, and SetAnswer and SelectedChoices both rely on that. At construction
 * Choices is still empty, so the rows are built only when SetQuestion supplies the choices, and
 * SetQuestion must precede SetAnswer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Util;
using Footprints.Payload;

namespace Footprints.Android.Surveys.Views
{
	public class MultipleChoicesQuestionView : QuestionView
	{
		public const int QuestionTypeId = 4;
		public IEnumerable<QuestionChoice> Choices = new QuestionChoice[] {};
		
		public MultipleChoicesQuestionView(Context context) : base(context) 
		{
			Answers = new List<CheckBox>();
			AdditionalValues = new List<EditText>();
			Initialize();
		}
		public MultipleChoicesQuestionView(Context context, bool isEditMode = false) : base(context)
		{
			Answers = new List<CheckBox>();
			AdditionalValues = new List<EditText>();
			IsEditMode = isEditMode;
			Initialize();
		}
		public MultipleChoicesQuestionView(Context context, IAttributeSet attrs) : base(context, attrs) 
		{
			Answers = new List<CheckBox>();
			AdditionalValues = new List<EditText>();
			Initialize();
		}
		public MultipleChoicesQuestionView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) 
		{
			Answers = new List<CheckBox>();
			AdditionalValues = new List<EditText>();
			Initialize();
		}

		public override void SetQuestion(Question question, bool hideText = false)
		{
			base.SetQuestion(question, hideText);

			// Rows are added in this sorted order, which fixes the index each checkbox shares with
			// Choices.
			Choices = question.Choices.OrderBy(c => c.Text);
			AddChoices();
		}

		public override void SetAnswer(Answer answer)
		{
			base.SetAnswer (answer);

			// Stored choices are matched by Id, not by position; this loop only checks boxes and
			// never clears them.
			for (int i = 0; i < Choices.Count(); i++) 
			{
				var choice = Choices.ElementAt (i);
				var ch = answer.ChoiceValues?.FirstOrDefault (c => c.ChoiceId == choice.Id);

				if (answer.ChoiceValues != null && ch != null) 
				{
					Answers.ElementAt (i).Checked = true;
					if (choice.NeedsAdditionalInput == true) 
					{
						AdditionalValues.ElementAt (i).Visibility = global::Android.Views.ViewStates.Visible;
						AdditionalValues.ElementAt (i).Text = ch.AdditionalInput;
					}
				}
			}

		}

		public new void Initialize()
		{
			base.Initialize();
			AddChoices();
		}

		void AddChoices()
		{
			foreach (var choice in Choices)
			{
				var linearLayout = new LinearLayout(Context);
				linearLayout.Orientation = global::Android.Widget.Orientation.Vertical;
				// Each checkbox and its edit box sit together in their own full-width vertical
				// row.
				var linearLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				linearLayout.LayoutParameters = linearLayoutParams;

				var checkBox = new CheckBox(Context);
				checkBox.Text = choice.Text;

				var editText = new EditText(Context);
				editText.SetPadding(10, 5, 0, 10);
				editText.Visibility = global::Android.Views.ViewStates.Gone;

				// The handler captures this iteration's choice and edit box. Unchecking hides and
				// empties the box so no stale text is reported.
				checkBox.CheckedChange += delegate(object src, CheckBox.CheckedChangeEventArgs ev)
				{
					if (ev.IsChecked && choice.NeedsAdditionalInput == true)
					{
						editText.Visibility = global::Android.Views.ViewStates.Visible;
					}
					else
					{
						editText.Text = "";
						editText.Visibility = global::Android.Views.ViewStates.Gone;
					}
				};
				Answers.Add(checkBox);
				linearLayout.AddView(checkBox);

				AdditionalValues.Add(editText);
				linearLayout.AddView(editText);

				AddView(linearLayout);
			}
		}

		public List<CheckBox> Answers { get; set; }
		public List<EditText> AdditionalValues { get; set; }

		public IEnumerable<ChoiceAnswer> SelectedChoices
		{
			get 
			{
				var selectedChoices = new List<ChoiceAnswer>();
				// Example: with choices Bus, Car and Walk and boxes 0 and 2 checked, two
				// ChoiceAnswers come back, for Bus and then Walk. Additional text is read only for
				// choices that need it.
				for (int i = 0; i < Answers.Count; i++)
				{
					if (Answers[i].Checked)
					{
						var choice = Choices.ElementAt (i);
						var ch = new ChoiceAnswer (choice.Id);
						if (choice.NeedsAdditionalInput == true && AdditionalValues.Count() > i) 
						{
							ch.AdditionalInput = AdditionalValues.ElementAt (i).Text;
						}
						selectedChoices.Add (ch);
					}
				}

				return selectedChoices;
			}
		}
	}
}
