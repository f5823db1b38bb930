/*
 * Lists each question choice as a checkbox with a fluency spinner beside it. The spinner is
 * visible only while the box is checked and the choice needs additional input. Choices, Answers
 * and AdditionalValues are matched by index, so position i in each refers to the same row.
 * SetQuestion sorts the choices by text and builds the rows. SetAnswer then checks boxes and picks
 * levels from a stored answer, and SelectedChoices turns the checked rows back into ChoiceAnswer
 * objects.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Footprints.Payload;
using System.Collections.Generic;
using System.Linq;

namespace Footprints.Android.Surveys.Views
{
  public class LanguageQuestionView : QuestionView
  {
    public const int QuestionTypeId = 5;
    public IEnumerable<QuestionChoice> Choices;
    public string[] Levels;

    public LanguageQuestionView(Context context) :
      base(context)
    {
      // The lists must exist before Initialize, because AddChoices appends to them.
      Choices = new QuestionChoice[] { };
      Answers = new List<CheckBox>();
      AdditionalValues = new List<Spinner>();
      Initialize();
    }

    public LanguageQuestionView(Context context, bool isEditMode = false) :
      base(context)
    {
      Choices = new QuestionChoice[] { };
      Answers = new List<CheckBox>();
      AdditionalValues = new List<Spinner>();
      IsEditMode = isEditMode;
      Initialize();
    }

    public LanguageQuestionView(Context context, IAttributeSet attrs) :
      base(context, attrs)
    {
      Choices = new QuestionChoice[] { };
      Answers = new List<CheckBox>();
      AdditionalValues = new List<Spinner>();
      Initialize();
    }

    public LanguageQuestionView(Context context, IAttributeSet attrs, int defStyle) :
      base(context, attrs, defStyle)
    {
      Choices = new QuestionChoice[] { };
      Answers = new List<CheckBox>();
      AdditionalValues = new List<Spinner>();
      Initialize();
    }

    public override void SetQuestion(Question question, bool hideText = false)
    {
      base.SetQuestion(question, hideText);

      // Rows are created in this text order, and later index lookups rely on Choices enumerating
      // in that same order each time.
      Choices = question.Choices.OrderBy(c => c.Text);
      AddChoices();
    }

    public override void SetAnswer(Answer answer)
    {
      base.SetAnswer(answer);

      // Walks the choices by position so that the i-th choice is paired with the i-th checkbox and
      // spinner.
      for (int i = 0; i < Choices.Count(); i++)
      {
        var choice = Choices.ElementAt(i);
        // The null-conditional gives null when ChoiceValues is null, so a missing list and an
        // unanswered choice both skip the row.
        var choiceAnswer = answer.ChoiceValues?.FirstOrDefault(c => c.ChoiceId == choice.Id);
        if (answer.ChoiceValues != null && choiceAnswer != null)
        {
          Answers.ElementAt(i).Checked = true;
          if (choice.NeedsAdditionalInput == true)
          {
            AdditionalValues.ElementAt(i).Visibility = global::Android.Views.ViewStates.Visible;
            // Matches the stored text against Levels. That index is the spinner position, because
            // the spinner's adapter is built from Levels.
            var spinnerIndex = Levels.ToList().FindIndex(x => x == choiceAnswer.AdditionalInput);
            AdditionalValues.ElementAt(i).SetSelection(spinnerIndex);
          }
        }
      }
    }

    public void Initialize()
    {
      base.Initialize();
      // Levels is loaded before AddChoices because every row's spinner adapter is built from it.
      // Choices is still empty here, so no rows are added yet.
      Levels = Resources.GetStringArray(Resource.Array.language_fluency_index);
      AddChoices();
    }

    void AddChoices()
    {
      foreach (var choice in Choices)
      {
        var linearlayout = new LinearLayout(Context);
        linearlayout.Orientation = Orientation.Horizontal;
        // With the checkbox weighted 2 and the spinner weighted 1, the checkbox takes two thirds
        // of the row and the spinner one third.
        linearlayout.WeightSum = 3;
        LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
        linearlayout.LayoutParameters = lp;

        var checkbox = new CheckBox(Context);
        checkbox.Text = choice.Text;
        LinearLayout.LayoutParams clp = new LinearLayout.LayoutParams(0, LayoutParams.WrapContent, weight: 2);
        checkbox.LayoutParameters = clp;


        var spinner = new Spinner(Context);
        LinearLayout.LayoutParams slp = new LinearLayout.LayoutParams(0, LayoutParams.WrapContent, weight: 1);
        spinner.LayoutParameters = slp;
        spinner.Adapter = new ArrayAdapter<string>(Context, Resource.Layout.support_simple_spinner_dropdown_item, Levels);
        // Hidden until its checkbox is checked.
        spinner.Visibility = global::Android.Views.ViewStates.Gone;
        spinner.SetGravity(GravityFlags.Left);

        // The handler captures this iteration's choice and spinner. Unchecking hides the spinner
        // but keeps its selection.
        checkbox.CheckedChange += (src, ev) =>
        {
          if (ev.IsChecked && choice.NeedsAdditionalInput == true)
            spinner.Visibility = global::Android.Views.ViewStates.Visible;
          else
            spinner.Visibility = global::Android.Views.ViewStates.Gone;
        };

        // Both lists get one entry per choice in the same iteration, which keeps their indexes
        // aligned with Choices.
        Answers.Add(checkbox);
        linearlayout.AddView(checkbox);
        AdditionalValues.Add(spinner);
        linearlayout.AddView(spinner);
        this.AddView(linearlayout);
      }
    }

    public List<CheckBox> Answers { get; set; }

    public List<Spinner> AdditionalValues { get; set; }

    public IEnumerable<ChoiceAnswer> SelectedChoices
    {
      get
      {
        var selected = new List<ChoiceAnswer>();
        for (int i = 0; i < Answers.Count; i++)
        {
          if (Answers[i].Checked)
          {
            var choice = Choices.ElementAt(i);
            var answer = new ChoiceAnswer(choice.Id);
            // The count guard avoids indexing past the spinners. SelectedItem is one of the Levels
            // strings, so it is cast to string.
            if (choice.NeedsAdditionalInput == true && AdditionalValues.Count() > i)
              answer.AdditionalInput = (string)AdditionalValues.ElementAt(i).SelectedItem;

            selected.Add(answer);
          }
        }
        return selected;
      }
    }
  }
}
