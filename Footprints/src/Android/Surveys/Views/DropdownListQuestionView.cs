/*
 * Presents the question's choices in a spinner sorted by text, plus a text box that appears only
 * for choices flagged as needing additional input. SetQuestion builds the adapter from the sorted
 * Choices, so a spinner position is also an index into Choices. ItemSelected records the chosen
 * Id, and SelectedChoice turns it into a ChoiceAnswer for QuestionView.GetAnswer. SetQuestion must
 * run before SetAnswer, which looks the saved choice up in Choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Footprints.Payload;

namespace Footprints.Android.Surveys.Views
{
	public class DropdownListQuestionView : QuestionView
	{
		public const int QuestionTypeId = 3;
		public IEnumerable<QuestionChoice> Choices;

		private Guid? _selectedOption = null;

		public DropdownListQuestionView(Context context) : base(context) { Choices = new QuestionChoice[] { }; Initialize(); }
		public DropdownListQuestionView(Context context, bool isEditMode = false) : base(context)
		{
			IsEditMode = isEditMode;
			Initialize();
		}
		public DropdownListQuestionView(Context context, IAttributeSet attrs) : base(context, attrs) { Choices = new QuestionChoice[] { }; Initialize(); }
		public DropdownListQuestionView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Choices = new QuestionChoice[] { }; Initialize(); }

		public new void Initialize()
		{
			base.Initialize();

			Answer = new Spinner(Context);
			Answer.ItemSelected += Answer_ItemSelected;
			Answer.ViewAttachedToWindow += Answer_ViewAttachedToWindow;
			AddView(Answer);

			AdditionalInput = new EditText(Context);
			AdditionalInput.Visibility = global::Android.Views.ViewStates.Gone;
			AddView(AdditionalInput);
		}

		public override void SetQuestion(Question question, bool hideText = false)
		{
			base.SetQuestion(question, hideText);

			// The adapter below is filled from this same ordering; keep the two in step or spinner
			// positions map to the wrong choice.
			Choices = question.Choices.OrderBy(c => c.Text);

			if (Answer == null)
			{
				Initialize();
			}
			Answer.Adapter = new ArrayAdapter<string>(Context, Resource.Layout.support_simple_spinner_dropdown_item, Choices.Select(x => x.Text).ToArray());
			Answer.ItemSelected += Answer_ItemSelected;
			Answer.ViewAttachedToWindow += Answer_ViewAttachedToWindow;
			ExpandSpinner();
		}

		void Answer_ViewAttachedToWindow(object sender, View.ViewAttachedToWindowEventArgs e)
		{
			ExpandSpinner();
		}

		/// <summary>
		/// Opens the dropdown list by simulating a tap, but only outside edit mode. Any exception
		/// is swallowed, so a failed open leaves the view usable.
		/// </summary>
		private void ExpandSpinner()
		{
			try
			{
				if (!IsEditMode)
					Answer.PerformClick();
			}
			catch (Exception)
			{
			}
		}

		private void Answer_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// The selection is remembered as a choice Id, so SelectedChoice stays null until this
			// handler has run once.
			_selectedOption = Choices.ElementAt(e.Position).Id;
			if (e.Position < Enumerable.Count(Choices))
			{
				if (Choices.ElementAt(e.Position).NeedsAdditionalInput == true)
				{
					AdditionalInput.Visibility = global::Android.Views.ViewStates.Visible;
				}
				else
				{
					// Hiding the box also clears it, so text typed for a previous choice is not
					// sent with this one.
					AdditionalInput.Text = "";
					AdditionalInput.Visibility = global::Android.Views.ViewStates.Gone;
				}
			}
			else
			{
				AdditionalInput.Text = "";
				AdditionalInput.Visibility = global::Android.Views.ViewStates.Gone;
			}
		}

		public override void SetAnswer(Answer answer)
		{
			base.SetAnswer(answer);
			if (answer.ChoiceValues != null && answer.ChoiceValues.Any())
			{
				var selectedAnswer = answer.ChoiceValues.First();
				// Only the first stored choice is restored because the spinner holds one
				// selection. Its position comes from the sorted order of Choices.
				var choice = Choices.ToList().FindIndex(c => c.Id == selectedAnswer.ChoiceId);
				Answer.SetSelection(choice);
				AdditionalInput.Text = selectedAnswer.AdditionalInput;
				ExpandSpinner();
			}
		}

		public Spinner Answer { get; set; }
		public EditText AdditionalInput { get; set; }
		public ChoiceAnswer SelectedChoice
		{
			get 
			{
				if (_selectedOption != null)
				{
					var choice = new ChoiceAnswer(_selectedOption.Value);
					// The additional text is attached only when the choice at the spinner's
					// current position asks for it.
					if (Answer.SelectedItemPosition < Enumerable.Count(Choices))
					{
						if (Choices.ElementAt(Answer.SelectedItemPosition).NeedsAdditionalInput == true)
						{
							choice.AdditionalInput = AdditionalInput.Text;
						}
					}
					return choice;
				}

				return null;
			}
		}
	}
}
