/*
 * Shows the survey list screen, optionally limited to one project given by the "ProjectId" intent
 * extra, and routes the list's events to other screens and dialogs. OnCreate creates the list
 * fragment, awaits its view model's load, then subscribes to the view model's streams before and
 * after attaching the fragment. Tapping a survey opens an action sheet built by
 * ConfigureNextChoice. The menu either runs the view model's new-survey and refresh commands or
 * starts another activity. The dialog service resolved in the constructor is shared by every
 * handler and released in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Acr.UserDialogs;
using Footprints.Payload;
using Splat;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Footprints.Payload.REST;
using System.Linq;
using Android.Content.PM;
using Footprints.Android.Surveys.Fragments;

namespace Footprints.Android.Surveys
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SurveyListActivity : ReactiveActionBarActivity
    {
        #region Properties

        /// <summary>
        /// Filled by WireUpControls from the inflated layout and then installed as the support
        /// action bar.
        /// </summary>
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

        /// <summary>
        /// Created in OnCreate; every subscription and menu action goes through its ViewModel, so
        /// menu handlers assume OnCreate has already assigned it.
        /// </summary>
        public SurveyListFragment SurveyList { get; set; }

        #endregion
        
        #region Members

        /// <summary>
        /// Resolved from the Splat locator and may be null, so every use is null-conditional;
        /// OnDestroy clears it so callbacks that arrive later skip the dialog calls.
        /// </summary>
        private IUserDialogs _dialog;

        #endregion

        #region Constructor

        public SurveyListActivity()
        {
            _dialog = Locator.Current.GetService<IUserDialogs>();
        }

        #endregion
        
        #region Activity Callbacks

        /// <summary>
        /// As async void, this returns to Android at the first await; the rest, including attaching
        /// the fragment, runs once loading has finished.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.SetContentView(Resource.Layout.SurveyList);

            this.WireUpControls();

            this.SetSupportActionBar(Toolbar);
            this.SupportActionBar.Title = this.GetString(Resource.String.SurveysActionBarTitle);
            
            // The up arrow is shown only for these two callers; pressing it reaches the Home
            // branch of OnOptionsItemSelected, which finishes this activity.
            if (Navigation.IsFrom(this.Intent, "HomeActivity", "ProjectListActivity"))
            {
                this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                this.SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            // Null or blank means no project; in that case the unfiltered load is used and new
            // surveys get no project.
            var projectId = this.Intent.GetStringExtra("ProjectId");
            
            // Created before loading so its ViewModel can be loaded and subscribed to before the
            // fragment is attached.
            this.SurveyList = SurveyListFragment.NewInstance();

            if (!string.IsNullOrWhiteSpace(projectId))
            {
                await this.SurveyList.ViewModel.LoadAsync(new Guid(projectId));
            }
            else
            {
                await this.SurveyList.ViewModel.LoadAsync();
            }

            // The clicked item arrives as a tuple of survey id, survey version id and draft flag,
            // which decides whether Conduct may open.
            this.SurveyList.ViewModel.ClickSurveyItem
                .Subscribe(x =>
                {
                    Tuple<Guid, Guid, bool> item = x as Tuple<Guid, Guid, bool>;
                    var surveyId = item.Item1;
                    var surveyVersionId = item.Item2;
                    var isDraft = item.Item3;

                    _dialog?.ActionSheet(ConfigureNextChoice(surveyId, surveyVersionId, isDraft));
                });

            // This handler also runs when the menu's new-survey item executes the same command, so
            // both paths open the same form.
            this.SurveyList.ViewModel.NewSurvey.Subscribe(x =>
            {
                var intent = new Intent(this, typeof(SurveyFormActivity));
                Navigation.SetFrom(intent, "SurveyListActivity");

                if (!string.IsNullOrWhiteSpace(projectId))
                {
                    intent.PutExtra("ProjectId", projectId);
                }

                this.StartActivity(intent);
            });

            // After the awaited load the activity may already be closed; returning here avoids
            // attaching the fragment to it, and the handlers below are then never subscribed.
            if (IsFinishing || IsDestroyed)
                return;
            var transaction = this.FragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.listFragment, this.SurveyList);
            // Allows the commit even after the activity's state has been saved, at the cost of
            // losing this transaction if that state is restored.
            transaction.CommitAllowingStateLoss();

            // Ends the loading indicator started by the refresh menu item and clears the
            // application-wide list of outdated surveys.
            this.SurveyList.ViewModel.OnRefreshDone.Where(x => x == true).Subscribe(x =>
            {
                _dialog?.HideLoading();
                MainApplication.OutdatedSurveys = new List<SurveySummary>();
            });

            // Null is filtered out and an empty string carries no message, so only a non-empty
            // text closes the indicator and is shown in an alert.
            this.SurveyList.ViewModel.OnRefreshMessage.Where(x => x != null).Subscribe(x =>
            {
                if (x != "")
                {
                    _dialog?.HideLoading();
                    _dialog?.Alert(x, this.GetString(Resource.String.DialogTitle_ServerResponse));
                }
            });

            this.SurveyList.ViewModel.OnNoConnection.Where(x => x == true).Subscribe(x =>
            {
                _dialog?.HideLoading();
                _dialog?.Alert(this.GetString(Resource.String.ServerRefreshErrorMessage), this.GetString(Resource.String.App_Dialog_NoServerConnectionMessage));
            });

            this.SurveyList.ViewModel.OnUnAuthorized.Where(x => x == true).Subscribe(x =>
            {
                // Only counts the failure in application-wide state; this screen shows nothing for
                // it.
                MainApplication.NumberOfAuthoritationFailures++;
            });
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.SurveyListActions, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_new_survey)
            {
                // Runs the new-survey command and discards its result; the subscription in
                // OnCreate opens the form.
                this.SurveyList.ViewModel.NewSurvey.Execute(null).Subscribe();
            }
            else if (item.ItemId == Resource.Id.action_refresh)
            {
                // The indicator stays visible until a refresh-done, non-empty message or
                // no-connection event hides it, or the activity is destroyed.
                _dialog?.ShowLoading(base.GetString(Resource.String.LoadingMessage));
                this.SurveyList.ViewModel.RefreshSurveysAsync.Execute().Subscribe();
            }
            else if (item.ItemId == Resource.Id.action_survey_bank)
            {
                this.StartActivity(new Intent(this, typeof(SurveyBankListActivity)));
            }
            else if (item.ItemId == global::Android.Resource.Id.Home)
            {
                this.Finish();
            }

            // Every branch still falls through to the base handler, whose result is returned.
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            if (_dialog != null)
            {
                // Hides any loading indicator left open, such as one from a refresh that never
                // reported back.
                _dialog.HideLoading();
                _dialog = null;
            }

            base.OnDestroy();
        }
        #endregion
        
        #region Private Methods

        /// <summary>
        /// Builds the action sheet for one survey.
        /// </summary>
        private ActionSheetConfig ConfigureNextChoice(Guid surveyId, Guid surveyVersionId, bool isDraft)
        {
            // Builds a sheet with a Cancel entry and seven options; each option captures the
            // survey ids and starts its screen with this activity marked as the caller.
            var config = new ActionSheetConfig();

            config.SetCancel(this.GetString(Resource.String.Cancel));

            ActionSheetOption autoSaveOption = new ActionSheetOption(
                this.GetString(Resource.String.SurveyListActions_AutoSave),
                () =>
                {
                    var intent = new Intent(this, typeof(SurveyDetailsActivity));
                    Navigation.SetFrom(intent, "SurveyListActivity");

                    intent.PutExtra("SurveyId", surveyId.ToString());
                    intent.PutExtra("SurveyVersionId", surveyVersionId.ToString());

                    this.StartActivity(intent);
                }
            );

            config.Options.Add(autoSaveOption);

            ActionSheetOption previewOption = new ActionSheetOption(
                this.GetString(Resource.String.SurveyListActions_Preview),
                () =>
                {
                    var intent = new Intent(this, typeof(PreviewSurveyActivity));
                    Navigation.SetFrom(intent, "SurveyListActivity");

                    intent.PutExtra("SurveyId", surveyId.ToString());
                    intent.PutExtra("SurveyVersionId", surveyVersionId.ToString());

                    this.StartActivity(intent);
                }
            );

            config.Options.Add(previewOption);

            ActionSheetOption questionsOption = new ActionSheetOption(
                this.GetString(Resource.String.page_title_survey_details),
                () =>
                {
                    var intent = new Intent(this, typeof(QuestionListActivity));
                    Navigation.SetFrom(intent, "SurveyListActivity");

                    intent.PutExtra("SurveyId", surveyId.ToString());
                    intent.PutExtra("SurveyVersionId", surveyVersionId.ToString());

                    this.StartActivity(intent);
                }
            );

            config.Options.Add(questionsOption);

            ActionSheetOption editOption = new ActionSheetOption(
                this.GetString(Resource.String.SurveyListActions_Edit),
                () =>
                {
                    var intent = new Intent(this, typeof(QuestionFormActivity));
                    Navigation.SetFrom(intent, "SurveyListActivity");

                    intent.PutExtra("SurveyId", surveyId.ToString());
                    intent.PutExtra("SurveyVersionId", surveyVersionId.ToString());

                    this.StartActivity(intent);
                }
            );

            config.Options.Add(editOption);

            ActionSheetOption conductOption = new ActionSheetOption(
                this.GetString(Resource.String.SurveyListActions_Conduct),
                () =>
                {
                    // Drafts cannot be conducted: an error is shown for 3000 ms and no screen
                    // opens.
                    if (isDraft == true)
                    {
                        _dialog?.ShowError(this.GetString(Resource.String.SurveyListActions_Conduct_Error), 3000);
                    }
                    else
                    {
                        var intent = new Intent(this, typeof(ConductSurveyActivity));
                        Navigation.SetFrom(intent, "SurveyListActivity");

                        intent.PutExtra("SurveyId", surveyId.ToString());
                        intent.PutExtra("SurveyVersionId", surveyVersionId.ToString());

                        this.StartActivity(intent);
                    }
                }
            );

            config.Options.Add(conductOption);

            ActionSheetOption viewAllAnswersOption = new ActionSheetOption(
                this.GetString(Resource.String.SurveyListActions_ViewAllAnswers),
                () =>
                {
                    var intent = new Intent(this, typeof(SurveyAnswerListActivity));
                    Navigation.SetFrom(intent, "SurveyListActivity");

                    // Only the survey id is passed here; the other options also pass the version
                    // id.
                    intent.PutExtra("SurveyId", surveyId.ToString());

                    this.StartActivity(intent);
                }
            );

            config.Options.Add(viewAllAnswersOption);

            ActionSheetOption visualizationOption = new ActionSheetOption(
                this.GetString(Resource.String.SurveyListActions_Visualize),
                () =>
                {
                    var intent = new Intent(this, typeof(SurveyVisualizationListActivity));
                    Navigation.SetFrom(intent, "SurveyListActivity");

                    intent.PutExtra("SurveyId", surveyId.ToString());
                    intent.PutExtra("SurveyVersionId", surveyVersionId.ToString());

                    this.StartActivity(intent);
                }
            );

            // Options appear in the order they are added.
            config.Options.Add(visualizationOption);
            
            return config;
        }

        #endregion
    }
}
