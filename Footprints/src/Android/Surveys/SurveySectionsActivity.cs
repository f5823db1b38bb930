/*
 * Shows and edits the sections of one survey version. OnCreate reads the "SurveyId" and
 * "SurveyVersionId" extras, loads that version from the survey registry and passes the survey to
 * the section list fragment's view model. It then attaches the fragment and connects the add
 * button, the Enter key and section taps to the view model's add, edit and delete commands.
 * ConfigureNextChoice builds the per-section action sheet, and both it and OnCreate use the dialog
 * service that OnDestroy releases.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Acr.UserDialogs;
using Footprints.Core;
using Footprints.Payload;
using Footprints.Core.Surveys;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Payload;
using Splat;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Android.Content.PM;
using Footprints.Android.Surveys.Fragments;

namespace Footprints.Android.Surveys
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SurveySectionsActivity : ReactiveActionBarActivity
    {
        #region Properties

        /// <summary>
        /// Text entry for a new section name; filled by WireUpControls together with the other view
        /// properties.
        /// </summary>
        public EditText SectionName { get; set; }

        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

        public SectionListFragment SectionList { get; set; }

        public ImageButton AddSection { get; set; }

        #endregion

        #region Members

        private IUserDialogs _dialog;
        /// <summary>
        /// Resolved in the constructor and used only to look up the survey version named by the
        /// intent.
        /// </summary>
        private SurveyRegistry _surveyRegistry;

        #endregion
        
        #region Constructor

        public SurveySectionsActivity() : base()
        {
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _surveyRegistry = Locator.Current.GetService<SurveyRegistry>();
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// As async void, this returns to Android while the registry lookup is awaited and
        /// continues afterwards.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.SetContentView(Resource.Layout.SurveySections);

            this.WireUpControls();
            
            this.SetSupportActionBar(Toolbar);
            this.SupportActionBar.Title = this.GetString(Resource.String.SurveySectionActivity_Title);

            // Resizes the window for the soft keyboard so the name field stays visible while
            // typing.
            this.Window.SetSoftInputMode(SoftInput.AdjustResize);

            // The up arrow is shown only for these callers; it finishes the activity through
            // OnOptionsItemSelected.
            if (Navigation.IsFrom(this.Intent, "HomeActivity", "QuestionFormActivity"))
            {
                this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                this.SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
                        
            //get fragment and set it
            this.SectionList = SectionListFragment.NewInstance();

            // Stays null when no survey id is given or the version is not found; the view model is
            // then left unset.
            Survey survey = null;
            Guid? versionId = null;

            var surveyId = this.Intent.GetStringExtra("SurveyId");
            var surveyVersionId = this.Intent.GetStringExtra("SurveyVersionId");

            if (!string.IsNullOrWhiteSpace(surveyId))
            {
                var item = await _surveyRegistry.GetVersionAsync(new Guid(surveyVersionId));
                if (item.IsFound)
                {
                    survey = item.Item.Survey;
                    versionId = item.Item.VersionId;
                }
            }

            if (survey != null)
            {
                this.SectionList.ViewModel.Survey = survey;
                // Safe to unwrap because versionId is assigned together with survey.
                this.SectionList.ViewModel.SurveyVersionId = versionId.Value;
            }

            // The activity may have closed during the await; returning avoids attaching the
            // fragment and wiring the handlers.
            if (IsFinishing || IsDestroyed)
                return;
            var transaction = this.FragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.sectionFragment, this.SectionList);
            transaction.CommitAllowingStateLoss();

            this.SectionList.ViewModel.OpenSection.Subscribe(x =>
            {
                // Only section view models open the action sheet; other values are ignored.
                if (x is SectionViewModel)
                {
                    SectionViewModel item = x as SectionViewModel;
                    _dialog?.ActionSheet(ConfigureNextChoice(item.Section.Id));
                }
            });

            this.AddSection.Click += (src, ev) => {
                var name = this.SectionName.Text;
                // Blank names add nothing; after a section is added the field is cleared for the
                // next entry.
                if (!string.IsNullOrWhiteSpace(name))
                {
                    Section section = new Section(name);
                    this.SectionList.ViewModel.AddSection.Execute(section).Subscribe();
                    this.SectionName.Text = string.Empty;
                }
            };

            this.SectionName.KeyPress += (sender, ev) => {
                // Other keys stay unhandled so the field still receives normal typing.
                ev.Handled = false;
                if ((ev.Event.Action == KeyEventActions.Down) && (ev.KeyCode == Keycode.Enter))
                {
                    var name = this.SectionName.Text;
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        Section section = new Section(name);
                        this.SectionList.ViewModel.AddSection.Execute(section).Subscribe();
                        this.SectionName.Text = string.Empty;
                    }
                    // Consumes the Enter key-down whether or not a section was added, so no
                    // newline reaches the field.
                    ev.Handled = true;
                }
            };
        }

        protected override void OnDestroy()
        {
            if (_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }
            
            base.OnDestroy();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                this.Finish();
            }

            return base.OnOptionsItemSelected(item);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Offers Edit and Delete for the section with this id, plus Cancel.
        /// </summary>
        private ActionSheetConfig ConfigureNextChoice(Guid sectionId)
        {
            var config = new ActionSheetConfig();

            config.SetCancel(this.GetString(Resource.String.Cancel));

            ActionSheetOption option1 = new ActionSheetOption(
                this.GetString(Resource.String.SurveySectionOptions_Edit),
                () =>
                {
                    Dialog objDialogEditSection = new Dialog(this);
                    objDialogEditSection.SetTitle(Resource.String.SurveySection_EditSection_Header);

                    objDialogEditSection.SetContentView(Resource.Layout.EditSection);
                    var txtSection = (TextView)objDialogEditSection.FindViewById(Resource.Id.etSectionNameEdit);
                    var btnEdit = (Button)objDialogEditSection.FindViewById(Resource.Id.btnEditSection);
                    
                    //load default section
                    var section = this.SectionList.ViewModel.Sections.FirstOrDefault(c => c.Section.Id == sectionId);
                    // If the section is no longer in the list, the dialog is never shown.
                    if (section == null)
                    {
                        return;
                    }

                    txtSection.Text = section.Section.Name;
                    
                    btnEdit.Click += (src2, ev2) => {

                        // Renames the section object already in the list before the edit command
                        // receives it.
                        section.Section.Name = txtSection.Text;

                        objDialogEditSection.Hide();
                        
                        this.SectionList.ViewModel.EditSection.Execute(section.Section).Subscribe();
                    };

                    objDialogEditSection.Show();
                }
            );

            config.Options.Add(option1);

            ActionSheetOption option2 = new ActionSheetOption(
                this.GetString(Resource.String.SurveySectionOptions_Delete),
                () =>
                {
                    // Deletes by id straight away, with no confirmation step.
                    this.SectionList.ViewModel.DeleteSection.Execute(sectionId).Subscribe();
                }
            );

            config.Options.Add(option2);

            return config;
        }
        #endregion
    }
}
