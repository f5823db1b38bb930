/*
 * An Android screen that shows one survey version and lets the user edit, test, conduct, delete,
 * mark as draft or finalize it. The constructor resolves services from the Splat locator, and
 * OnCreate passes them to a SurveyDetailsViewModel. Button clicks and menu items execute the view
 * model's reactive commands, and BindCommands subscribes to the command results and to the
 * OnDelete, OnFinalize and OnDraft signals to navigate or show dialogs. The survey and version ids
 * arrive as intent extras and are forwarded to the form, preview and conduct screens. When an edit
 * returns Ok, the info fragment is rebuilt to show the saved version.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using Footprints.Android.Surveys.Fragments;
using ReactiveUI.AndroidSupport;
using Footprints.Core.Surveys.ViewModels;
using ReactiveUI;
using Splat;
using Android.Support.V7.App;
using Android.Views;
using Acr.UserDialogs;
using Android.Content;
using Android.Content.PM;
using Footprints.Core.Projects;
using Footprints.Core.Surveys;
using Footprints.Core;
using Footprints.Core.Offline;
using System.Linq;
using System.Reactive.Linq;

namespace Footprints.Android.Surveys
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SurveyDetailsActivity : ReactiveActionBarActivity<SurveyDetailsViewModel>
    {
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
        public SurveyInfoFragment SurveyInfo { get; set; }

        public Button Edit { get; set; }
        public Button MarkAsDraft { get; set; }
        public Button Finalize { get; set; }

        /// <summary>
        /// These ids are kept exactly as read from the intent and parsed with new Guid where
        /// needed, so a missing or malformed extra throws during OnCreate.
        /// </summary>
        private string _surveyId;
        private string _surveyVersionId;

        private IUserDialogs _dialog;
        private SurveyRegistry _surveyRegistry;
        private AnswerRegistry _answerRegistry;
        private ProjectRegistry _projectRegistry;
        private PendingActionExecutor _executor;

        /// <summary>
        /// Request code passed to StartActivityForResult for the edit form; OnActivityResult
        /// matches on it to refresh the info fragment.
        /// </summary>
        private const int EDIT_CODE = 0;

        /// <summary>
        /// Every dialog call below uses the null-conditional operator, so a null dialog service, or
        /// one cleared in OnDestroy, skips the UI feedback without failing.
        /// </summary>
        public SurveyDetailsActivity()
        {
            this._surveyRegistry = Locator.Current.GetService<SurveyRegistry>();
            this._answerRegistry = Locator.Current.GetService<AnswerRegistry>();
            this._projectRegistry = Locator.Current.GetService<ProjectRegistry>();
            this._dialog = Locator.Current.GetService<IUserDialogs>();
            this._executor = Locator.Current.GetService<PendingActionExecutor>();
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SurveyDetails);

            // WireUpControls fills Toolbar, SurveyInfo and the buttons by matching property names
            // to view ids, so it must run after SetContentView.
            this.WireUpControls();

            this.ViewModel = new SurveyDetailsViewModel(
                this._surveyRegistry, this._answerRegistry, this._projectRegistry,
                this._executor, MainApplication.CurrentUser);

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.title_survey_details);

            // The up arrow is shown only when the caller tagged the intent as coming from the
            // survey list.
            if (Navigation.IsFrom(this.Intent, "SurveyListActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            // BindCommands subscribes to the view model's commands, so it must run after ViewModel
            // is assigned and before any command can execute.
            BindCommands();

            _surveyId = Intent.GetStringExtra("SurveyId");
            _surveyVersionId = Intent.GetStringExtra("SurveyVersionId");

            SurveyInfo = SurveyInfoFragment.NewInstance(new Guid(_surveyVersionId));

            var transaction = this.FragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.surveyInfoFragment, SurveyInfo);
            transaction.Commit();

            // The ids are set after binding, which is fine because the commands only run on later
            // clicks or menu taps.
            this.ViewModel.SurveyId = new Guid(_surveyId);
            this.ViewModel.VersionId = new Guid(_surveyVersionId);

            Edit.Click += (src, ev) =>
            {
                // Execute returns an observable that does nothing until subscribed, so each
                // handler subscribes at once.
                this.ViewModel.Edit.Execute(null).Subscribe();
            };

            MarkAsDraft.Click += (src, ev) =>
            {
                // The loading indicator shown here is hidden by the OnDraft subscription in
                // BindCommands, whatever the outcome.
                _dialog?.ShowLoading(base.GetString(Resource.String.lbl_saving));
                this.ViewModel.MarkAsDraft.Execute(null).Subscribe();
            };

            Finalize.Click += (src, ev) =>
            {
                _dialog?.ShowLoading(base.GetString(Resource.String.lbl_saving));
                this.ViewModel.Finalize.Execute(null).Subscribe();
            };
        }

        private void BindCommands()
        {
            // Each Edit result opens the form with both ids; its result comes back through
            // OnActivityResult under EDIT_CODE.
            this.ViewModel.Edit.Subscribe((x) =>
            {
                var intent = new Intent(this, typeof(SurveyFormActivity));
                Navigation.SetFrom(intent, "SurveyDetailsActivity");
                intent.PutExtra("SurveyId", _surveyId);
                intent.PutExtra("SurveyVersionId", _surveyVersionId);
                StartActivityForResult(intent, EDIT_CODE);
            });

            // Only a true delete result navigates. NewTask with ClearTask empties the back stack
            // so Home becomes the root, and Finish closes this screen.
            this.ViewModel.OnDelete
                .Where((x) => x)
                .Subscribe((x) =>
                {
                    var intent = new Intent(this, typeof(HomeActivity));
                    intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                    Navigation.SetFrom(intent, "SurveyDetailsActivity");
                    StartActivity(intent);
                    this.Finish();
                });

            this.ViewModel.OnFinalize.Subscribe((x) =>
            {
                _dialog?.HideLoading();

                // The loading indicator is hidden for any result, but the success toast appears
                // only on true.
                if (x == true)
                {
                    _dialog?.ShowSuccess(base.GetString(Resource.String.msg_survey_finalized), 3000);
                }
            });

            this.ViewModel.OnDraft.Subscribe((x) =>
            {
                _dialog?.HideLoading();

                if (x == true)
                {
                    _dialog?.ShowSuccess(base.GetString(Resource.String.msg_survey_mark_as_draft), 3000);
                }
            });

            this.ViewModel.MarkAsDraft.Subscribe((x) =>
            {
            });

            this.ViewModel.Finalize.Subscribe((x) =>
            {
            });

            this.ViewModel.Test.Subscribe((x) =>
            {
                var intent = new Intent(this, typeof(PreviewSurveyActivity));
                Navigation.SetFrom(intent, "SurveyDetailsActivity");
                intent.PutExtra("SurveyId", _surveyId);
                intent.PutExtra("SurveyVersionId", _surveyVersionId);
                StartActivity(intent);
            });

            // Before conducting, the version is reloaded to check draft state. A found draft shows
            // an error and stays here; a published version, or a version that is not found, opens
            // the conduct screen.
            this.ViewModel.Conduct.Subscribe(async (x) =>
            {
                var surveyVersionResult = await this._surveyRegistry.GetVersionAsync(this.ViewModel.VersionId);

                if (surveyVersionResult.IsFound && surveyVersionResult.Item.Survey.IsDraft)
                {
                    this._dialog?.ShowError(this.GetString(Resource.String.lbl_app_survey_draft), 3000);
                }
                else
                {
                    var intent = new Intent(this, typeof(ConductSurveyActivity));
                    Navigation.SetFrom(intent, "SurveyDetailsActivity");
                    intent.PutExtra("SurveyId", _surveyId);
                    intent.PutExtra("SurveyVersionId", _surveyVersionId);
                    StartActivity(intent);
                }
            });
        }

        /// <summary>
        /// Every handled item still falls through to the base implementation, and its return value
        /// is passed back.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The up arrow simply closes this screen instead of starting a parent activity.
                case global::Android.Resource.Id.Home:
                    {
                        this.Finish();
                        break;
                    }
                case Resource.Id.itemTest:
                    {
                        this.ViewModel.Test.Execute(null).Subscribe();

                        break;
                    }
                case Resource.Id.itemConduct:
                    {
                        this.ViewModel.Conduct.Execute(null).Subscribe();
                        break;
                    }
                case Resource.Id.itemDelete:
                    {
                        // Deletion runs only after the user confirms. The navigation away then
                        // happens in the OnDelete subscription, not here.
                        var config = new ConfirmConfig();
                        config.Title = GetString(Resource.String.lbl_alert);
                        config.Message = GetString(Resource.String.lbl_survey_delete);
                        config.OkText = GetString(Resource.String.lbl_delete);
                        config.CancelText = GetString(Resource.String.txt_cancel);
                        config.OnConfirm = (confirmed) => {
                            if (confirmed)
                            {
                                this.ViewModel.Delete.Execute(null).Subscribe();
                            }
                        };

                        _dialog?.Confirm(config);

                        break;
                    }
            }
            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.survey_details_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Cancelled or failed edits leave the current fragment in place.
            if (resultCode == Result.Ok)
            {
                switch (requestCode)
                {
                    case EDIT_CODE:
                        {
                            // A new fragment instance replaces the old one in the same container,
                            // so it loads the survey details again after the edit.
                            SurveyInfo = SurveyInfoFragment.NewInstance(new Guid(_surveyVersionId));

                            var transaction = this.FragmentManager.BeginTransaction();
                            transaction.Replace(Resource.Id.surveyInfoFragment, SurveyInfo);
                            transaction.Commit();
                        } break;
                }
            }
        }

        protected override void OnDestroy()
        {
            // Hides any loading indicator left open by an unfinished save. Clearing the field
            // makes later command callbacks skip their dialog calls through the null-conditional
            // operator.
            if(_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }
            base.OnDestroy();
        }
    }
}
