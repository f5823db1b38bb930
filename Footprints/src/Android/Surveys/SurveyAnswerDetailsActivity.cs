/*
 * Shows one set of survey answers as a list of question, headline, segment and answer text views,
 * and lets the user edit, redo or submit it. OnCreate builds the view model from locator services,
 * reads the survey, version and answers ids from the intent, and wires the buttons and the view
 * model's submit streams. OnResume then calls LoadAnswers, which loads through the view model and
 * rebuilds the list. Submitting shows a loading dialog that one of the two submit streams hides,
 * followed by an action sheet of next steps or an error alert.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Splat;
using Footprints.Core.Surveys.ViewModels;
using System.Linq;
using Footprints.Core.Surveys;
using Footprints.Payload;
using Android.Text;
using Android.Graphics;
using Acr.UserDialogs;
using Footprints.Core.Offline;
using Footprints.Payload.REST;
using Question = Footprints.Payload.Question;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Footprints.Android.Surveys
{
    [Activity (ScreenOrientation = ScreenOrientation.Portrait)]
    public class SurveyAnswerDetailsActivity : ReactiveActionBarActivity<SurveyAnswerDetailsViewModel>
    {
        private AnswerRegistry _answerRegistry;
        private SurveyRegistry _surveyRegistry;
        private PendingActionExecutor _executor;
        private IUserDialogs _dialog;

        string SurveyId;
        string SurveyVersionId;
        string SurveyAnswersId;

        public SurveyAnswerDetailsActivity()
        {
            // Services are resolved from the Splat locator at construction, so they are already
            // set when OnCreate builds the view model from them.
            _answerRegistry = Locator.Current.GetService<AnswerRegistry>();
            _surveyRegistry = Locator.Current.GetService<SurveyRegistry>();
            _executor = Locator.Current.GetService<PendingActionExecutor>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
        }

        protected override async void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);
            SetContentView (Resource.Layout.ActivitySurveyAnswerDetails);
            // ReactiveUI's WireUpControls fills the public view properties at the bottom of the
            // class by matching their names to layout ids, so it must run after SetContentView and
            // before those properties are used.
            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.survey_answer_details_title);

            // The Up arrow is shown only when the list screen marked itself as the caller; the
            // Home press is handled in OnOptionsItemSelected.
            if (Navigation.IsFrom(Intent, "SurveyAnswerListActivity")) 
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            ViewModel = new SurveyAnswerDetailsViewModel(_surveyRegistry, _answerRegistry, _executor, MainApplication.CurrentUser);

            // These extras must hold Guid strings, because LoadAnswers and the submit handler
            // parse them with the Guid constructor.
            SurveyId = Intent.GetStringExtra("SurveyId");
            SurveyVersionId = Intent.GetStringExtra("SurveyVersionId");
            SurveyAnswersId = Intent.GetStringExtra("SurveyAnswersId");

            this.ConductSurveyAgain.Click += (src, ev) =>
            {
                // Passes no answers id and no caller marker, unlike Edit, so the conduct screen
                // gets only the survey and version.
                var intent = new Intent(this, typeof(ConductSurveyActivity));
                intent.PutExtra("SurveyId", SurveyId);
                intent.PutExtra("SurveyVersionId", SurveyVersionId);
                StartActivity(intent);
            };

            this.SubmitSurvey.Click += async (src, ev) =>
            {
                _dialog?.ShowLoading();
                // The loading dialog stays up until OnSubmitDone or OnSubmitMessage hides it.
                await ViewModel.SubmitAsync(new Guid(SurveyId), new Guid(SurveyAnswersId));
            };

            this.EditSurvey.Click += (src, ev) =>
            {
                var intent = new Intent(this, typeof(ConductSurveyActivity));
                Navigation.SetFrom(intent, "SurveyAnswerDetailsActivity");
                intent.PutExtra("SurveyId", SurveyId.ToString());
                intent.PutExtra("SurveyVersionId", SurveyVersionId.ToString());
                intent.PutExtra("SurveyAnswersId", SurveyAnswersId.ToString());
                StartActivity(intent);
            };

            // Only a true result counts as success; it closes the loading dialog and offers the
            // next-step choices from ConfigureNextChoice.
            ViewModel.OnSubmitDone
                .Where(x => x)
                .Subscribe(x =>
                {
                    _dialog?.HideLoading();
                    _dialog?.ActionSheet(ConfigureNextChoice());
                });

            ViewModel.OnSubmitMessage
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    // An empty message does nothing here, so only a non-empty text hides the
                    // loading dialog and shows the alert.
                    if (x != "")
                    {
                        _dialog?.HideLoading();
                        _dialog?.Alert(x, GetString(Resource.String.survey_android_error_title));
                    }
                });
        }

        protected override async void OnResume()
        {
            base.OnResume ();
            // The list is reloaded on every resume, including after returning from a
            // ConductSurveyActivity opened here.
            await LoadAnswers ();
        }

        protected override void OnDestroy()
        {
            if(_dialog != null)
            {
                // Nulling the field turns the later _dialog?. calls in the subscriptions into
                // no-ops once the activity is gone.
                _dialog.HideLoading();
                _dialog = null;
            }
            base.OnDestroy();
        }

        private async Task LoadAnswers ()
        {
            await ViewModel.LoadAsync (new Guid(SurveyId), new Guid(SurveyVersionId), new Guid(SurveyAnswersId));

            // Takes a list snapshot of the answers, which is walked twice below: once to collect
            // skipped ids, once to build the views.
            var root = ViewModel.Answers.CreateDerivedCollection (x => x).ToList();

            // Clears the rows from the previous load, since this runs on each resume.
            InnerLayout.RemoveAllViews ();

            // Find Skip logic
            List<Guid> skippingQuestions = new List<Guid> ();

            foreach (var q in root) {
                if (q.Question.ConditionalNavigations?.Any() == true) {
                    foreach (var conditionalNav in q.Question.ConditionalNavigations) {
                        // A question's navigation targets count as skipped when it has no answer
                        // or when that navigation's condition does not match the answer.
                        if (q.Answer == null || !conditionalNav.IsMatched(q.Answer)) {
                            skippingQuestions.AddRange (conditionalNav.Navigation);
                        }
                    }
                }
            }

            foreach (var q in root) {
                // Each row opens the conduct screen at its question, passing the answer id when
                // one exists and otherwise the headline id and segment number when present.
                var linkToQuestion = new EventHandler ((src, ev) => {

                    var intent = new Intent(this, typeof(ConductSurveyActivity));
                    Navigation.SetFrom(intent, "SurveyAnswerDetailsActivity");
                    intent.PutExtra("SurveyId", SurveyId.ToString());
                    intent.PutExtra("SurveyVersionId", SurveyVersionId.ToString());
                    intent.PutExtra("SurveyAnswersId", SurveyAnswersId.ToString());
                    intent.PutExtra("QuestionId", q.Question.Id.ToString());
                    if (q.Answer != null) {
                        intent.PutExtra("QuestionAnswersId", q.Answer.Id.ToString());
                    } else {
                        if (q.Headline != null) {
                            intent.PutExtra ("HeadlineId", q.Headline.Id.ToString ());
                        }
                        if (q.Segment != null) {
                            intent.PutExtra ("SegmentNum", q.Segment.Number);
                        }
                    }
                        
                    StartActivity(intent);
                });

                TextView questionHeaderText = null;
                var isLocationQuestion = q.Question.QuestionTypeId == 15;

                var isSkipping = false;

                if (skippingQuestions.Contains(q.Question.Id))
                {
                    isSkipping = true;
                }
                else if (q.Question.ParentId.HasValue)
                {
                    // A child inherits skipping from its parent, and its own id is added so its
                    // children are caught too; this only reaches children that come after their
                    // parent in the list.
                    if (skippingQuestions.Contains(q.Question.ParentId.Value))
                    {
                        isSkipping = true;
                        skippingQuestions.Add(q.Question.Id);
                    }
                }

                // Without a header, questionHeaderText stays null and the yellow marking below has
                // nothing to color.
                if (!q.SkipQuestionHeader)
                    {
                        questionHeaderText = new TextView(this);
                        questionHeaderText.SetTypeface(null, TypefaceStyle.Bold);
                        questionHeaderText.Text = q.Question.NumberForDisplay + ". " + q.Question.Content;
                        InnerLayout.AddView(questionHeaderText);
                        questionHeaderText.Click += linkToQuestion;
                    }
                if (q.Headline != null)
                    {
                        var headlineText = new TextView(this);
                        headlineText.SetTypeface(null, TypefaceStyle.Italic);
                        headlineText.Text = q.Headline.Text;
                        InnerLayout.AddView(headlineText);
                        headlineText.Click += linkToQuestion;
                    }
                    if (q.Segment != null) {

                        var text = new TextView (this);
                        text.SetTypeface(null, TypefaceStyle.Italic);
                        text.Text = q.Segment.Name;
                        InnerLayout.AddView (text);
                        text.Click += linkToQuestion;

                    }
                // A header turns yellow when the answer text is blank or there is no answer,
                // except for location questions and skipped ones.
                if (q.Answer != null)
                    {
                        var answerText = new TextView(this);
                        answerText.Text = GetAnswerText(q.Question, q.Answer);
                        InnerLayout.AddView(answerText);

                        if (string.IsNullOrWhiteSpace(answerText.Text) && !isLocationQuestion && !isSkipping)
                        {
                            questionHeaderText?.SetBackgroundColor(Color.Yellow);
                        }
                    }
                    else if (!isLocationQuestion && !isSkipping && questionHeaderText != null)
                    {
                        questionHeaderText?.SetBackgroundColor(Color.Yellow);
                    }


                var space = new Space(this);
                    InnerLayout.AddView(space);
            }
        }

        /// <summary>
        /// Home finishes the activity; the base handler still runs for every item.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Checks the answer fields in a fixed order and returns the first that applies, so an
        /// answer with choice values never reaches the later checks.
        /// </summary>
        private string GetAnswerText (Question question, Answer answer)
        {        
            // Builds an HTML list, one entry per choice whose id is found in the question, with
            // additional input after a colon; choices not found are dropped, and Html.FromHtml
            // turns the markup back into plain text.
            if (answer.ChoiceValues != null && answer.ChoiceValues.Any ()) {
                string selectedOptions = "";
                foreach (var choice in answer.ChoiceValues) {
                    var qChoice = question.Choices.FirstOrDefault (c => c.Id == choice.ChoiceId);
                    if (qChoice != null) {
                        selectedOptions += "&#8226;  ";
                        if (!string.IsNullOrWhiteSpace (choice.AdditionalInput)) {
                            selectedOptions += qChoice.Text + " : " + choice.AdditionalInput;
                        } else {
                            selectedOptions += qChoice.Text;
                        }
                        selectedOptions += "<br></br>";
                    }

                }
                return Html.FromHtml (selectedOptions).ToString();
            }
            // Segment answers need both ends; with only one, the other checks run instead.
            if (answer.SegmentStartLocation != null && answer.SegmentEndLocation != null) {
                return GetString(Resource.String.survey_answer_details_segment_from) + " " + answer.SegmentStartLocation.GeoName.Name + " " + GetString(Resource.String.survey_answer_details_segment_to) + " " + answer.SegmentEndLocation.GeoName.Name;
            }
            if (question.QuestionTypeId == 8) { // Boolean with comments
                var text = answer.BooleanValue.HasValue
                    ? answer.BooleanValue.Value ? GetString(Resource.String.survey_answer_details_yes) : GetString(Resource.String.survey_answer_details_no)
                    : GetString(Resource.String.survey_answer_unanswered);

                // With a comment, the yes, no or unanswered text gets a line break and the
                // comment, passed through Html.FromHtml.
                if (!string.IsNullOrWhiteSpace (answer.StringValue)) {
                    text = text + "<br></br>" + answer.StringValue;
                    return Html.FromHtml (text).ToString();
                }
                return text;
            }
            // One decimal place, so 3.14 shows as 3.1.
            if (answer.FloatValue.HasValue)
                return answer.FloatValue.Value.ToString("0.0");
            if (answer.IntValue.HasValue) {
                // For type 12 the localized points word is appended, so 7 shows as 7 followed by
                // that word.
                if (question.QuestionTypeId == 12) {
                    return answer.IntValue.Value.ToString () + " " + GetString(Resource.String.survey_answer_details_points);
                }
                return answer.IntValue.Value.ToString();
            }
            if (answer.TimeValue.HasValue)
                return answer.TimeValue.Value.ToString("t"); // Short time pattern
            if (answer.Date.HasValue) {
                // A date on the last day of the year shows only its year; any other date shows
                // month name and year.
                if (answer.Date.Value.Month == 12 && answer.Date.Value.Day == 31) {
                    return answer.Date.Value.Year.ToString ();    
                }

                return answer.Date.Value.ToString("MMMM yyyy"); 
            }
                
            // A start date without an end date falls through to the location and string checks.
            if (answer.DateFrom.HasValue) {
                if (answer.DateTo.HasValue) {
                    return string.Format ("{0} {1} {2} {3}" , GetString(Resource.String.survey_answer_details_segment_from), answer.DateFrom.Value.ToString("dd/MM/yyyy"), GetString(Resource.String.survey_answer_details_segment_to), answer.DateTo.Value.ToString("dd/MM/yyyy"));
                }
            }
            if (answer.LocationValue != null)
                return answer.LocationValue.GeoName.Name;
                
            // May return null when none of the above applies.
            return answer.StringValue;
        }

        /// <summary>
        /// Offers media, new survey and back-to-list actions plus a cancel that does nothing; each
        /// action finishes this activity, the first two after starting their next screen.
        /// </summary>
        private ActionSheetConfig ConfigureNextChoice () {

            var config = new ActionSheetConfig ();

            config.SetCancel (GetString (Resource.String.survey_android_cancel), null);

            var manageMedia = new ActionSheetOption (GetString (Resource.String.survey_answer_details_manage_media), () => {
                    
                var intent = new Intent(this, typeof(SurveyAnswerMediaActivity));
                Navigation.SetFrom(intent, "SurveyAnswerDetailsActivity");
                // Ids come from the loaded view model rather than this activity's intent fields.
                intent.PutExtra("SurveyId", ViewModel.SurveyAnswers.SurveyId.ToString());
                intent.PutExtra("SurveyAnswersId", ViewModel.SurveyAnswers.Id.ToString());
                StartActivity(intent);
                Finish ();
            });

            config.Options.Add (manageMedia);

            var newSurvey = new ActionSheetOption (GetString (Resource.String.survey_answer_details_new_survey_action_sheet), () => {
                    
                var intent = new Intent(this, typeof(ConductSurveyActivity));
                Navigation.SetFrom(intent, "SurveyAnswerDetailsActivity");
                intent.PutExtra("SurveyId", ViewModel.SurveyAnswers.SurveyId.ToString());
                intent.PutExtra("SurveyVersionId", ViewModel.SurveyAnswers.SurveyVersionId.ToString());
                StartActivity(intent);
                Finish ();
            });

            config.Options.Add (newSurvey);

            var mySurveys = new ActionSheetOption (GetString (Resource.String.survey_answer_details_mysurveys_action_sheet), () => {
                    
                Finish ();
            });

            config.Options.Add (mySurveys);

            return config;

        }

        /// <summary>
        /// Set by WireUpControls in OnCreate, so they are null before it runs.
        /// </summary>
        public Toolbar Toolbar { get; set; }
        public LinearLayout InnerLayout { get; set; }
        public Button ConductSurveyAgain { get; set; }
        public Button SubmitSurvey { get; set; }
        public Button EditSurvey { get; set; }
    }
}
