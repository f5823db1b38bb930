/*
 * Shows the questions of one survey version and routes to the question form. OnCreate reads the
 * survey and version ids from the launching intent, creates a QuestionListFragment and awaits its
 * view model's LoadAsync. It then subscribes to the view model's ClickQuestionItem and NewQuestion
 * commands so each opens QuestionFormActivity, and only then places the fragment in the contents
 * container. The toolbar's new-question menu item executes the same NewQuestion command, so every
 * trigger of it shares one navigation path.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Footprints.Android.Surveys.Fragments;
using Acr.UserDialogs;
using Footprints.Core.Surveys;
using Splat;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Footprints.Core.Surveys.ViewModels;
using Android.Content;

namespace Footprints.Android.Surveys
{
    [Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class QuestionListActivity : ReactiveActionBarActivity
    {
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

        public QuestionListFragment QuestionList { get; set; }

        
        private SurveyRegistry _registry;
        private IUserDialogs _dialog = null;

        public QuestionListActivity()
        {
            _registry = Locator.Current.GetService<SurveyRegistry>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
        }

        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_question_list);
            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.page_title_survey_details);
            
            // The Up arrow appears only when Navigation marks the intent as coming from
            // SurveyListActivity; tapping it finishes this activity in OnOptionsItemSelected.
            if (Navigation.IsFrom(Intent, "SurveyListActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            var surveyId = Intent.GetStringExtra("SurveyId");
            var surveyVersionId = Intent.GetStringExtra("SurveyVersionId");

            QuestionList = QuestionListFragment.NewInstance();
            // new Guid throws if either extra is missing or malformed. The data loads before the
            // subscriptions below exist and before the fragment is attached.
            await QuestionList.ViewModel.LoadAsync(new Guid(surveyId), new Guid(surveyVersionId));

            QuestionList.ViewModel
                .ClickQuestionItem
                .Subscribe(x =>
                {
                    // The command's value is read as a triple of survey id, version id and
                    // question id, in that order.
                    var ids = x as Tuple<Guid, Guid, Guid>;
                    var clickedSurveyId = ids.Item1;
                    var clickedSurveyVersionId = ids.Item2;
                    var questionId = ids.Item3;
                    var intent = new Intent(this, typeof(QuestionFormActivity));
                    Navigation.SetFrom(intent, "QuestionListActivity");
                    intent.PutExtra("SurveyId", clickedSurveyId.ToString());
                    intent.PutExtra("SurveyVersionId", clickedSurveyVersionId.ToString());
                    intent.PutExtra("QuestionId", questionId.ToString());
                    StartActivity(intent);
                });

            QuestionList.ViewModel
                .NewQuestion
                .Subscribe(x =>
                {
                    var intent = new Intent(this, typeof(QuestionFormActivity));
                    // Passes the original string extras on unchanged, with no QuestionId and no
                    // caller tag, unlike the item-click path above.
                    intent.PutExtra("SurveyId", surveyId);
                    intent.PutExtra("SurveyVersionId", surveyVersionId);
                    StartActivity(intent);
                });

            // OnCreate is async, so the activity may have finished or been destroyed during the
            // awaited load; in that case the fragment is not attached.
            if (IsFinishing || IsDestroyed)
                return;
            var trans = FragmentManager.BeginTransaction();
            trans.Replace(Resource.Id.contents, QuestionList);
            // Allows the commit even if the activity's state was already saved while the load was
            // awaited.
            trans.CommitAllowingStateLoss();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.itemQuestionList, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if(item.ItemId == Resource.Id.newQuestion)
            {
                // Execute returns an observable, and the command runs only once something
                // subscribes to it.
                QuestionList.ViewModel.NewQuestion.Execute(null).Subscribe();
            }
            else if(item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }


    }
}
