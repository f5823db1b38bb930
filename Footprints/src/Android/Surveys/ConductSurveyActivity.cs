/*
 * Runs a survey-taking screen on Android: it loads a survey, and optionally an existing answer
 * set, into a ConductSurveyViewModel, then shows one question at a time in an embedded
 * QuestionInputModeFragment. The view model's CurrentQuestion is the hub. Every change to it flows
 * through CurrentQuestionChanged, which pushes the section, headline, segment, question and stored
 * answer into the fragment and refreshes the buttons and drawer. Next and Previous clicks first
 * copy the fragment's input into the in-memory answer set and then fire view model commands, whose
 * subscriptions call MoveNext or MovePrevious to walk contextual headlines, segments and root
 * questions. Notes, audio, video and pictures are attached to the current answer; only
 * SaveCurrentAnswerAsync persists through ViewModel.SaveAsync.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Net;
using Android.Provider;

using Acr.UserDialogs;
using ReactiveUI;
using Splat;
using Footprints.Core.Projects;
using Footprints.Core;
using Footprints.Core.Offline;
using Footprints.Core.Surveys;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Payload;
using Footprints.Payload.REST;
using Question = Footprints.Payload.Question;
using QuestionType = Footprints.Core.Surveys.QuestionType;

namespace Footprints.Android.Surveys
{
	/// <summary>
	/// Portrait is fixed, so rotation does not recreate the activity; OnSaveInstanceState still
	/// runs when the system reclaims it.
	/// </summary>
	[Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ConductSurveyActivity : ReactiveUI.AndroidSupport.ReactiveActionBarActivity<ConductSurveyViewModel>
    {
        /// <summary>
        /// Services are resolved from the Splat locator rather than injected, so each one must be
        /// registered before this activity is created.
        /// </summary>
        public ConductSurveyActivity()
            : base()
        {
            _surveyRegistry = Locator.Current.GetService<SurveyRegistry>();
            _answerRegistry = Locator.Current.GetService<AnswerRegistry>();
            _projectRegistry = Locator.Current.GetService<ProjectRegistry>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _sensors = Locator.Current.GetService<Sensors>();
            _executor = Locator.Current.GetService<PendingActionExecutor>();
        }

        /// <summary>
        /// Set to null in OnDestroy, which is why every use goes through the null-conditional
        /// operator.
        /// </summary>
        IUserDialogs _dialog;
        SurveyRegistry _surveyRegistry;
        AnswerRegistry _answerRegistry;
        ProjectRegistry _projectRegistry;
        Sensors _sensors;
        PendingActionExecutor _executor;

		/// <summary>
		/// WireUpControls fills these view properties by matching their names to the ids in
		/// ConductSurveyLayout, so renaming one breaks the lookup.
		/// </summary>
		public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
        public global::Android.Support.V4.Widget.DrawerLayout Drawer { get; set; }
        public global::Android.Widget.ListView LeftDrawer { get; set; }
        public global::Android.Widget.Button Next { get; set; }
        public global::Android.Widget.Button Previous { get; set; }
        public global::Android.Widget.Button Preview { get; set; }
        public global::Android.Widget.Button AddNote { get; set; }
        public global::Android.Widget.Button AddVideo { get; set; }
        public global::Android.Widget.Button AddAudio { get; set; }
        public global::Android.Widget.Button AddPicture { get; set; }
        /// <summary>
        /// The fragment renders the current question and is the source of the answer read by
        /// GetAnswer in the click handlers.
        /// </summary>
        public Footprints.Android.Surveys.Fragments.QuestionInputModeFragment QuestionInput { get; set; }

        /// <summary>
        /// PICK_IMAGE_CODE results feed the project upload dialog, while PICK_PICTURE_CODE results
        /// are attached to the current answer as media; the two must stay distinct.
        /// </summary>
        private const int PICK_IMAGE_CODE = 0;
        private const int PICK_VIDEO_CODE = 1;
        private const int PICK_AUDIO_CODE = 2;
        private const int PICK_PICTURE_CODE = 3;

        /// <summary>
        /// True when the activity was opened to edit one specific answer or question; Preview then
        /// stays visible as an edit/done button and does not open the details screen.
        /// </summary>
        bool _isEditSpecificQuestion = false;

        /// <summary>
        /// The setup order matters: the fragment is attached, the view model is created and
        /// subscribed, the answer set and survey are loaded, and only then is a specific question
        /// shown and the drawer built from the loaded data.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ConductSurveyLayout);
            
            // link the ui elements
            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.conduct_survey);

            // The up arrow is only offered when launched from one of these survey screens;
            // pressing it finishes this activity in OnOptionsItemSelected.
            if (Navigation.IsFrom(Intent, "SurveyListActivity", "SurveyDetailsActivity", "SurveyAnswerListActivity", "SurveyAnswerDetailsActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);

            }

            // hook up the input mode fragment
            QuestionInput = Footprints.Android.Surveys.Fragments.QuestionInputModeFragment.NewInstance();
            // The container is replaced rather than added, so a recreated activity does not stack
            // a second input fragment.
            var trans = FragmentManager.BeginTransaction();
            trans.Replace(Resource.Id.fragmentContainer, QuestionInput);
            trans.Commit();

            // per this bug: stackoverflow.com/questions/24105294/nested-fragment-causes-oncreateview-to-be-called-twice
            FragmentManager.ExecutePendingTransactions();

            // create the view model
            ViewModel = new ConductSurveyViewModel(_surveyRegistry, _answerRegistry, MainApplication.CurrentUser, _sensors);

            // wire up the input mode page to the current question
            ViewModel.WhenAnyValue(x => x.CurrentQuestion)
                .Subscribe(x => { CurrentQuestionChanged(x); });

            // wire up the commands
            ViewModel.Next.Subscribe(x => { MoveNext(); });
            // These subscriptions turn each command execution from the Next/Previous clicks into
            // the actual navigation in MoveNext and MovePrevious.
            ViewModel.Previous.Subscribe(x => { MovePrevious(); });

            // display the loaded state
            var surveyId = Intent.GetStringExtra("SurveyId");
            // The Guid constructor throws on a missing or malformed SurveyId or SurveyVersionId,
            // so callers must always supply both extras.
            var surveyVersionId = Intent.GetStringExtra("SurveyVersionId");
            var surveyAnswerId = Intent.GetStringExtra("SurveyAnswersId");
            var questionAnswerId = Intent.GetStringExtra("QuestionAnswersId");
            var questionId = Intent.GetStringExtra("QuestionId");

            ViewModel.SurveyId = new Guid(surveyId);
            ViewModel.SurveyVersionId = new Guid(surveyVersionId);

            // A saved bundle takes priority over the intent, so an answer set created before the
            // activity was recreated is reopened instead of starting a new one.
            if (savedInstanceState?.ContainsKey("SurveyAnswersId") == true)
                surveyAnswerId = savedInstanceState.GetString("SurveyAnswersId");

            // An existing answer set is loaded before the survey itself, so LoadAsync runs with
            // the answers already present.
            var isEdit = !string.IsNullOrWhiteSpace(surveyAnswerId);
            if (isEdit)
                await ViewModel.LoadSurveyAnswer(ViewModel.SurveyId, new Guid(surveyAnswerId));
            
            await ViewModel.LoadAsync(ViewModel.SurveyId, ViewModel.SurveyVersionId);

            // The GPS location is captured only for a brand-new answer set; editing an existing
            // one keeps its original location.
            if (string.IsNullOrWhiteSpace(surveyAnswerId))
            {
                await ViewModel.SaveGPSLocation();
            }

            // Editing a saved answer jumps straight to it and turns Preview into an "edit" button
            // that just closes the screen.
            if (!string.IsNullOrWhiteSpace(questionAnswerId))
            {
                var questionAnswerGUID = new Guid(questionAnswerId);
                var answer = ViewModel.SurveyAnswers.Answers.FirstOrDefault(x => x.Id == questionAnswerGUID);
                ViewModel.ShowAnswer(answer);
                _isEditSpecificQuestion = true;

                Preview.Visibility = ViewStates.Visible;
                Preview.Text = GetString(Resource.String.edit);
            }
            else if (!string.IsNullOrWhiteSpace(questionId))
            {
                var questionGUID = new Guid(questionId);
                var headlineIdString = Intent.GetStringExtra("HeadlineId");
                // Both the intent default -1 and the check below mean that a missing SegmentNum
                // extra yields no segment.
                int? segmentNum = Intent.GetIntExtra("SegmentNum", -1);

                Guid? headlineIdGUID = null;
                if (!string.IsNullOrWhiteSpace(headlineIdString))
                {
                    headlineIdGUID = new Guid(headlineIdString);
                }

                if (segmentNum == -1)
                {
                    segmentNum = null;
                }

                // Opening a specific question, for example from the drawer, also counts as edit
                // mode, with the same Preview behaviour.
                _isEditSpecificQuestion = true;

                Preview.Visibility = ViewStates.Visible;
                Preview.Text = GetString(Resource.String.edit);

                ViewModel.ShowQuestion(questionGUID, headlineIdGUID, segmentNum);
            }

            // if we're coming back from the review page, show the correct question
            if (savedInstanceState?.ContainsKey("QuestionAnswersId") == true)
            {
                // Restores the question being answered before recreation; the answer is looked up
                // in the freshly loaded answer set and skipped if it no longer exists.
                var answerIdString = savedInstanceState.GetString("QuestionAnswersId");
                var answerGuid = new Guid(answerIdString);
                var answer = ViewModel.SurveyAnswers.Answers.FirstOrDefault(x => x.Id == answerGuid);

                if (answer != null)
                    ViewModel.ShowAnswer(answer);
            }
            else if (savedInstanceState?.ContainsKey("QuestionId") == true)
            {
                var qidString = savedInstanceState.GetString("QuestionId");
                var hidString = savedInstanceState.GetString("HeadlineId");
                // GetInt returns 0 when the key is absent, so a stored segment number of 0 is read
                // back as no segment at all.
                int? segmentNum = savedInstanceState.GetInt("SegmentNum");

                if (segmentNum == 0) segmentNum = null;

                Guid? headlineIdGUID = null;
                if (!string.IsNullOrWhiteSpace(hidString))
                {
                    headlineIdGUID = new Guid(hidString);
                }

                ViewModel.ShowQuestion(new Guid(qidString), headlineIdGUID, segmentNum);
            }

            // show the consent dialog
            if (!isEdit && ViewModel.Survey.IsRequireConsent)
            {
                ShowConsentConfirmDialog();
            }
            
            // wire up the questions drawer
            LeftDrawer.Adapter = Navigations.CommonNavigationDrawer.ConductSurveyAdapterQuestions(this, ViewModel);
            // Built only after loading so the adapter sees the loaded questions;
            // CurrentQuestionChanged rebuilds it after every move.
            LeftDrawer.Divider = new PaintDrawable(Color.Black);
            LeftDrawer.DividerHeight = 2;
            // The click handler receives the raw survey id strings so it can relaunch this
            // activity aimed at the chosen question.
            LeftDrawer.ItemClick += Navigations.CommonNavigationDrawer.ConductSurveyClickQuestion(this, _dialog, "ConductSurveyActivity", surveyId, surveyVersionId, Drawer);

            // fix double transparency issue while sliding the drawer
            Drawer.Background = new PaintDrawable(Color.White);
            LeftDrawer.Background = new PaintDrawable(Color.White);

            // wire up the buttons
            Next.Click += Next_Click;
            Previous.Click += Previous_Click;
            Preview.Click += Preview_Click;
            AddNote.Click += AddNote_Click;
            AddVideo.Click += AddVideo_Click;
            AddAudio.Click += AddAudio_Click;
            AddPicture.Click += AddPicture_Click;
        }

        /// <summary>
        /// Captures a photo to attach to the current answer; its result arrives in OnActivityResult
        /// under PICK_PICTURE_CODE.
        /// </summary>
        private async void AddPicture_Click(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent("android.media.action.IMAGE_CAPTURE");

                // Nothing happens when no camera app can handle the intent; the permission check
                // only runs when one exists.
                if (intent.ResolveActivity(PackageManager) != null)
                {
                    var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                    if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        // Permission is requested only after a check fails, and a second refusal
                        // ends with an alert and no camera launch.
                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(
                            Plugin.Permissions.Abstractions.Permission.Camera);
                        status = results[Plugin.Permissions.Abstractions.Permission.Camera];

                        if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            _dialog?.Alert("Sorry, we cannot access your camera");
                            return;
                        }
                    }
                    StartActivityForResult(intent, PICK_PICTURE_CODE);
                }
            } 
            catch (Exception ex)
            {
                // Permission plugin failures are reported as a three-second error toast instead of
                // crashing the async void handler.
                _dialog?.ShowError(ex.Message, 3000);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
        }
        /// <summary>
        /// Hides any loading indicator this screen left open and drops the dialog service, so late
        /// callbacks see null and skip their messages.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Saves the current input and leaves; for a full run it opens the answer details screen
        /// for this answer set.
        /// </summary>
        async void Preview_Click(object sender, EventArgs e)
        {
            // Saving is skipped on a contextual question with no headline or a segmented question
            // with no segment, because the answer key would lack that context.
            if (!(ViewModel.CurrentQuestion.QuestionTypeId == (int)QuestionType.Contextual && ViewModel.CurrentHeadline == null) &&
                !(ViewModel.CurrentQuestion.QuestionTypeId == (int)QuestionType.Segmented && ViewModel.CurrentSegment == null))
            {
                await SaveCurrentAnswerAsync();
            }

            // In edit mode the caller screen is simply returned to; otherwise the details screen
            // is started before this one finishes.
            if (!_isEditSpecificQuestion)
            {
                Intent intent = new Intent(this, typeof(SurveyAnswerDetailsActivity));
                intent.PutExtra("SurveyId", ViewModel.SurveyId.ToString());
                intent.PutExtra("SurveyVersionId", ViewModel.SurveyVersionId.ToString());
                intent.PutExtra("SurveyAnswersId", ViewModel.SurveyAnswers.Id.ToString());

                StartActivity(intent);
            }

            Finish();            
        }
       
        // saves the current answer for the given question
        private async System.Threading.Tasks.Task SaveCurrentAnswerAsync()
        {
            var currentAnswer = ViewModel.GetAnswer(
                ViewModel.CurrentQuestion.Id,
                ViewModel.CurrentQuestion.QuestionTypeId,
                ViewModel.CurrentHeadline?.Id,
                ViewModel.CurrentSegment?.Number);

            var update = QuestionInput.GetAnswer();
            currentAnswer.Update(update);
            ViewModel.SurveyAnswers.AddOrUpdateAnswer(currentAnswer);
            
            await ViewModel.SaveAsync();
        }

        /// <summary>
        /// Keeps the current input in memory without persisting it, then runs the Previous command,
        /// whose subscription calls MovePrevious.
        /// </summary>
        void Previous_Click(object sender, EventArgs e)
        {
            var currentAnswer = ViewModel.GetAnswer(
                ViewModel.CurrentQuestion.Id,
                ViewModel.CurrentQuestion.QuestionTypeId,
                ViewModel.CurrentHeadline?.Id,
                ViewModel.CurrentSegment?.Number);

            var update = QuestionInput.GetAnswer();
            currentAnswer.Update(update);
            ViewModel.SurveyAnswers.AddOrUpdateAnswer(currentAnswer);

            // Execute returns a cold observable, so the empty Subscribe is what actually runs the
            // command.
            ViewModel.Previous.Execute(null).Subscribe();
        }

        /// <summary>
        /// Stores the fragment's input and advances. When a question with conditional navigation
        /// already had a different answer, the user must confirm first, because answers on the old
        /// branch are deleted.
        /// </summary>
        void Next_Click(object sender, EventArgs e)
        {
            // check if it's part of a conditional navigation path
            // and if it is, check if we have to delete existing answers.
            // if so, confirm. 

            var hasExisting = ViewModel.HasAnswer(
                 ViewModel.CurrentQuestion.Id,
                 ViewModel.CurrentQuestion.QuestionTypeId,
                 ViewModel.CurrentHeadline?.Id,
                 ViewModel.CurrentSegment?.Number);

            var existingAnswer = ViewModel.GetAnswer(
                 ViewModel.CurrentQuestion.Id,
                 ViewModel.CurrentQuestion.QuestionTypeId,
                 ViewModel.CurrentHeadline?.Id,
                 ViewModel.CurrentSegment?.Number);

            // grab the current answer
            var newAnswer = QuestionInput.GetAnswer();

            var dialogShown = false;

            // CompareTo is used as an equality test here: true means the new input matches the
            // stored answer, so an unchanged answer never prompts.
            if (hasExisting && 
                ViewModel.CurrentQuestion.ConditionalNavigations?.Any() == true &&
                !newAnswer.CompareTo(existingAnswer))
            {
                var alert = new ConfirmConfig();

                alert.Title = base.GetString(Resource.String.conditional_branching_alert_title);
                alert.Message = base.GetString(Resource.String.conditional_branching_alert_description);
                alert.OkText = base.GetString(Resource.String.conditional_branching_alert_ok_button);
                alert.CancelText = base.GetString(Resource.String.conditional_branching_alert_cancel_button);
                alert.OnConfirm = x =>
                {
                    if (x)
                    {
                        // get the potential target of the navigation
                        var pathQuestions = ViewModel.SurveyManager.GetConditionPathQuestions(ViewModel.CurrentQuestion, existingAnswer);
                        
                        // update the answer
                        existingAnswer.Update(newAnswer);
                        ViewModel.SurveyAnswers.AddOrUpdateAnswer(existingAnswer);

                        // delete the answers from the potential targets
                        ViewModel.SurveyAnswers.DeleteAnswers(pathQuestions, ViewModel.CurrentHeadline?.Id, ViewModel.CurrentSegment?.Number);
                       
                        // move to the next one
                        ViewModel.Next.Execute(null).Subscribe();
                    }
                };

                // With the dialog shown, moving on is left to the confirm callback; cancelling
                // leaves the answer and position unchanged.
                dialogShown = true;
                _dialog?.Confirm(alert);
            }

            if (!dialogShown)
            {
                // Only the in-memory answer set changes here; SaveAsync is called later through
                // SaveCurrentAnswerAsync.
                existingAnswer.Update(newAnswer); // this doesn't actually save it yet!
                ViewModel.SurveyAnswers.AddOrUpdateAnswer(existingAnswer);

                ViewModel.Next.Execute(null).Subscribe();
            }
        }

        /// <summary>
        /// Writes the same keys OnCreate reads back, removing each one whose value is null so a
        /// stale entry cannot be restored.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outstate)
        {
            // The save is fire-and-forget because this callback is synchronous and must return
            // before the activity is stopped.
            SaveCurrentAnswerAsync(); // we can't wait for the result
            
            // keep track of the last viewed question
            if (ViewModel?.SurveyAnswers != null)
                outstate.PutString("SurveyAnswersId", ViewModel.SurveyAnswers.Id.ToString());
            else
                outstate.Remove("SurveyAnswersId");

            if (ViewModel?.CurrentQuestion != null)
                outstate.PutString("QuestionId", ViewModel.CurrentQuestion.Id.ToString());
            else
                outstate.Remove("QuestionId");

            if (ViewModel?.CurrentHeadline != null)
                outstate.PutString("HeadlineId", ViewModel.CurrentHeadline.Id.ToString());
            else
                outstate.Remove("HeadlineId");

            if (ViewModel?.CurrentSegment != null)
                outstate.PutInt("SegmentNum", ViewModel.CurrentSegment.Number);
            else
                outstate.Remove("SegmentNum");
        }

        /// <summary>
        /// Runs on every CurrentQuestion change, including the null step used to force a refresh;
        /// null and a fragment with no view model are ignored.
        /// </summary>
        private void CurrentQuestionChanged(Question x)
        {
            if (QuestionInput.ViewModel != null && x != null)
            {
                // Section, headline and segment are set on the fragment before the question, so it
                // renders the question with the right context.
                var currentSection = ViewModel.Sections.FirstOrDefault(c => c.Id == x.SectionId);

                QuestionInput.ViewModel.CurrentSection = currentSection;
                
                QuestionInput.ViewModel.CurrentHeadline = ViewModel.CurrentHeadline;
                QuestionInput.ViewModel.CurrentSegment = ViewModel.CurrentSegment;
                QuestionInput.ViewModel.CurrentQuestion = x;

                var answer = ViewModel.GetAnswer(
                ViewModel.CurrentQuestion.Id,
                ViewModel.CurrentQuestion.QuestionTypeId,
                ViewModel.CurrentHeadline?.Id,
                ViewModel.CurrentSegment?.Number);

                // The answer key includes headline and segment, so the same question shows
                // separate stored answers for each repetition.
                QuestionInput.ViewModel.CurrentAnswer = answer;

                // Invisible rather than Gone keeps the button row layout steady while buttons
                // appear and disappear.
                Previous.Visibility = (ViewModel.HasPrevious()) ? ViewStates.Visible : ViewStates.Invisible;

                var hasNext = ViewModel.HasNext();
                Next.Visibility = (hasNext) ? ViewStates.Visible : ViewStates.Invisible;

                if (_isEditSpecificQuestion)
                {
                    Preview.Visibility = ViewStates.Visible;
                }
                else
                {
                    // Outside edit mode Preview appears only on the last question, when there is
                    // no next one.
                    Preview.Visibility = (hasNext) ? ViewStates.Invisible : ViewStates.Visible;
                }

                // The drawer adapter is rebuilt so the question list reflects the current position
                // and answers.
                LeftDrawer.Adapter = Navigations.CommonNavigationDrawer.ConductSurveyAdapterQuestions(this, ViewModel);
            }
        }

        /// <summary>
        /// Advances after the answer has been stored. A contextual parent not answered true cycles
        /// through its headlines on the same question; once they are used up, or when a segmented
        /// parent is not answered true, it jumps to the next root question.
        /// </summary>
        private void MoveNext()
        {
            var currentAnswer = ViewModel.GetAnswer(
                ViewModel.CurrentQuestion.Id,
                ViewModel.CurrentQuestion.QuestionTypeId,
                ViewModel.CurrentHeadline?.Id,
                ViewModel.CurrentSegment?.Number);

            // The question type ids are compared as ints against the QuestionType enum values.
            var isContextualParent = ViewModel.CurrentQuestion.QuestionTypeId == (int)QuestionType.Contextual;

            var isSegmentParent = ViewModel.CurrentQuestion.QuestionTypeId == (int)QuestionType.Segmented;

            var newParent = false;
            var newSet = false;

            // Example: with headlines A and B, answering not-true on A moves to B and re-shows the
            // same question; not-true on B leaves no headline, so the next root is taken.
            if (isContextualParent && currentAnswer.BooleanValue != true)
            {
                ViewModel.CurrentHeadline = ViewModel.GetNextHeadline();

                var oldQuestion = ViewModel.CurrentQuestion;
                // Clearing and then restoring the question makes CurrentQuestionChanged run again,
                // so the fragment shows the new headline.
                ViewModel.CurrentQuestion = null;
                ViewModel.CurrentQuestion = oldQuestion;

                newParent = true;

                // time to move to the next section
                if (ViewModel.CurrentHeadline == null)
                {
                    QuestionInput.ViewModel.CurrentHeadline = null;

                    newSet = true;
                    newParent = false;
                }
            }

            if (isSegmentParent && currentAnswer.BooleanValue != true)
            {
                // Clearing the segment on both view models means the next segmented question
                // starts a fresh segment.
                ViewModel.CurrentSegment = null; // forces it to new
                QuestionInput.ViewModel.CurrentSegment = null;

                newSet = true;
            }

            // When a new headline was picked, the same question is already showing and nothing
            // else moves.
            if (!newParent)
            {
               Question nextQuestion = null;
               if (newSet)
               {
                   nextQuestion = ViewModel.SurveyManager.NextRoot(
                   ViewModel.CurrentQuestion);
               }
               else
               {
                   // Within a set, the survey manager picks the next question from the current
                   // answer and the headline and segment context.
                   nextQuestion = ViewModel.SurveyManager.Next(
                   ViewModel.CurrentQuestion,
                   currentAnswer,
                   ViewModel.CurrentHeadline,
                   ViewModel.CurrentSegment);
               }

               if (nextQuestion != null)
               {
                   // if this is the new contextual parent, reset the headline
                   if (nextQuestion.QuestionTypeId == (int)QuestionType.Contextual)
                   {
                       ViewModel.ParentContextualQuestion = nextQuestion;
                       ViewModel.CurrentHeadline = ViewModel.GetNextHeadline();
                   }
                   else if (nextQuestion.ParentId == null ||
                            !ViewModel.IsUnderCurrentContextualQuestion(nextQuestion.Id))
                   {
                       ViewModel.ParentContextualQuestion = null;
                       ViewModel.CurrentHeadline = null;
                   }

                   // if this is a segment question, reset the segment and increment the question set
                   if (nextQuestion.QuestionTypeId == (int)QuestionType.Segmented)
                   {
                       ViewModel.ParentSegmentQuestion = nextQuestion;
                       ViewModel.CurrentSegment = ViewModel.GetNextSegment();
                       QuestionInput.ViewModel.CurrentSegment = ViewModel.CurrentSegment;
                   }
                   else if (nextQuestion.ParentId == null ||
                            !ViewModel.IsUnderCurrentSegmentQuestion(nextQuestion.Id))
                   {
                       ViewModel.ParentSegmentQuestion = null;
                       ViewModel.CurrentSegment = null;
                       QuestionInput.ViewModel.CurrentSegment = null;
                   }

                   ViewModel.CurrentQuestion = nextQuestion;
               }
               else
               {
                   // There is no next question, so Preview is shown to let the user finish.
                   Preview.Visibility = ViewStates.Visible;
               }
            }
        }

        /// <summary>
        /// Mirrors MoveNext backwards. On a contextual or segmented parent it first steps back
        /// through headlines or segments regardless of the answer, and only when none remain does
        /// it go to the previous root question.
        /// </summary>
        private void MovePrevious()
        {
            var isContextualParent = ViewModel.CurrentQuestion.QuestionTypeId == (int)QuestionType.Contextual;
            var isSegmentParent = ViewModel.CurrentQuestion.QuestionTypeId == (int)QuestionType.Segmented;
            var newParent = false;
            var newSet = false;
            if (isContextualParent)
            {
                ViewModel.CurrentHeadline = ViewModel.GetPreviousHeadline();

                var oldQuestion = ViewModel.CurrentQuestion;
                ViewModel.CurrentQuestion = null;
                ViewModel.CurrentQuestion = oldQuestion;

                newParent = true;

                if (ViewModel.CurrentHeadline == null)
                {
                    QuestionInput.ViewModel.CurrentHeadline = null;

                    newSet = true;
                    newParent = false;
                }
            }

            if (isSegmentParent)
            {
                // Unlike MoveNext, a segmented parent steps back through its segments before the
                // set is left.
                ViewModel.CurrentSegment = ViewModel.GetPreviousSegment();

                var oldQuestion = ViewModel.CurrentQuestion;
                ViewModel.CurrentQuestion = null;
                ViewModel.CurrentQuestion = oldQuestion;

                newParent = true;

                if (ViewModel.CurrentSegment == null)
                {
                    QuestionInput.ViewModel.CurrentSegment = null;

                    newSet = true;
                    newParent = false;
                }
            }

            if (!newParent)
            {

                Question prevQuestion = null;
                if (newSet)
                {
                    prevQuestion = ViewModel.SurveyManager.PreviousRoot(
                        ViewModel.CurrentQuestion);
                }
                else
                {
                    // Inside a set the previous question comes only from the current one; the
                    // answer is not consulted.
                    prevQuestion = ViewModel.SurveyManager.Previous(
                   ViewModel.CurrentQuestion);
                }

                if (prevQuestion != null)
                {
                    // if this is the new contextual parent, reset the headline
                    if (prevQuestion.QuestionTypeId == (int)QuestionType.Contextual)
                    {
                        ViewModel.ParentContextualQuestion = prevQuestion;

                        // An existing headline is kept, so stepping back into a contextual parent
                        // does not skip ahead to another headline.
                        if (ViewModel.CurrentHeadline == null)
                        {
                            ViewModel.CurrentHeadline = ViewModel.GetNextHeadline();
                        }
                    }
                    else if (prevQuestion.ParentId == null ||
                             prevQuestion.ParentId != ViewModel.ParentContextualQuestion?.Id)
                    {
                        ViewModel.ParentContextualQuestion = null;
                        ViewModel.CurrentHeadline = null;
                    }

                    // if this is a segment question, reset the segment and increment the question set
                    if (prevQuestion.QuestionTypeId == (int)QuestionType.Segmented)
                    {
                        ViewModel.ParentSegmentQuestion = prevQuestion;

                        // When the previous question is the current one the segment steps back by
                        // one; when entering the set from outside it resumes at the question's
                        // last segment.
                        if (ViewModel.CurrentQuestion.Id == prevQuestion.Id)
                        {
                            ViewModel.CurrentSegment = ViewModel.GetPreviousSegment();
                        }
                        else
                        {
                            ViewModel.CurrentSegment = ViewModel.GetLastSegment(prevQuestion);
                        }
                        
                        QuestionInput.ViewModel.CurrentSegment = ViewModel.CurrentSegment;
                    }
                    else if (prevQuestion.ParentId == null ||
                             prevQuestion.ParentId != ViewModel.ParentSegmentQuestion?.Id)
                    {
                        ViewModel.ParentSegmentQuestion = null;
                        ViewModel.CurrentSegment = null;
                        QuestionInput.ViewModel.CurrentSegment = null;
                    }

                    ViewModel.CurrentQuestion = prevQuestion;
                }
            }
        }

        /// <summary>
        /// Checks the mic permission first; RecordAudioDialog may return null when the storage
        /// folder cannot be prepared, hence the null-conditional Show.
        /// </summary>
        private async void AddAudio_Click(object sender, EventArgs e)
        {
            var permRes = await CheckMicPermission();
            if (permRes.IsFalse)
            {
                _dialog?.Alert(permRes.Message);
            }
            else
            {
                RecordAudioDialog()?.Show();
            }
        }

        /// <summary>
        /// Returns a Result rather than throwing, turning a refusal or any plugin exception into a
        /// False result carrying its message.
        /// </summary>
        private async System.Threading.Tasks.Task<Result<None>> CheckMicPermission()
        {
            try
            {
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Microphone);
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(
                        Plugin.Permissions.Abstractions.Permission.Microphone);
                    status = results[Plugin.Permissions.Abstractions.Permission.Microphone];

                    if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        return Result<None>.False("Sorry, we cannot access your mic");
                    }
                }

                return Result<None>.True(None.Instance);
            }
            catch(Exception ex)
            {
                return Result<None>.False(ex.Message);
            }
        }

        private async void AddVideo_Click(object sender, EventArgs e)
        {
            try { 
                Intent intent = new Intent("android.media.action.VIDEO_CAPTURE");

                // Limits the recording to 10 seconds through the standard capture extra.
                intent.PutExtra("android.intent.extra.durationLimit", 10);

                if (intent.ResolveActivity(PackageManager) != null)
                {
                    var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                    if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(
                            Plugin.Permissions.Abstractions.Permission.Camera);
                        status = results[Plugin.Permissions.Abstractions.Permission.Camera];

                        if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            _dialog?.Alert("Sorry, we cannot access your camera");
                            return;
                        }
                    }
                    // The recorded video comes back in OnActivityResult under PICK_VIDEO_CODE and
                    // is attached to the current answer.
                    StartActivityForResult(intent, PICK_VIDEO_CODE);
                }
            } 
            catch (Exception ex)
            {
                _dialog?.ShowError(ex.Message, 3000);
            }
        }

		/// <summary>
		/// Second step after consent: asks whether to add a picture and, on yes, offers the camera
		/// or gallery through ConfigureImageOptions.
		/// </summary>
		void ShowPictureConfirmDialog()
		{
			var alert = new ConfirmConfig();

			alert.Title = base.GetString(Resource.String.picture_confirm_title);
			alert.Message = base.GetString(Resource.String.picture_confirm_desc);
			alert.OkText = base.GetString(Resource.String.yes_choice);
			alert.CancelText = base.GetString(Resource.String.no_choice);
			alert.OnConfirm = x =>
			{
				if (x)
				{
					_dialog?.ActionSheet(ConfigureImageOptions());
				}
			};

			_dialog?.Confirm(alert);
		}

        /// <summary>
        /// Shows the survey's own consent text; accepting chains to the picture prompt, declining
        /// closes the activity.
        /// </summary>
        void ShowConsentConfirmDialog()
        {
            var alert = new ConfirmConfig();

            alert.Title = base.GetString(Resource.String.consent_title);
            alert.Message = ViewModel.Survey.ConsentForm;
            alert.OkText = base.GetString(Resource.String.yes_choice);
            alert.CancelText = base.GetString(Resource.String.no_choice);
            alert.OnConfirm = x =>
            {
                if (x)
                {
                    ShowPictureConfirmDialog();
                }
                else {
                    Finish();
                }
            };

            _dialog?.Confirm(alert);
        }

        /// <summary>
        /// The inflated menu supplies the show_surveys item that opens the question drawer.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.navigation_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.show_surveys)
            {
                Drawer.OpenDrawer(LeftDrawer);
            }
            else if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Attaches a text note to the current answer; the dialog stays open on blank input and
        /// closes once the note is stored in memory.
        /// </summary>
        private void AddNote_Click(object sender, EventArgs e)
        {
            var dialog = new Dialog(this);
            dialog.SetTitle(Resource.String.add_teammate_note);
            dialog.SetContentView(Resource.Layout.AddNote);

            var txtNote = dialog.FindViewById<EditText>(Resource.Id.txtNote);
            var btnSaveNote = dialog.FindViewById<Button>(Resource.Id.btnSaveNote);

            var existingAnswer = ViewModel.GetAnswer(
                 ViewModel.CurrentQuestion.Id,
                 ViewModel.CurrentQuestion.QuestionTypeId,
                 ViewModel.CurrentHeadline?.Id,
                 ViewModel.CurrentSegment?.Number);

            // Pre-fills the editor with the existing note text so saving edits that note instead
            // of replacing it.
            if (existingAnswer.Note != null)
                txtNote.Text = existingAnswer.Note.Media?.TextContent;

            btnSaveNote.Click += (src2, ev2) =>
            {
                if (!string.IsNullOrWhiteSpace(txtNote.Text))
                {
                    // A note and its text media are created only once per answer, each with fresh
                    // ids; later saves only replace the text.
                    if (existingAnswer.Note == null) {
                        existingAnswer.Note = new Footprints.Payload.REST.QuestionNote
                        {
                            Id = Guid.NewGuid(),
                            QuestionAnswerId = existingAnswer.Id,
                            SurveyId = ViewModel.SurveyAnswers.SurveyId,
                            Media = new Footprints.Payload.REST.Media
                            {
                                Id = Guid.NewGuid(),
                                TypeId = (int)Footprints.Payload.REST.MediaType.Text,
                                Type = MediaType.Text,
                                Name = "Answer Note"
                            }
                        };
                    }

                    // Keeps MediaId pointing at the embedded media, whether the note is new or
                    // loaded.
                    existingAnswer.Note.MediaId = existingAnswer.Note.Media.Id;
                    existingAnswer.Note.Media.TextContent = txtNote.Text;

                    // The note, like other answer changes, is saved to storage only when the
                    // answer set is next saved.
                    ViewModel.SurveyAnswers.AddOrUpdateAnswer(existingAnswer);
                    dialog.Hide();
                }
            };

            dialog.Show();
        }

		/// <summary>
		/// Builds the consent picture choices; both options return under PICK_IMAGE_CODE, so
		/// OnActivityResult routes them to the upload dialog.
		/// </summary>
		ActionSheetConfig ConfigureImageOptions()
		{
			var config = new ActionSheetConfig();
			config.SetCancel(base.GetString(Resource.String.cancel_choice));
			var takePicOption = new ActionSheetOption(GetString(Resource.String.take_picture), async () =>
			{
                // The same camera permission flow as AddPicture_Click, but under the upload
                // request code.
                Intent intent = new Intent("android.media.action.IMAGE_CAPTURE");

                if (intent.ResolveActivity(PackageManager) != null)
                {
                    var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                    if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(
                            Plugin.Permissions.Abstractions.Permission.Camera);
                        status = results[Plugin.Permissions.Abstractions.Permission.Camera];

                        if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            _dialog?.Alert("Sorry, we cannot access your camera");
                            return;
                        }
                    }

                    StartActivityForResult(intent, PICK_IMAGE_CODE);
                }
			});
			config.Options.Add(takePicOption);

			// Picks an existing image through a chooser; the result carries a content Uri in
			// data.Data.
			var addPicFileOption = new ActionSheetOption(GetString(Resource.String.add_picture_mobile), () =>
			{
				Intent intent = new Intent();
				intent.SetType("image/*");
                intent.SetAction("android.intent.action.GET_CONTENT");
				StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), PICK_IMAGE_CODE);
			});
			config.Options.Add(addPicFileOption);
			return config;
		}

		/// <summary>
		/// Dispatches on the request code; cancelled or failed results are ignored, and audio,
		/// video and picture results become media on the current answer.
		/// </summary>
		protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (resultCode == Result.Ok)
			{
				// image capture or picked image
				if (requestCode == PICK_IMAGE_CODE)
				{
					Bitmap takedBitmap = null;
					// A camera capture without an output file returns only a small thumbnail
					// Bitmap in the "data" extra and no Uri; a gallery pick returns the Uri.
					if (data.Data == null)
					{
						takedBitmap = (Bitmap)data.Extras.Get("data");						
					}
					SetupDialog(GetString(Resource.String.consent_data), GetString(Resource.String.add_your_pic), data.Data, takedBitmap).Show();
				}

				// audio received
				if (requestCode == PICK_AUDIO_CODE)
				{
					var answer = ViewModel.GetAnswer(
                        ViewModel.CurrentQuestion.Id,
                        ViewModel.CurrentQuestion.QuestionTypeId,
                        ViewModel.CurrentHeadline?.Id,
                        ViewModel.CurrentSegment?.Number);

					// The media id is new here, and the path is resolved from the returned Uri to
					// a file path.
					var media = CreateAnswerMedia(Footprints.Payload.REST.MediaType.Audio);
					media.Path = Footprints.Android.Utils.FileUtils.GetFilePath(this, data.Data);
					media.QuestionAnswerId = answer.Id;
					answer.AddOrUpdateMedia(media);
					ViewModel.SurveyAnswers.AddOrUpdateAnswer(answer);
					_dialog?.ShowSuccess("Audio added successfully");
				}

				// video received
				if (requestCode == PICK_VIDEO_CODE)
				{
                    var answer = ViewModel.GetAnswer(
                        ViewModel.CurrentQuestion.Id,
                        ViewModel.CurrentQuestion.QuestionTypeId,
                        ViewModel.CurrentHeadline?.Id,
                        ViewModel.CurrentSegment?.Number);

                    var media = CreateAnswerMedia(Footprints.Payload.REST.MediaType.Video);
				    media.Path = Footprints.Android.Utils.FileUtils.GetFilePath(this, data.Data);
				    media.QuestionAnswerId = answer.Id;
					
                    answer.AddOrUpdateMedia(media);
				    ViewModel.SurveyAnswers.AddOrUpdateAnswer(answer);
				    _dialog?.ShowSuccess("Video added successfully");
                }

                // picture capture
                if (requestCode == PICK_PICTURE_CODE && data?.Data == null)
                {
                    _dialog?.ShowError("Picture could not be added", 3000);
                }
                else if (requestCode == PICK_PICTURE_CODE)
                {
                    var answer = ViewModel.GetAnswer(
                        ViewModel.CurrentQuestion.Id,
                        ViewModel.CurrentQuestion.QuestionTypeId,
                        ViewModel.CurrentHeadline?.Id,
                        ViewModel.CurrentSegment?.Number);

                    var media = CreateAnswerMedia(Footprints.Payload.REST.MediaType.Image);
                    media.Path = Footprints.Android.Utils.FileUtils.GetFilePath(this, data.Data);
                    media.QuestionAnswerId = answer.Id;

                    answer.AddOrUpdateMedia(media);
                    ViewModel.SurveyAnswers.AddOrUpdateAnswer(answer);
                    _dialog?.ShowSuccess("Picture added successfully");
                }
            }
		}

		/// <summary>
		/// Fills the fields every answer media shares; callers set Path and QuestionAnswerId, and
		/// the recorder also overrides Id.
		/// </summary>
		private AnswerMedia CreateAnswerMedia(Footprints.Payload.REST.MediaType type)
		{
			return new AnswerMedia
			{
				Id = Guid.NewGuid(),
				SurveyAnswerId = ViewModel.SurveyAnswers.Id,
				Type = type,
				QuestionNumber = ViewModel.CurrentQuestion.NumberForDisplay,
                QuestionText = ViewModel.CurrentQuestion.Content
			};
		}

		/// <summary>
		/// Builds the upload dialog for the consent picture; either the Uri or the Bitmap is set,
		/// depending on whether it came from the gallery or the camera.
		/// </summary>
		private Dialog SetupDialog(string label, string title, global::Android.Net.Uri uri, Bitmap bitmap)
		{
			var dialog = new Dialog(this);
			dialog.SetContentView(Resource.Layout.UploadFile);
			
			var lblField = dialog.FindViewById<TextView>(Resource.Id.lblField);
			var txtTitle = dialog.FindViewById<EditText>(Resource.Id.txtTitle);
			var txtDescription = dialog.FindViewById<EditText>(Resource.Id.txtDescription);
			var lblLicense = dialog.FindViewById<TextView>(Resource.Id.lblLicense);
			var txtLicense = dialog.FindViewById<EditText>(Resource.Id.txtLicense);
			var chkbLicence = dialog.FindViewById<CheckBox>(Resource.Id.chkbLicence);
			var btnUpload = (Button)dialog.FindViewById(Resource.Id.btnUpload);
			var btnCancel = (Button)dialog.FindViewById(Resource.Id.btnCancel);

			lblField.Text = label;
			// The license controls in the shared upload layout are hidden for this use.
			chkbLicence.Visibility = ViewStates.Gone;
			lblLicense.Visibility = ViewStates.Gone;
			txtLicense.Visibility = ViewStates.Gone;
			dialog.SetTitle(title);

			btnCancel.Click += (src, ev) =>
			{
				dialog.Hide();
			};

			btnUpload.Click += async (src, ev) =>
			{
                var uploader = new Footprints.Android.Utils.ProjectMediaUploader(this, _executor, dialog, _dialog, _projectRegistry);
				// The media is tagged "consent" and uploaded to the survey's project with the
				// entered title and description.
				var result = await uploader.UploadMedia(uri, bitmap, ViewModel.ProjectId, txtTitle.Text, txtDescription.Text, "consent");
				
                // The success message shows only on a true result; otherwise the uploader is left
                // to report through the dialogs it was given.
                if (result)
					_dialog?.ShowSuccess("Image will be uploaded soon");
			};
			return dialog;
		}

        /// <summary>
        /// Builds a record, stop, save dialog whose closures share the recorder, file path and
        /// media id; it returns null when the output location cannot be prepared.
        /// </summary>
        Dialog RecordAudioDialog()
        {
            var dialog = new Dialog(this);
            dialog.SetTitle(GetString(Resource.String.record_an_audio));
            dialog.SetContentView(Resource.Layout.RecordAudio);
            // Outside touches do not close the dialog, so a running recorder is only stopped
            // through the stop or cancel buttons.
            dialog.SetCanceledOnTouchOutside(false);

            var btnStart = dialog.FindViewById<Button>(Resource.Id.btnStart);
            var btnStop = dialog.FindViewById<Button>(Resource.Id.btnStop);
            var btnSave = dialog.FindViewById<Button>(Resource.Id.btnSave);
            var btnCancel = dialog.FindViewById<Button>(Resource.Id.btnCancel);

            global::Android.Media.MediaRecorder _recorder = null;
            var filePath = "";
            // The same id names the file and becomes the media id on save, so the stored media
            // matches its file.
            var mediaId = Guid.NewGuid();

            try
            {
                var mediaStorageDir = Footprints.Android.Utils.FileUtils.GetVideosFolder(this);
                filePath = System.IO.Path.Combine(mediaStorageDir.Path, "media_" + mediaId.ToString() + ".mp3");

                // Starting with stop disabled and save hidden enforces the start, stop, save
                // order.
                btnStop.Enabled = false;
                btnSave.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                _dialog?.ShowError(ex.Message, 3000);
                return null;
            }

            btnStart.Click += (src, ev) =>
            {
                try
                {
                    // Each new start overwrites the previous take by deleting its file first.
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }

                    if (_recorder == null)
                    {
                        _recorder = new global::Android.Media.MediaRecorder();
                    }
                    else
                    {
                        // After Stop the recorder is released and set to null, so Reset only
                        // applies when start is pressed again while one is still held.
                        _recorder.Reset();
                    }

                    // MediaRecorder requires source, then format, then encoder, then output file,
                    // and then Prepare before Start.
                    _recorder.SetAudioSource(global::Android.Media.AudioSource.Mic);
                    _recorder.SetOutputFormat(global::Android.Media.OutputFormat.Mpeg4);
                    _recorder.SetAudioEncoder(global::Android.Media.AudioEncoder.Aac);

                    _recorder.SetOutputFile(filePath);
                    _recorder.Prepare();
                    _recorder.Start();
                    btnStart.Enabled = false;
                    btnStop.Enabled = true;
                    btnSave.Enabled = false;
                }
                catch (Exception ex)
                {
                    System.Console.Out.WriteLine(ex.StackTrace);
                    _dialog?.ShowError(ex.Message, 3000);
                }
            };

            btnStop.Click += (src, ev) =>
            {
                if (_recorder != null)
                {
                    // A failed Stop keeps save hidden, but the recorder is still released and
                    // start is re-enabled for a new take.
                    var stopped = true;
                    try
                    {
                        _recorder.Stop();
                    }
                    catch (Exception ex)
                    {
                        stopped = false;
                        _dialog?.ShowError(ex.Message, 3000);
                    }
                    _recorder.Release();
                    _recorder = null;
                    btnStart.Enabled = true;
                    btnStop.Enabled = false;
                    btnSave.Visibility = stopped ? ViewStates.Visible : ViewStates.Gone;
                    btnSave.Enabled = stopped;
                }
            };

            // Attaches the recorded file to the current answer in memory and closes the dialog.
            btnSave.Click += (src, ev) =>
            {
                var answer = ViewModel.GetAnswer(
                    ViewModel.CurrentQuestion.Id,
                    ViewModel.CurrentQuestion.QuestionTypeId,
                    ViewModel.CurrentHeadline?.Id,
                    ViewModel.CurrentSegment?.Number);

                var media = CreateAnswerMedia(Footprints.Payload.REST.MediaType.Audio);
                media.Id = mediaId;
                media.Path = filePath;
                media.QuestionAnswerId = answer.Id;
                answer.AddOrUpdateMedia(media);
                ViewModel.SurveyAnswers.AddOrUpdateAnswer(answer);

                dialog.Hide();
                _dialog?.ShowSuccess("Audio added successfully");
            };

            // Cancel releases any active recorder before dismissing, so the microphone is freed.
            btnCancel.Click += (src, ev) =>
            {
                if (_recorder != null)
                {
                    _recorder.Stop();
                    _recorder.Release();
                    _recorder = null;
                }
                dialog.Dismiss();
            };

            return dialog;
        }
    }
}
