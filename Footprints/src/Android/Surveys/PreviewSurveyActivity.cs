/*
 * Shows a preview of one survey version as a vertical stack of question views, with a bold section
 * header added whenever the section changes. OnCreate reads SurveyId and SurveyVersionId from the
 * intent and subscribes to the view model's SurveyVersion, so each loaded version rebuilds
 * InnerLayout. It then loads lookups and asks the view model to fetch the version. Tapping a
 * non-table question opens QuestionFormActivity, and an Ok result fetches the same version again,
 * which triggers a rebuild.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Footprints.Core.Surveys.ViewModels;
using ReactiveUI;
using System;
using System.Linq;
using Footprints.Android.Surveys.Views;
using Footprints.Payload;
using ReactiveUI.AndroidSupport;
using Splat;
using Footprints.Core.Surveys;
using Acr.UserDialogs;
using Footprints.Core.Services;
using Footprints.Payload.REST;
using Question = Footprints.Payload.Question;
using QuestionHeadline = Footprints.Payload.QuestionHeadline;

namespace Footprints.Android.Surveys
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class PreviewSurveyActivity : ReactiveActionBarActivity<PreviewSurveyViewModel>
    {
        SurveyRegistry _registry;
        LookupService _lookupService; 
        IUserDialogs _dialog;
        /// <summary>
        /// Last version rendered by the subscription; OnActivityResult reloads by its VersionId.
        /// </summary>
        SurveyVersion _surveyVersion;

        public PreviewSurveyActivity() : base()
        {
            _registry = Locator.Current.GetService<SurveyRegistry>();
            _lookupService = Locator.Current.GetService<LookupService>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
        }

        const int QUESTION_FORM_CODE = 1;
        /// <summary>
        /// Question type id that AddQuestion renders as a table: one label, then a block per
        /// headline.
        /// </summary>
        const int TABLE_QUESTION_TYPE = 15;
        Lookup _lookups;
        /// <summary>
        /// Assigned in OnCreate and handed to every non-table question view as its item click
        /// handler.
        /// </summary>
        Action<string> OnQuestionClick;

        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Activity_PreviewSurvey);

            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.preview_survey);

            Window.SetSoftInputMode(SoftInput.StateHidden);

            if (Navigation.IsFrom(this.Intent, "SurveyListActivity", "SurveyDetailsActivity", "QuestionFormActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            ViewModel = new PreviewSurveyViewModel(_registry);

            // Each new non-null version clears InnerLayout and re-renders everything. Any
            // exception during rendering becomes a three-second error dialog instead of
            // propagating.
            ViewModel.WhenAnyValue(x => x.SurveyVersion)
                .Subscribe(x =>
                {
                    if (x != null)
                    {
                        try
                        {
                            _surveyVersion = x;

                            InnerLayout.RemoveAllViews();

                            var sections = _surveyVersion.Survey.Sections;

                            // Id of the last section that got a header. For questions in sections
                            // A, A, B, none, B, headers appear only for the first A and the first
                            // B. A question with no section leaves sec unchanged, so the later B
                            // gets no second header.
                            Guid? sec = null;

                            foreach (var q in _surveyVersion.Survey.Questions)
                            {
                                if (q.SectionId != null && q.SectionId != sec)
                                {
                                    var section = sections.FirstOrDefault(c => c.Id == q.SectionId.Value);
                                    // If the section id matches no section, sec is not updated, so
                                    // the next question with that id tries again.
                                    if (section != null)
                                    {
                                        var tv = new TextView(this);
                                        tv.Text = section.Name;
                                        tv.SetTypeface(null, global::Android.Graphics.TypefaceStyle.Bold);
                                        tv.SetAllCaps(true);
                                        tv.SetPadding(0, 15, 0, 5);
                                        InnerLayout.AddView(tv);
                                        sec = q.SectionId.Value;
                                    }
                                }

                                AddQuestion(q, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            _dialog?.ShowError(ex.Message, 3000);
                        }
                    }
                });

            // SurveyVersionId must hold a Guid string, since it is parsed with new Guid below.
            var surveyId = this.Intent.GetStringExtra("SurveyId");
            var surveyVersionId = this.Intent.GetStringExtra("SurveyVersionId");

            // The closure captures both ids, so the form opens for the same survey version along
            // with the tapped question's id.
            OnQuestionClick = x =>
            {
                var i = new Intent(this, typeof(QuestionFormActivity));
                i.PutExtra("SurveyId", surveyId);
                i.PutExtra("SurveyVersionId", surveyVersionId);
                i.PutExtra("QuestionId", x);

                Navigation.SetFrom(i, "PreviewSurveyActivity");

                StartActivityForResult(i, QUESTION_FORM_CODE);
            };

            // Lookups are fetched before the version, so the views built during rendering can
            // receive them through SetLookup.
            _lookups = await _lookupService.GetLookupsAsync(false);

            await ViewModel.GetVersionAsync(new Guid(surveyVersionId));
        }

        /// <summary>
        /// Hides any loading indicator and drops the dialog reference. The error path uses ?. so a
        /// later callback does nothing.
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


        protected async override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only an Ok result from the question form triggers a reload; other requests and
            // cancellations are ignored.
            if (resultCode == Result.Ok && requestCode == QUESTION_FORM_CODE)
            {
                await ViewModel.GetVersionAsync(_surveyVersion.VersionId);
            }
        }

        /// <summary>
        /// Appends question views to InnerLayout, recursing into sub-questions. A table question
        /// adds its label, then for each headline a view and every sub-question rendered with that
        /// headline. For example, 2 headlines and 3 childless non-table sub-questions add 1 + 2 ×
        /// (1 + 3) = 9 views. Non-table views are clickable, but their own sub-questions get no
        /// headline.
        /// </summary>
        private void AddQuestion(Question question, QuestionHeadline headline = null)
        {
            if (question.QuestionTypeId == TABLE_QUESTION_TYPE)
            {
                var lbl = new TextView(this);
                lbl.Text = question.NumberForDisplay + ". " + question.Content;
                InnerLayout.AddView(lbl);

                foreach (var h in question.Headlines)
                {
                    var view = QuestionView.GetQuestionView(question.QuestionTypeId, this, false);
                    if (view is LocationQuestionView) (view as LocationQuestionView).SetLookup(_lookups);
                    if (view is SegmentQuestionView) (view as SegmentQuestionView).SetLookup(_lookups);

                    view.SetQuestion(question, true);
                    view.SetHeadline(h);
                    InnerLayout.AddView(view);

                    foreach (var sub in question.SubQuestions)
                    {
                        AddQuestion(sub, h);
                    }
                }
            }
            else
            {

                var view = QuestionView.GetQuestionView(question.QuestionTypeId, this, true);

                if (view is LocationQuestionView) (view as LocationQuestionView).SetLookup(_lookups);
                if (view is SegmentQuestionView) (view as SegmentQuestionView).SetLookup(_lookups);
                view.OnItemClick = OnQuestionClick;
                view.SetQuestion(question, false);
                if (headline != null) view.SetHeadline(headline);
                InnerLayout.AddView(view);

                foreach (var q in question.SubQuestions)
                {
                    AddQuestion(q);
                }
            }

        }


        /// <summary>
        /// Toolbar and InnerLayout are filled from the layout by WireUpControls in OnCreate.
        /// </summary>
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

        public LinearLayout InnerLayout { get; set; }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The Up button simply finishes this activity, returning to whichever screen started
            // it.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
