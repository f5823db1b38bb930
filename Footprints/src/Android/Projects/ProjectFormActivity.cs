/*
 * Collects a new project's name and description, checks both as required fields, and runs
 * CreateAsync on the view model only when validation passes. Once the view model's
 * OnProjectCompleted becomes true, the activity opens ProjectDetailsActivity for the new project's
 * Form.Id and finishes itself, so the form is not left on the back stack.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using Footprints.Core.Projects.ViewModels;
using ReactiveUI.AndroidSupport;
using ReactiveUI;
using Android.Content;
using Android.Support.V7.Widget;
using Acr.UserDialogs;
using Splat;
using Footprints.Core.Projects;
using Android.Support.V7.App;
using Footprints.Core.Offline;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Footprints.Android.Projects
{
    [Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class ProjectFormActivity : ReactiveActionBarActivity<ProjectFormViewModel>
    {
        ProjectRegistry _registry;
        IUserDialogs _dialog;
        private Validation _validation;
        PendingActionExecutor _executer;

        public ProjectFormActivity()
        {
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _registry = Locator.Current.GetService<ProjectRegistry>();
            _executer = Locator.Current.GetService<PendingActionExecutor>();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ProjectForm);

			this.WireUpControls();

			SetSupportActionBar(Toolbar);
			SupportActionBar.Title = GetString(Resource.String.project_details_toolbar_title);
			// The up arrow is enabled only when the intent says it came from the home screen or
			// the project list.
			if (Navigation.IsFrom(Intent, "HomeActivity",
			                        nameof(ProjectListActivity)))
			{
				SupportActionBar.SetDisplayHomeAsUpEnabled(true);
				SupportActionBar.SetDisplayShowHomeEnabled(true);
			}

			ViewModel = new ProjectFormViewModel(_registry, _executer, MainApplication.CurrentUser);

            // Validation must exist before WireValidations, which registers both fields with it
            // and hooks its text and focus handlers.
            _validation = new Validation(this);
            BindView();
            WireValidations();

            Create.Click += async (src, ev) =>
            {
                // CreateAsync runs only when every registered required field passes; otherwise
                // nothing is sent.
                if (_validation.IsValid())
                {
                    await ViewModel.CreateAsync.Execute();
                }
            };

            ViewModel.WhenAnyValue(x => x.OnProjectCompleted).Where(x => x == true)
                    .Subscribe(x =>
                    {
                        var intent = new Intent(this, typeof(ProjectDetailsActivity));
						// Form.Id is nullable and is read with .Value here, only after completion
						// has been signalled.
						intent.PutExtra("ProjectId", this.ViewModel.Form.Id.Value.ToString());
						StartActivity(intent);
                        this.Finish();
                    }
                );


        }

		public override bool OnOptionsItemSelected(global::Android.Views.IMenuItem item)
		{
			if (item.ItemId == global::Android.Resource.Id.Home)
			{
				this.Finish();
			}

			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Hides any loading overlay still showing and drops the dialog reference on teardown.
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

		private void BindView()
        {
            // Two-way bindings, so text typed into the fields updates Form.Name and
            // Form.Description, which CreateAsync then uses.
            this.Bind(ViewModel, x => x.Form.Name, x => x.ProjectName.Text);
            this.Bind(ViewModel, x => x.Form.Description, x => x.ProjectDescription.Text);
        }

        private void WireValidations()
        {
            _validation.AddRequiredValidation(ProjectName, Resource.String.validation_projName);
            ProjectName.TextChanged += _validation.View_TextChanged;
            ProjectName.FocusChange += _validation.View_FocusChange;

			_validation.AddRequiredValidation(ProjectDescription, Resource.String.validation_projDesc);
            ProjectDescription.TextChanged += _validation.View_TextChanged;
            ProjectDescription.FocusChange += _validation.View_FocusChange;
        }


		public Toolbar Toolbar { get; set; }

        public EditText ProjectName { get; set; }
        public EditText ProjectDescription { get; set; }
        public Button Create { get; set; }

    }
}
