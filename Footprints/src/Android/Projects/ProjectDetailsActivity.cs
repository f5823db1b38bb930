/*
 * Shows one project's name, description, surveys and members, lets coordinators add, edit or
 * delete members, and lets users attach images that are queued for upload. OnCreate builds the
 * view model, binds the text fields and subscribes to Project changes to rebuild the survey and
 * member lists, then awaits Init with the ProjectId extra. Member edits and deletes change
 * ViewModel.Project in memory and then call ViewModel.Save, reloading the member list only when
 * the save reports success. Images come back through OnActivityResult, where a metadata dialog
 * resizes the image, writes a JPEG, appends an UploadProjectMedia pending action and saves the
 * project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Footprints.Core.Projects;
using Footprints.Core.Projects.ViewModels;
using Android.App;
using Android.OS;
using Android.Widget;
using ReactiveUI.AndroidSupport;
using ReactiveUI;
using Footprints.Android.Utils;
using Footprints.Core.Services;
using Acr.UserDialogs;
using Splat;
using Android.Support.V7.Widget;
using Footprints.Core.Offline;
using Android.Support.V7.App;
using Android.Content;
using Footprints.Android.Surveys.Adapters;
using Footprints.Android.Members.Adapters;
using System.Threading.Tasks;
using Plugin.Media;
using Footprints.Payload.REST;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Footprints.Payload;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Footprints.Android.Projects
{
    [Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class ProjectDetailsActivity : ReactiveActionBarActivity<ProjectDetailsViewModel>
    {
        /// <summary>
        /// Read from the "ProjectId" intent extra in OnCreate and forwarded unchanged to the survey
        /// form and task list activities.
        /// </summary>
        private string _projectId;
        private ProjectRegistry _registry;
        private IUserDialogs _dialog;
        private PendingActionExecutor _executor;
        private UserService _userService;

        /// <summary>
        /// One request code serves both camera capture and gallery pick, so OnActivityResult
        /// handles both sources in a single branch.
        /// </summary>
        private const int PICK_IMAGE_CODE = 0;
        private const int PICK_VIDEO_CODE = 1;

        /// <summary>
        /// Started once in OnCreate and awaited by each member dialog, so later dialogs reuse the
        /// same completed result instead of fetching again.
        /// </summary>
        Task<List<User>> _activeUsers;

        public ProjectDetailsActivity()
        {
            _registry = Locator.Current.GetService<ProjectRegistry>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _executor = Locator.Current.GetService<PendingActionExecutor>();
            _userService = Locator.Current.GetService<UserService>();

        }

        /// <summary>
        /// Declared async void so it can await ViewModel.Init; everything before that await runs
        /// synchronously, while the Save and OnSaveDone handlers after it are attached only once
        /// Init completes.
        /// </summary>
        protected async override void OnCreate(Bundle savedInstanceState)

        {
            base.OnCreate(savedInstanceState);


            SetContentView(Resource.Layout.ProjectDetails);

			// WireUpControls fills the private view properties at the end of the class, so it must
			// run before Toolbar, Name or any list is used.
			this.WireUpControls();

			ViewModel = new ProjectDetailsViewModel(_registry, _executor, MainApplication.CurrentUser);

			SetSupportActionBar(Toolbar);
			SupportActionBar.Title = GetString(Resource.String.project_details_toolbar_title);
			// The up arrow is shown only when the intent says it came from the project list or
			// survey list; Home in OnOptionsItemSelected then finishes the activity.
			if (Navigation.IsFrom(Intent, nameof(ProjectListActivity),
									"SurveyListActivity"))
			{
				SupportActionBar.SetDisplayHomeAsUpEnabled(true);
				SupportActionBar.SetDisplayShowHomeEnabled(true);
			}

			// Not awaited here so the request runs in the background while the screen loads; the
			// member dialog awaits it.
			_activeUsers = _userService.GetActiveMembersAsync(false);
            this.OneWayBind(ViewModel, x => x.Project.Name, x => x.Name.Text);
			this.OneWayBind(ViewModel, x => x.Project.Description, x => x.Description.Text);

			// The null check skips emissions made while no project is loaded.
			ViewModel.WhenAnyValue(x => x.Project).Subscribe(x =>
			{
				if (x != null)
				{
					// Maps each project survey to a summary view model, renaming LastSubmitted to
					// LastUpdated and Objectives to Objective.
					var surveys = x.Surveys.Select(c => new Footprints.Core.Surveys.ViewModels.SurveySummaryViewModel
					{
						Name = c.SurveyName,
						SurveyId = c.SurveyId,
						VersionId = c.VersionId,
						Objective = c.Objectives,
						LastUpdated = c.LastSubmitted,
						QuestionCount = c.QuestionsCount,
                        IsDraft = c.IsDraft
					});
					SurveyList.Adapter = new SurveyListAdapter(this, surveys.ToList());
					// The dimension comes back as a float and is truncated by the cast, e.g. 72.5
					// becomes 72 before it reaches SetListViewHeightBasedOnChildren.
					var size = Resources.GetDimension(Resource.Dimension.surveysListItemHeight);
					Footprints.Android.Utils.ListViewUtils.SetListViewHeightBasedOnChildren(SurveyList, (int)size);

					LoadMembers();
					// Add Member is shown only to a coordinator; MemberList_ItemClick applies the
					// same coordinator check.
					AddMember.Visibility = ViewModel.IsCoordinator(MainApplication.CurrentUser) ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;
				}
			});

			AddSurvey.Click += AddSurvey_Click;
            AddTask.Click += AddTask_Click;
            AddMember.Click += AddMember_Click;
			MemberList.ItemClick += MemberList_ItemClick;

			_projectId = this.Intent.GetStringExtra("ProjectId");

			// new Guid throws if the extra is missing or is not a valid GUID string.
			await ViewModel.Init(new Guid(_projectId));

			Save.Click += async (src, ev) =>
			{
				// The loading overlay shown here is hidden by the OnSaveDone subscription or by
				// OnDestroy.
				_dialog.ShowLoading(GetString(Resource.String.saving_label));

				await ViewModel.SynchronizeAsync.Execute();
			};

            // Only true emissions clear the overlay and show the saved message; the
            // null-conditional calls cover _dialog having been cleared in OnDestroy.
            ViewModel.OnSaveDone.Where(x => x == true).Subscribe(x =>
            {
                _dialog?.HideLoading();
                _dialog?.ShowSuccess(GetString(Resource.String.saved_message));
            });

         
        }

		protected override void OnDestroy()
		{
			// Hides any overlay still showing and drops the reference so later callbacks using
			// _dialog?. do nothing.
			if(_dialog != null)
			{
				_dialog.HideLoading();
				_dialog = null;
			}
		
			base.OnDestroy();
		}

		void MemberList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			if (!ViewModel.IsCoordinator(MainApplication.CurrentUser)) return;
			// ElementAt maps the tapped row back into Project.Members, which depends on the
			// adapter rows keeping the collection's order as LoadMembers builds them.
			var member = ViewModel.Project.Members.ElementAt(e.Position);
			if (member != null)
			{
				_dialog?.ActionSheet(ConfigureOptions(member.Id));
			}
		}

		async void AddMember_Click(object sender, EventArgs e)
		{
			await DisplayMemberDialog();
		}

		/// <summary>
		/// A null memberId adds a new member with a fresh Guid, while a value edits the member with
		/// that Id; a duplicate choice shows an error in the dialog instead of closing it.
		/// </summary>
		async Task DisplayMemberDialog(Guid? memberId = null)
		{
			var objDialogAddMember = new Dialog(this);
			if (memberId.HasValue)
			{
				objDialogAddMember.SetTitle(Resource.String.edit_member_label);
			}
			else
			{
				objDialogAddMember.SetTitle(Resource.String.add_member_label);
			}

			objDialogAddMember.SetContentView(Resource.Layout.DialogMember);

			Spinner members = objDialogAddMember.FindViewById<Spinner>(Resource.Id.dialog_member_spinner_member);
			TextView txtError = objDialogAddMember.FindViewById<TextView>(Resource.Id.dialog_member_txt_error);
			CheckBox isCoordinator = objDialogAddMember.FindViewById<CheckBox>(Resource.Id.dialog_member_chk_coordinator);
			Button btnAddMember = objDialogAddMember.FindViewById<Button>(Resource.Id.dialog_member_btn_add);

			if (memberId.HasValue)
			{
				btnAddMember.Text = GetString(Resource.String.save_label);
			}

			// Spinner position i corresponds to users[i], since the adapter below is built from
			// this list in order.
			var users = await _activeUsers;

			members.Adapter = new ArrayAdapter<string>(this, Resource.Layout.SimpleSpinnerItem, users.Select(x => $"{x.FirstName} {x.LastName}").ToArray());

			if (memberId.HasValue)
			{
				var existMember = ViewModel.Project.Members.FirstOrDefault(c => c.Id == memberId.Value);
				if (existMember != null)
				{
					// The existing member is matched to a user by UserId or Email; if neither
					// matches, FindIndex returns -1.
					members.SetSelection(users.FindIndex(x => x.Id == existMember.UserId || x.Email == existMember.Email));
					isCoordinator.Checked = existMember.IsCoordinator;
				}
			}

			btnAddMember.Click += async (src2, ev2) =>
			{
				// SelectedItemPosition is negative when nothing is selected, e.g. with an empty
				// user list, and the click then does nothing.
				if (members.SelectedItemPosition >= 0)
				{
					var selectedUser = users.ElementAt(members.SelectedItemPosition);

					// A duplicate is another member with the same UserId; when editing, the
					// member's own entry (same Id) is excluded so re-saving it passes.
					var sameMember = ViewModel.Project.Members.Any(c => c.UserId == selectedUser.Id && (!memberId.HasValue || c.Id != memberId.Value));
					if (sameMember)
					{
						txtError.Text = GetString(Resource.String.validation_member_exists_message);
						return;
					}

					var member = new Footprints.Payload.Member
					{
						Email = selectedUser.Email,
						FirstName = selectedUser.FirstName,
						LastName = selectedUser.LastName,
						UserId = selectedUser.Id,
						IsCoordinator = isCoordinator.Checked,
						Id = memberId.HasValue ? memberId.Value : Guid.NewGuid()
					};
					// The project changes in memory before Save; if the save does not report
					// success, the dialog stays open and the list is not reloaded.
					ViewModel.Project.AddOrUpdateMember(member);

					var response = await ViewModel.Save();
					if (response.IsTrue)
					{
						LoadMembers();
						objDialogAddMember.Hide();
					}
				}
			};

			objDialogAddMember.Show();
		}

		/// <summary>
		/// Rebuilds the adapter from a snapshot list of Project.Members, so the screen reflects
		/// membership changes only when this is called again.
		/// </summary>
		void LoadMembers()
		{
			if (ViewModel.Project != null)
			{
				var fullList = ViewModel.Project.Members.CreateDerivedCollection(y => y);
				var adapter = new MemberListAdapter(this, fullList.ToList());
				MemberList.Adapter = adapter;
				var size = Resources.GetDimension(Resource.Dimension.membersListItemHeight);
				ListViewUtils.SetListViewHeightBasedOnChildren(MemberList, (int)size);
			}
		}

        /// <summary>
        /// Opens the task list for this project, marking the intent as coming from this activity.
        /// </summary>
        private void AddTask_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(Tasks.TaskListEntryActivity));
            Navigation.SetFrom(intent, nameof(ProjectDetailsActivity));
            intent.PutExtra("ProjectId", _projectId);
            this.StartActivity(intent);
        }

		public override bool OnCreateOptionsMenu(global::Android.Views.IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.menu_projectdetails, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		/// <summary>
		/// Add media opens the camera or gallery sheet, view media opens ProjectMediaActivity and
		/// Home finishes; every item still passes to the base handler.
		/// </summary>
		public override bool OnOptionsItemSelected(global::Android.Views.IMenuItem item)
		{
			if (item.ItemId == Resource.Id.menu_projectdetails_add_media)
			{
				_dialog?.ActionSheet(ConfigureImageOptions());
			}
            else if(item.ItemId == Resource.Id.menu_projectdetails_view_media)
            {
				var intent = new Intent(this, typeof(ProjectMediaActivity));
				Navigation.SetFrom(intent, nameof(ProjectDetailsActivity));
				intent.PutExtra("ProjectId", ViewModel.Project.Id.ToString());
				this.StartActivity(intent);
			}
			else if (item.ItemId == global::Android.Resource.Id.Home)
			{
				this.Finish();
			}

			return base.OnOptionsItemSelected(item);
		}

		void AddSurvey_Click(object sender, EventArgs e)
		{
			var intent = new Intent(this, typeof(Surveys.SurveyFormActivity));
			Navigation.SetFrom(intent, nameof(ProjectDetailsActivity));
			intent.PutExtra("ProjectId", _projectId);
			this.StartActivity(intent);
		}

		/// <summary>
		/// Edit reopens the member dialog for memberId; Delete removes the member, saves, and
		/// reloads the list only when Save reports success.
		/// </summary>
		ActionSheetConfig ConfigureOptions(Guid memberId)
		{
			var config = new ActionSheetConfig();
			config.SetCancel(GetString(Resource.String.cancel_label));

			config.Options.Add(new ActionSheetOption(GetString(Resource.String.edit_label), () =>
			{
				DisplayMemberDialog(memberId);
			}));

			config.Options.Add(new ActionSheetOption(GetString(Resource.String.delete_label), async () =>
			{
				ViewModel.Project.DeleteMember(memberId);
				var response = await ViewModel.Save();
				if (response.IsTrue)
				{
					LoadMembers();
				}
			}));

			return config;
		}

		ActionSheetConfig ConfigureImageOptions()
		{
			var config = new ActionSheetConfig();

			config.SetCancel(GetString(Resource.String.cancel_label));

			// Proceeds only when some activity can handle ActionImageCapture, requesting the
			// camera permission if it is not granted and alerting and stopping if the request is
			// refused.
			config.Options.Add(new ActionSheetOption(GetString(Resource.String.dialog_image_camera_label), async () =>
			{


				var intent = new Intent(global::Android.Provider.MediaStore.ActionImageCapture);
				if (intent.ResolveActivity(PackageManager) != null)
				{

					var statusCamera = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

					if (statusCamera != PermissionStatus.Granted)
					{
						var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });
						statusCamera = results[Permission.Camera];

						if (statusCamera != PermissionStatus.Granted)
						{
							_dialog?.Alert("Sorry, we cannot access your camera");
							return;
						}
					}

					this.StartActivityForResult(intent, PICK_IMAGE_CODE);
				}

			}));

			config.Options.Add(new ActionSheetOption(GetString(Resource.String.dialog_image_old_photos_label), () =>
			{

				// Gallery pick uses ACTION_GET_CONTENT with an image MIME filter inside a chooser,
				// under the same request code as the camera.
				var imageIntent = new Intent();
				imageIntent.SetType("image/*");
				imageIntent.SetAction(Intent.ActionGetContent);
				StartActivityForResult(
					Intent.CreateChooser(imageIntent, "Select photo"),
					PICK_IMAGE_CODE);
			}));

			return config;
		}

		/// <summary>
		/// A picked image returns a Uri in data.Data and gets a file path, while a camera capture
		/// with no output Uri has no Uri and starts with a null Path.
		/// </summary>
		protected override async void OnActivityResult(int requestCode, [global::Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (resultCode == Result.Ok && requestCode == PICK_IMAGE_CODE)
			{
				var image = new ProjectMedia { Id = Guid.NewGuid(), Path = data.Data == null ? null : FileUtils.GetFilePath(this, data.Data), ProjectId = ViewModel.Project.Id, Type = MediaType.Image, TypeId = (int)MediaType.Image};

				// Nothing is stored until the user confirms the metadata dialog; a blank or
				// whitespace title makes its save button do nothing.
				Dialog dlg = this.SetupDialog(GetString(Resource.String.project_media_description_title), 
				                              GetString(Resource.String.upload_image_label), async (title, description, tags, dialog) =>
				{
					if (!string.IsNullOrWhiteSpace(title))
					{
						image.Name = title;
						// FileName is the title plus ".jpg", e.g. "Site visit" gives "Site
						// visit.jpg", while the file on disk is named media_ followed by the image
						// Id.
						image.FileName = title + ".jpg";
						image.Description = description;
						image.Tag = tags;

						// A camera capture started without an output Uri returns only a small bitmap
						// under the "data" extra; a picked image comes back as a Uri.
						var bitmap = data.Data == null ? (global::Android.Graphics.Bitmap)data.Extras.Get("data")
							: global::Android.Graphics.BitmapFactory.DecodeStream(ContentResolver.OpenInputStream(data.Data));

						// The bitmap is shrunk with ResizeBitmap(320, 200) before it is written to
						// the pictures folder.
						var resizedBitmap = FileUtils.ResizeBitmap(bitmap, 320, 200);

						var nPath = System.IO.Path.Combine(FileUtils.GetPicturesFolder(this).Path, "media_" + image.Id.ToString() + ".jpg");

						FileUtils.ExportBitmapAsJpeg(resizedBitmap, nPath, 100);

						Java.IO.File file = new Java.IO.File(nPath);
						// Stops with an error if the exported file is absent, before anything is
						// queued or saved.
						if (!file.Exists())
						{
							_dialog?.ShowError("File Not Found");

							return;
						}
						Java.IO.FileInputStream fin = new Java.IO.FileInputStream(file);

						// Path now points to the local export and Content holds its bytes, so the
						// serialized payload carries the image data itself.
						image.Path = nPath;
						image.Content = FileUtils.GetBytes(fin);

						// The upload is queued as a pending action holding the serialized media,
						// for the executor to run later, which is why the message says the image
						// will be uploaded soon.
						var pendingAction = new PendingAction
						{
							Type = PendingActionType.UploadProjectMedia,
							DateCreated = DateTime.UtcNow,
							Payload = JsonConvert.SerializeObject(image)
						};

						await _executor.AppendAsync(pendingAction, "");

						ViewModel.Project.AddOrUpdateMedia(image);

						await ViewModel.Save();

						// The metadata dialog closes only after the queue append and the project
						// save have both completed.
						dialog.Cancel();

						_dialog?.ShowSuccess("Image will be uploaded soon", 2000);
					}
				});
				dlg.Show();


			}
		}

		/// <summary>
		/// Builds the title, description and tags dialog; its save button hands the field texts and
		/// the dialog to onSave, which decides whether to close it, while Cancel only hides it.
		/// </summary>
		private Dialog SetupDialog(string label, string title, Action<string, string, string, Dialog> onSave)
		{
			var dialog = new Dialog(this);
			dialog.SetContentView(Resource.Layout.DialogSurveyResponse);
			var lblLabel = dialog.FindViewById<TextView>(Resource.Id.dlg_surveyResponse_lblTitle);
			var txtTitle = dialog.FindViewById<EditText>(Resource.Id.txt_title);
			var txtDescription = dialog.FindViewById<EditText>(Resource.Id.txt_description);
			var txtTags = dialog.FindViewById<EditText>(Resource.Id.txt_tags);
			var isConsent = dialog.FindViewById<CheckBox>(Resource.Id.isConsent);
			var btnPrev = dialog.FindViewById<Button>(Resource.Id.dlg_projects_btnSave);
			var btnCancel = dialog.FindViewById<Button>(Resource.Id.dlg_projects_btnCancel);

			lblLabel.Text = label;
			dialog.SetTitle(title);

			btnCancel.Click += (src, ev) =>
			{
				dialog.Hide();
			};

			btnPrev.Click += (src, ev) =>
			{
				// A checked consent box prefixes "consent " to the tags unless they already
				// contain it, e.g. "site" becomes "consent site", and a second press does not add
				// it again.
				if (isConsent.Checked && !txtTags.Text.Contains("consent"))
				{
					txtTags.Text = "consent " + txtTags.Text;
				}
				onSave?.Invoke(txtTitle.Text, txtDescription.Text, txtTags.Text, dialog);
			};

			return dialog;
		}

		/// <summary>
		/// These view properties are filled by WireUpControls in OnCreate.
		/// </summary>
		private Toolbar Toolbar { get; set; }

        private TextView Name { get; set; }

        private TextView Description { get; set; }

        private Button Save { get; set; }

		private ListView SurveyList { get; set; }

        private Button AddSurvey { get; set; }

        private ListView TaskList { get; set; }

        private Button AddTask { get; set; }

		private ListView MemberList { get; set; }

		private Button AddMember { get; set; }
	}
}
