/*
 * Presents and edits one survey question on a landscape screen, covering its text, type,
 * categories, section, choices, conditional navigations and sub-questions, while a
 * QuestionFormViewModel holds the form state. OnCreate reads the survey, version, question, parent
 * and condition ids from the launching intent, builds the view model, binds controls, loads
 * lookups and sections, optionally loads the existing question, then calls RefreshDisplay and
 * attaches button handlers. The save, next and add-sub-question clicks first copy the multi-select
 * categories into the form and pass validation before running view model commands. The command
 * results arrive through OnQuestionSaved, OnNext and OnAddSubQuestion, whose handlers mostly
 * relaunch this activity for another question and finish the current one. Choice and condition
 * edits change the form's collections directly and rebuild the list adapters through LoadChoices
 * and LoadConditions.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Footprints.Android.Surveys.Adapters;
using Footprints.Android.Utils;
using Footprints.Android.Widgets;
using Footprints.Core;
using Footprints.Core.Services;
using Footprints.Core.Surveys;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Payload;
using Footprints.Payload.REST;
using QuestionType = Footprints.Payload.REST.QuestionType;
using QuestionTypeType = Footprints.Core.Surveys.QuestionType;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Footprints.Core.Offline;
using Splat;
using IntegerToStringTypeConverter = Footprints.Android.Utils.IntegerToStringTypeConverter;
using QuestionChoice = Footprints.Payload.QuestionChoice;

namespace Footprints.Android.Surveys
{
    [Activity(ScreenOrientation = ScreenOrientation.Landscape)]
	public class QuestionFormActivity : ReactiveUI.AndroidSupport.ReactiveActionBarActivity<QuestionFormViewModel>
	{
		/// <summary>
		/// Resolved from the Splat locator in the constructor and handed to the view model in
		/// OnCreate, together with _bankRegistry and _executor.
		/// </summary>
		private readonly Core.Surveys.SurveyRegistry _registry;
		private readonly QuestionBankRegistry _bankRegistry;
        private readonly PendingActionExecutor _executor;
		/// <summary>
		/// Not readonly because OnDestroy sets it to null, so later callbacks use the
		/// null-conditional operator on it.
		/// </summary>
		private Acr.UserDialogs.IUserDialogs _dialog;
		/// <summary>
		/// Used once in OnCreate to fetch the lookups that fill the type and category widgets.
		/// </summary>
		private readonly LookupService _lookupService;
		/// <summary>
		/// Filled from the lookup in OnCreate; the Types spinner is built from these names in the
		/// same order, so a spinner position is also an index into this collection.
		/// </summary>
		private IReadOnlyCollection<QuestionType> _questionTypes;
		/// <summary>
		/// Same index rule as _questionTypes: the indices returned by the Categories multi-select
		/// point into this collection.
		/// </summary>
		private IReadOnlyCollection<QuestionCategory> _questionCategories;
		/// <summary>
		/// Created in OnCreate after the view model; WireUpValidations adds its rules, and the
		/// click handlers call IsValid before running commands.
		/// </summary>
		private Validation _validation;

		/// <summary>
		/// Request codes passed to StartActivityForResult and compared in OnActivityResult to tell
		/// which screen returned a result.
		/// </summary>
		const int QUESTION_BANK_CODE = 1;
		const int SURVEY_QUESTIONS_CODE = 2;

		/// <summary>
		/// The services are resolved at construction, before OnCreate runs, so they are ready when
		/// the view model is built.
		/// </summary>
		public QuestionFormActivity() : base()
		{
			_registry = Splat.Locator.Current.GetService<Core.Surveys.SurveyRegistry>();
			_bankRegistry= Splat.Locator.Current.GetService<Core.Surveys.QuestionBankRegistry>();
			_dialog = Splat.Locator.Current.GetService<Acr.UserDialogs.IUserDialogs>();
			_lookupService = Splat.Locator.Current.GetService<LookupService>();
		    _executor = Splat.Locator.Current.GetService<PendingActionExecutor>();
		}

        /// <summary>
        /// This and the view properties below are filled by WireUpControls in OnCreate, which looks
        /// up each view by a resource id named like the property.
        /// </summary>
        public DrawerLayout Drawer { get; set; }

        public ListView LeftDrawer { get; set; }

		public TextView ParentQuestion { get; set; }

		public EditText Question { get; set; }

		public Button AddSubQuestion { get; set; }

		public EditText RangeMaximum { get; set; }

		public CheckBox IsConditional { get; set; }

		public TextView TxtChoices { get; set; }

		public ListView ChoiceList { get; set; }

		public Button AddChoice { get; set; }

		public TextView TxtConditions { get; set; }

		public ListView ConditionList { get; set; }

		public Button AddConditions { get; set; }

		public CheckBox IsSubQuestion { get; set; }

		public TextView TxtSubQuestions { get; set; }

		public ListView SubQuestionList { get; set; }

		public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

		public MultiSelectSpinner Categories { get; set; }

		public Spinner Types { get; set; }

		public ImageButton QuestionBank { get; set; }

		public ImageButton Previous { get; set; }

		public Button Save { get; set; }

		public ImageButton Next { get; set; }

		public Spinner Sections { get; set; }

		/// <summary>
		/// The order matters here: views are wired before any property is touched, the view model
		/// exists before bindings, and the lookups and sections load before RefreshDisplay selects
		/// values in their spinners.
		/// </summary>
		protected async override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.QuestionFormActivity);

			this.WireUpControls();

            // The Toolbar property is only set after WireUpControls, so it must come first.
            SetSupportActionBar(Toolbar);
			SupportActionBar.Title = GetString(Resource.String.Question);

            Window.SetSoftInputMode(SoftInput.AdjustResize);

		    // The up arrow is shown only when one of these screens launched this one;
		    // OnOptionsItemSelected answers Home by finishing.
		    if(Navigation.IsFrom(Intent, "SurveyListActivity", "PreviewSurveyActivity"))
		    {
		        SupportActionBar.SetDisplayHomeAsUpEnabled(true);
		        SupportActionBar.SetDisplayShowHomeEnabled(true);
		    }

			// The view model must exist before BindControls, because the bindings and collection
			// handlers attach to ViewModel.Form.
			ViewModel = new QuestionFormViewModel(_registry, _bankRegistry, _executor);
			_validation = new Validation(this);

			BindControls();

			// SurveyId and SurveyVersionId are required: new Guid throws on a null or badly
			// formatted string. The other three extras are optional and are checked for blanks
			// before being parsed.
			var surveyId = Intent.GetStringExtra("SurveyId");
			var surveyVersionId = Intent.GetStringExtra("SurveyVersionId");
			var parentQuestionId = Intent.GetStringExtra("ParentQuestionId");
			var id = Intent.GetStringExtra("QuestionId");
			var conditionId = Intent.GetStringExtra("ConditionId");
			ViewModel.Form.SurveyId = new Guid(surveyId);
			ViewModel.Form.SurveyVersionId = new Guid(surveyVersionId);
			// The move dialog is built once here, after the question list has been awaited, and is
			// handed to the drawer click handler.
			var MoveQuestionDialog = await GetMoveDialogAsync();

			LeftDrawer.Adapter = Navigations.CommonNavigationDrawer.QuestionFormAdapter(this, ViewModel);

			LeftDrawer.ItemClick += Navigations.CommonNavigationDrawer.QuestionFormClick(this, _dialog, "QuestionFormActivity", surveyId, surveyVersionId, MoveQuestionDialog, Drawer);

			var lookup = await _lookupService.GetLookupsAsync(false);
			ViewModel.SetLookup(lookup);

			_questionTypes = lookup.QuestionTypes.ToArray();
			// Spinner positions map into _questionTypes because the adapter below is built from
			// the same array in the same order.
			Types.ItemSelected += QuestionTypes_ItemSelected;
			Types.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, _questionTypes.Select(x => x.Name).ToArray());

			_questionCategories = lookup.QuestionCategories.ToArray();
			// Category names are given in _questionCategories order so that
			// GetSelectedQuestionCategories can map the selected indices back to categories.
			Categories.SetItems(_questionCategories.Select(x => x.Name).ToArray());

			// Sections must be loaded before the adapter is built from them and before
			// RefreshDisplay looks up the form's section index.
			await ViewModel.LoadSectionsAsync();
			Sections.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, ViewModel.Sections.Select(x => x.Name).ToArray());
			Sections.ItemSelected += Sections_ItemSelected;

			// Without a QuestionId the form stays blank, and saving it creates a new question.
			if (!string.IsNullOrWhiteSpace(id))
			{
				await ViewModel.LoadQuestionAsync(new Guid(id));
			}

			// ParentQuestionId is set before RefreshDisplay, which reads it to show the
			// sub-question state and load the parent.
			if(!string.IsNullOrWhiteSpace(parentQuestionId))
			{
				ViewModel.ParentQuestionId = new Guid(parentQuestionId);
			}

			if (!string.IsNullOrWhiteSpace(conditionId))
			{
				ViewModel.ConditionId = new Guid(conditionId);
			}

			// Runs only after every id is in place, so the title, buttons and selections reflect
			// the loaded question.
			await RefreshDisplay();

			WireUpValidations();

			// The multi-select spinner is not bound to the form, so the selected categories are
			// copied into the form before validation and saving.
			Save.Click += (src, ev) =>
			{
				UpdateSelectedCategories();
				if (_validation.IsValid())
					ViewModel.SaveQuestion.Execute(null).Subscribe();
			};

			Next.Click += (src, ev) =>
			{
				UpdateSelectedCategories();
                if (_validation.IsValid())
					ViewModel.SaveQuestionAndGoToNext.Execute(null).Subscribe();
			};

			// Moves back without saving: it opens the previous question in a new instance and
			// finishes this one. Nothing happens when there is no previous question.
			Previous.Click += async (src, ev) =>
			{
				var prevQuestion = await ViewModel.GetPreviousQuestionAsync();
				if (prevQuestion != null)
				{
					var intent = new Intent(this, typeof(QuestionFormActivity));
					intent.PutExtra("SurveyId", surveyId);
					intent.PutExtra("SurveyVersionId", surveyVersionId);
					intent.PutExtra("QuestionId", prevQuestion.Id.ToString());
					StartActivity(intent);
					this.Finish();
				}
			};

			// The actual navigation happens in the OnAddSubQuestion subscriber once the command
			// signals true.
			AddSubQuestion.Click += (src, ev) =>
			{
				UpdateSelectedCategories();
                if (_validation.IsValid())
					ViewModel.AddSubQuestion.Execute(null).Subscribe();
			};

			// The current category ids are passed as a string array so the bank screen can use
			// them; the chosen question returns through OnActivityResult under QUESTION_BANK_CODE.
			QuestionBank.Click += (src, ev) =>
			{
				UpdateSelectedCategories();
				var intent = new Intent(this, typeof(QuestionBankActivity));
				Navigation.SetFrom(intent, GetType().Name);
				intent.PutExtra("CategoryId", ViewModel.Form.QuestionCategoryIds.Select(x => x.ToString()).ToArray());
				StartActivityForResult(intent, QUESTION_BANK_CODE);
			};

			AddChoice.Click += AddChoice_Click;

			AddConditions.Click += AddConditions_Click;

			// Only true signals count. The handler picks one outcome: return to the preview
			// screen, reopen the parent question, or stay here and refresh.
			ViewModel.OnQuestionSaved.Where(x => x).Subscribe(async x =>
			{
			    if (Navigation.IsFrom(Intent, "PreviewSurveyActivity"))
			    {
                    var intent = new Intent(this, typeof(PreviewSurveyActivity));
                    intent.PutExtra("SurveyId", $"{surveyId}");
                    intent.PutExtra("SurveyVersionId", $"{surveyVersionId}");
                    SetResult(Result.Ok, intent);
			        Finish();
			    }
			    else if (ViewModel.ParentQuestionId != Guid.Empty)
			    {
                    var intent = new Intent(this, typeof(QuestionFormActivity));
                    intent.PutExtra("SurveyId", surveyId);
                    intent.PutExtra("SurveyVersionId", surveyVersionId);
                    intent.PutExtra("QuestionId", ViewModel.ParentQuestionId.ToString());
                    StartActivity(intent);
                    Finish();
                }
			    else
			    {
			        // Stays on the form and refreshes it, for example to update the question
			        // number and sub-question list after the first save.
			        await RefreshDisplay();
			        _dialog?.ShowSuccess("Saved", 1000);
			    }

			});

			// When there is no next question, the intent carries no QuestionId, so the new
			// instance opens a blank form for a new question.
			ViewModel.OnNext.Where(x => x).Subscribe(async x =>
					{
						var next = await ViewModel.GetNextQuestionAsync();
						var intent = new Intent(this, typeof(QuestionFormActivity));
						intent.PutExtra("SurveyId", surveyId);
						intent.PutExtra("SurveyVersionId", surveyVersionId);
						if (next != null)
						{
							intent.PutExtra("QuestionId", next.Id.ToString());
						}
						StartActivity(intent);
						Finish();
					});

			// Opens a blank form whose ParentQuestionId is the current form's id, so the new
			// question is saved as its sub-question.
			ViewModel.OnAddSubQuestion.Where(x => x).Subscribe(x =>
					{
						var intent = new Intent(this, typeof(QuestionFormActivity));
						intent.PutExtra("SurveyId", $"{surveyId}");
						intent.PutExtra("SurveyVersionId", $"{surveyVersionId}");
						intent.PutExtra("ParentQuestionId", ViewModel.Form.Id.ToString());
						StartActivity(intent);
						Finish();
					});
		}

		/// <summary>
		/// Maps the chosen spinner position back to the section in ViewModel.Sections, which built
		/// the adapter in the same order.
		/// </summary>
		private void Sections_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			var section = ViewModel.Sections.ElementAt(e.Position);
			if (section != null)
			{
				ViewModel.Form.SectionId = section.Id;
			}
			// An empty Guid is stored as null, so a section entry whose id is Guid.Empty means no
			// section.
			if (ViewModel.Form.SectionId == Guid.Empty)
				ViewModel.Form.SectionId = null;
		}
		public override bool OnCreateOptionsMenu(global::Android.Views.IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.menu_main, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		/// <summary>
		/// The menu item opens the navigation drawer, and Home closes this screen. In both cases
		/// the base handler's result is returned.
		/// </summary>
		public override bool OnOptionsItemSelected(global::Android.Views.IMenuItem item)
		{
			if(item.ItemId == Resource.Id.open_main_drawer)
			{
                Drawer.OpenDrawer(LeftDrawer);
            }
            else if(item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }

			return base.OnOptionsItemSelected(item);
		}

    protected override void OnDestroy()
    {
      // Hides any loading indicator and drops the dialog reference, so callbacks that fire later
      // skip their dialog calls.
      if (this._dialog != null)
      {
        this._dialog.HideLoading();
        this._dialog = null;
      }

      base.OnDestroy();
    }

    /// <summary>
    /// Rebuilds Form.QuestionCategoryIds from the multi-select. For example, selected indices 0 and
    /// 2 give the ids of the first and third lookup categories.
    /// </summary>
    private void UpdateSelectedCategories()
		{
			var categories = GetSelectedQuestionCategories();
			// Notifications are suppressed during the clear and refill so observers do not see an
			// empty list and then one change per id.
			using (ViewModel.Form.QuestionCategoryIds.SuppressChangeNotifications())
			{
				ViewModel.Form.QuestionCategoryIds.Clear();
				ViewModel.Form.QuestionCategoryIds.AddRange(categories.Select(x => x.Id));
			}
			// Sends a single reset notification after the batch so observers pick up the final
			// list once.
			ViewModel.Form.QuestionCategoryIds.Reset();
		}

		private void AddChoice_Click(object sender, EventArgs e)
		{
			SetupChoiceDialog().Show();
		}

		/// <summary>
		/// A null id builds an add-choice dialog, and an id builds an edit dialog filled from that
		/// choice. The caller must call Show.
		/// </summary>
		private Dialog SetupChoiceDialog(Guid? id = null)
		{
			// custom dialog
			Dialog dialog = new Dialog(this);
			if (id == null)
			{
				// A call to create a new choice //
				dialog.SetTitle(GetString(Resource.String.addChoice));
			}
			else
			{
				// A call to edit an existing choice //
				dialog.SetTitle(GetString(Resource.String.editChoice));
			}

			// Getting the attributes from the rendered dialog.
			dialog.SetContentView(Resource.Layout.dialogAddChoices);

			TextView txtChoice = dialog.FindViewById<TextView>(Resource.Id.txtChoice);

			// Check box to mark if additional input is required.
			CheckBox needAdditionalInput = dialog.FindViewById<CheckBox>(Resource.Id.needAdditionalInput);

			Button btnChoice = dialog.FindViewById<Button>(Resource.Id.btnChoice);

			QuestionChoice existChoice = null;

			if (id != null)
			{
				// Editing a current choice //
				btnChoice.Text = GetString(Resource.String.save);

				// Edit callers check first that this id exists in QuestionChoices, so existChoice
				// is not null here.
				existChoice = ViewModel.Form.QuestionChoices.FirstOrDefault(x => x.Id == id.Value);
				txtChoice.Text = existChoice.Text;
				needAdditionalInput.Checked = existChoice.NeedsAdditionalInput ?? false;
			}
			btnChoice.Click += (src2, ev2) =>
			{
				// Blank text is ignored and the dialog stays open.
				if (!string.IsNullOrWhiteSpace(txtChoice.Text))
				{
					// An edited choice is changed in place, which does not raise
					// CollectionChanged, so LoadChoices below is what shows the change.
					if (id != null && existChoice != null)
					{
						existChoice.Text = txtChoice.Text;
						existChoice.NeedsAdditionalInput = needAdditionalInput.Checked;
					}
					else
					{
						// A new choice is created from the text and appended. Adding it also
						// raises CollectionChanged, which reloads the list as well.
						var choice = new QuestionChoice(txtChoice.Text);
						choice.NeedsAdditionalInput = needAdditionalInput.Checked;
						ViewModel.Form.QuestionChoices.Add(choice);
					}
					dialog.Hide();

					LoadChoices();
				}
			};

			return dialog;
		}

		/// <summary>
		/// Builds the add-condition dialog. The controls depend on the question type: an operator
		/// spinner and number field for Number or Percent, checkboxes for MultiChoice, yes/no/n-a
		/// radios for Boolean, and one radio per choice otherwise.
		/// </summary>
		private void AddConditions_Click(object sender, EventArgs e)
		{
			// custom dialog
			var objDialogAddCondition = new Dialog(this);
			objDialogAddCondition.RequestWindowFeature(((int)WindowFeatures.NoTitle));
			objDialogAddCondition.SetContentView(Resource.Layout.dialogAddConditions);

			var txtName = objDialogAddCondition.FindViewById<EditText>(Resource.Id.txtName);
			var conditionOrConditionPathway = objDialogAddCondition.FindViewById<LinearLayout>(Resource.Id.conditionOrConditionPathway);
			var btnCondition = objDialogAddCondition.FindViewById<Button>(Resource.Id.btnCondition);

			// Both are created every time, but they are added to the layout and read only for
			// numerical types.
			var binaryOperator = new Spinner(this);
			var numericalValue = new EditText(this);

			var isNumerical = ViewModel.Form.QuestionTypeId == (int)QuestionTypeType.Number || ViewModel.Form.QuestionTypeId == (int)QuestionTypeType.Percent;
			var isMultiChoice = ViewModel.Form.QuestionTypeId == (int)QuestionTypeType.MultiChoice;

			if (isNumerical)
			{
				conditionOrConditionPathway.AddView(binaryOperator);
				numericalValue.InputType = global::Android.Text.InputTypes.ClassNumber;
				conditionOrConditionPathway.AddView(numericalValue);
				// The order of these names decides the operator: the click handler converts a
				// spinner position into a ConditionBinaryOperator by adding one.
				binaryOperator.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, GetBinaryOperatorNames());
			}

			// Child order matches the order in QuestionChoices, or the yes/no/n-a order for
			// Boolean, so a child index identifies the answer.
			var rbGroup = new RadioGroup(this)
			{
				Orientation = global::Android.Widget.Orientation.Vertical
			};

			if (isMultiChoice)
			{
				foreach (QuestionChoice choice in ViewModel.Form.QuestionChoices)
				{
					var checkbox = new CheckBox(this)
					{
						Text = choice.Text
					};
					rbGroup.AddView(checkbox);
				}
			}
			else if (ViewModel.Form.QuestionTypeId == (int)QuestionTypeType.Boolean)
			{
				// Index 0 is yes, 1 is no and 2 is n/a; the click handler reads these indices.
				var rbTrue = new RadioButton(this);
				rbTrue.Text = GetString(Resource.String.Yes);
				rbGroup.AddView(rbTrue);
				var rbFalse = new RadioButton(this);
				rbFalse.Text = GetString(Resource.String.No);
				rbGroup.AddView(rbFalse);
				var rbInvalid = new RadioButton(this);
				rbInvalid.Text = GetString(Resource.String.na);
				rbGroup.AddView(rbInvalid);
			}
			else
			{
				// create radio button
				foreach (QuestionChoice choice in ViewModel.Form.QuestionChoices)
				{
					var rb = new RadioButton(this);
					rb.Text = choice.Text;
					rbGroup.AddView(rb);
				}

			}

			conditionOrConditionPathway.AddView(rbGroup);

			btnCondition.Click += (src2, ev2) =>
				   {
					   // A value of -1 means nothing was picked. The multi-choice indices are
					   // collected in answers instead.
					   int answer = -1;
					   List<int> answers = new List<int>();
					   int binaryOperatorNumber = -1;
					   int numericalValueNumber = 0;
					   if (isNumerical)
					   {
						   binaryOperatorNumber = binaryOperator.SelectedItemPosition;
						   // Text that does not parse leaves the value at 0.
						   int.TryParse(numericalValue.Text, out numericalValueNumber);
					   }
					   // Radio groups stop at the first checked button. Multi-choice collects
					   // every checked index.
					   for (int i = 0; i < rbGroup.ChildCount; i++)
					   {
						   if (isMultiChoice)
						   {
							   var o = (CheckBox)rbGroup.GetChildAt(i);
							   if (o.Checked)
							   {
								   if (isMultiChoice)
								   {
									   answers.Add(i);
								   }
							   }
						   }
						   else
						   {
							   var o = (RadioButton)rbGroup.GetChildAt(i);
							   if (o.Checked)
							   {
								   answer = i;
								   break;
							   }
						   }
					   }

					   // A name is required, plus at least one selection. For numerical types the
					   // spinner position normally counts as a selection, so the radio group is
					   // not needed there.
					   if (!string.IsNullOrWhiteSpace(txtName.Text))
					   {
						   if (answer > -1 || answers.Any() || binaryOperatorNumber > -1)
						   {
							   if (isNumerical)
							   {
								   // Example: spinner position 0, the greater-than entry, becomes
								   // operator value 1, and position 5, not equal, becomes 6.
								   var chosenOperator = (Footprints.Payload.REST.ConditionBinaryOperator)(binaryOperatorNumber + 1);
								   var condition = new QuestionConditionalNavigation
								   {
									   Id = Guid.NewGuid(),
									   Name = txtName.Text,
									   NumericalValue = numericalValueNumber,
									   Operator = chosenOperator
								   };
								   ViewModel.Form.Conditions.Add(condition);
								   objDialogAddCondition.Hide();
								   LoadConditions();
							   }
							   else if (isMultiChoice)
							   {
								   // Each checked child index is mapped to the choice at the same
								   // position. For example, checked indices 0 and 2 give the ids
								   // of the first and third choices.
								   var ids = answers.Select(x => ViewModel.Form.QuestionChoices.ElementAt(x).Id).ToList();
								   var condition = new QuestionConditionalNavigation
								   {
									   Id = Guid.NewGuid(),
									   Name = txtName.Text,
									   Choices = ids
								   };
								   ViewModel.Form.Conditions.Add(condition);
								   objDialogAddCondition.Hide();
								   LoadConditions();
							   }
							   else if (ViewModel.Form.QuestionTypeId == (int)QuestionTypeType.Boolean)
							   {
								   var condition = new QuestionConditionalNavigation
								   {
									   Id = Guid.NewGuid(),
									   Name = txtName.Text,
								   };
								   // Picking n/a (index 2) leaves BooleanValue unset on the
								   // condition.
								   if (answer == 0) condition.BooleanValue = true;
								   else if (answer == 1) condition.BooleanValue = false;

								   ViewModel.Form.Conditions.Add(condition);
								   objDialogAddCondition.Hide();
								   LoadConditions();
							   }
							   else
							   {
								   // The index of the checked radio button selects the choice at
								   // the same position in QuestionChoices.
								   var selectedChoice = ViewModel.Form.QuestionChoices.ElementAt(answer);
								   var condition = new QuestionConditionalNavigation
								   {
									   Id = Guid.NewGuid(),
									   Name = txtName.Text,
									   ChoiceId = selectedChoice.Id
								   };
								   ViewModel.Form.Conditions.Add(condition);
								   objDialogAddCondition.Hide();
								   LoadConditions();
							   }
						   }
					   }
				   };
			objDialogAddCondition.Show();
		}

		/// <summary>
		/// Only results with Result.Ok are handled; cancelled returns change nothing.
		/// </summary>
		protected async override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			if (resultCode == Result.Ok)
			{
				if (requestCode == QUESTION_BANK_CODE)
				{
					var id = data.GetStringExtra("QuestionBankId");
					// The form is filled from the chosen bank question and saved right away when
					// the load reports success. The save outcome then flows through
					// OnQuestionSaved.
					var question = await ViewModel.LoadQuestionFromQuestionBankAsync(new Guid(id));
					if (question)
					{
						ViewModel.SaveQuestion.Execute(null).Subscribe();
					}
				}
				// Loads the returned question into the form and redraws the screen.
				if (requestCode == SURVEY_QUESTIONS_CODE)
				{
					var id = data.GetStringExtra("QuestionId");
					await ViewModel.LoadQuestionAsync(new Guid(id));
					await RefreshDisplay();
				}
			}
		}

		/// <summary>
		/// Brings every widget in line with the view model. It runs at startup, after a save that
		/// stays on this screen, and after a returned survey question.
		/// </summary>
		private async Task RefreshDisplay()
		{
			// sub questions //
			if (ViewModel.Question != null)
			{
				LoadSubQuestions();
				TxtSubQuestions.Visibility = ViewModel.Question.SubQuestions.Any() ? ViewStates.Visible : ViewStates.Gone;
				// yes or no conditional flow
				if (ViewModel.Question.ConditionalNavigations.Any())
				{
					// Only ever checks the box here; a question without navigations leaves the
					// current state alone.
					IsConditional.Checked = true;
				}
			}
			else
			{
				TxtSubQuestions.Visibility = ViewStates.Gone;
			}
			// back onto a main question screen
			if (ViewModel.ParentQuestionId != Guid.Empty)
			{
				IsSubQuestion.Visibility = ViewStates.Visible;
				IsSubQuestion.Checked = true;
				IsSubQuestion.Enabled = false;
				await ViewModel.LoadParentAsync(ViewModel.ParentQuestionId);
			}
			else
			{
				IsSubQuestion.Visibility = ViewStates.Gone;
			}

			// Sub-questions show the parent's text and hide previous/next, so the user returns
			// through the save flow.
			if (ViewModel.Parent != null)
			{
				// sub question
				ParentQuestion.Text = ViewModel.Parent.Content;
				Previous.Visibility = ViewStates.Gone;
				Next.Visibility = ViewStates.Gone;
			}
			else
			{
				ParentQuestion.Visibility = ViewStates.Gone;

				// Preview edits hide both arrows. Otherwise only Previous changes: it is hidden on
				// the first question.
				if (Navigation.IsFrom(Intent, "PreviewSurveyActivity"))
				{
					Previous.Visibility = ViewStates.Gone;
					Next.Visibility = ViewStates.Gone;
				} else
					Previous.Visibility = await ViewModel.IsFirstQuestionAsync() ? ViewStates.Gone : ViewStates.Visible;

			}

			SupportActionBar.Title = $"{GetString(Resource.String.Question)} {await ViewModel.GetQuestionNumberAsync()}";

			Categories.SetSelection(_questionCategories.Where(c => ViewModel.Form.QuestionCategoryIds.Contains(c.Id)).Select(c => c.Name).ToArray());

			// FindIndex returns -1 when the form's type is not in the lookup.
			Types.SetSelection(_questionTypes.ToList().FindIndex(c => c.Id == ViewModel.Form.QuestionTypeId));

			// The section spinner is moved only when the form has a section; otherwise it keeps
			// its current position.
			if (ViewModel.Form.SectionId != null)
			{
				Sections.SetSelection(ViewModel.Sections.FindIndex(c => c.Id == ViewModel.Form.SectionId));
			}
			LoadChoices();
			LoadConditions();
		}

		private void Conditions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			LoadConditions();
		}

		/// <summary>
		/// Each call builds a new adapter over a snapshot list, with handlers for removing, linking
		/// and listing questions, then sizes the list from the per-row dimension.
		/// </summary>
		private void LoadConditions()
		{
			var conditions = ViewModel.Form.Conditions.ToList();
			ConditionList.Adapter = new ConditionListAdapter(this, conditions, RemoveCondition_Click, AddQuestionToCondition_Click, ShowConditionQuestions_Click);
			float cellHeight = this.Resources.GetDimension(Resource.Dimension.conditionListItemHeight);
			ListViewUtils.SetListViewHeightBasedOnChildren(ConditionList, (int)cellHeight);
		}

		private void LoadSubQuestions()
		{
			// Row positions follow SubQuestions order, which SubQuestionList_ItemClick relies on.
			SubQuestionList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, ViewModel.Question.SubQuestions.Select(x => x.Content).ToArray());
			float cellHeight = this.Resources.GetDimension(Resource.Dimension.btn_simple_cell_height);
			ListViewUtils.SetListViewHeightBasedOnChildren(SubQuestionList, (int)cellHeight);
			// Called again on each refresh, so the handler is removed before it is added, to keep one.
			SubQuestionList.ItemClick -= SubQuestionList_ItemClick;
			SubQuestionList.ItemClick += SubQuestionList_ItemClick;
		}

		/// <summary>
		/// Other event argument types are ignored. Removing the condition also raises
		/// CollectionChanged, which reloads the list.
		/// </summary>
		private void RemoveCondition_Click(object sender, EventArgs e)
		{
			var args = e as ConditionEventArgs;
			if (args != null)
			{
				var condition = ViewModel.Form.Conditions.FirstOrDefault(c => c.Id == args.ConditionId);
				if (condition != null)
				{
					ViewModel.Form.Conditions.Remove(condition);
					LoadConditions();
				}
			}
		}

		/// <summary>
		/// The form is saved before linking, and the link dialog opens only when the save reports
		/// IsTrue. Notifications on Conditions are held back around the save and then reset.
		/// </summary>
		private async void AddQuestionToCondition_Click(object sender, EventArgs e)
		{
			var args = e as ConditionEventArgs;
			if (args != null)
			{
				var condition = ViewModel.Form.Conditions.FirstOrDefault(c => c.Id == args.ConditionId);
				ViewModel.Form.Conditions.SuppressChangeNotifications();
				var savedQuestion = await ViewModel.SaveAsync(null);
				ViewModel.Form.Conditions.Reset();
				if (savedQuestion.IsTrue)
				{
					var objDialogLinkQuestion = new Dialog(this);
					objDialogLinkQuestion.RequestWindowFeature(((int)WindowFeatures.NoTitle));
					objDialogLinkQuestion.SetContentView(Resource.Layout.dialogLinkQuestion);

					var questions = objDialogLinkQuestion.FindViewById<Spinner>(Resource.Id.questions);
					var linkQuestion = objDialogLinkQuestion.FindViewById<Button>(Resource.Id.linkQuestion);

					// The spinner is built from this list in the same order, so the selected
					// position indexes into it.
					var allQuestions = await ViewModel.GetAllSurveyQuestionsAsync();
					questions.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, allQuestions.Select(c => c.Content).ToArray());
					linkQuestion.Click += async (src2, ev2) =>
					{
						if (questions.SelectedItemPosition >= 0)
						{
							var selectedQuestion = allQuestions.ElementAt(questions.SelectedItemPosition);
							// The chosen question is linked to the condition by id. If linking
							// fails, the dialog stays open for another try.
							var linked = await ViewModel.AddQuestionToParentConditionAsync(selectedQuestion.Id, condition.Id);
							if (linked.IsTrue)
							{
								objDialogLinkQuestion.Hide();
							}
						}
					};
					objDialogLinkQuestion.Show();
				}
			}
		}

		/// <summary>
		/// Lists the questions linked to a condition. Removing one asks the view model to unlink
		/// it, then fetches the list again and rebuilds the adapter.
		/// </summary>
		private async void ShowConditionQuestions_Click(object sender, EventArgs e)
		{
			var args = e as ConditionEventArgs;
			if (args != null)
			{
				var condition = ViewModel.Form.Conditions.FirstOrDefault(c => c.Id == args.ConditionId);
				var objDialogconditionQuestions = new Dialog(this);
				objDialogconditionQuestions.RequestWindowFeature(((int)WindowFeatures.NoTitle));
				objDialogconditionQuestions.SetContentView(Resource.Layout.dialogConditionQuestions);

				var questions = objDialogconditionQuestions.FindViewById<ListView>(Resource.Id.questions);
				// Declared as null first so the lambda can pass itself to the new adapter it
				// builds after each removal.
				EventHandler removeQuestionFromCondition = null;
				removeQuestionFromCondition = async (src, ev) =>
				{
					var args2 = ev as ConditionQuestionEventArgs;
					if (args2 != null)
					{
						ViewModel.RemoveQuestionFromCondition(args2.ConditionId, args2.QuestionId);
						var conditionedQuestions = await ViewModel.GetConditionQuestionsAsync(args.ConditionId);
						questions.Adapter = new ConditionPathListAdapter(this, args.ConditionId, conditionedQuestions, removeQuestionFromCondition);
					}
				};
				var conditionQuestions = await ViewModel.GetConditionQuestionsAsync(args.ConditionId);
				questions.Adapter = new ConditionPathListAdapter(this, args.ConditionId, conditionQuestions, removeQuestionFromCondition);
				objDialogconditionQuestions.Show();
			}
		}
		/// <summary>
		/// Other event argument types are ignored. Removing the choice also raises
		/// CollectionChanged, which reloads the list.
		/// </summary>
		private void RemoveChoice_Click(object sender, EventArgs e)
		{
			var args = e as ChoiceEventArgs;
			if (args != null)
			{
				var choice = ViewModel.Form.QuestionChoices.FirstOrDefault(c => c.Id == args.ChoiceId);
				if (choice != null)
				{
					ViewModel.Form.QuestionChoices.Remove(choice);
					LoadChoices();
				}
			}
		}
		/// <summary>
		/// Opens the edit dialog for an existing choice. The dialog's save button reloads the list
		/// again after the change.
		/// </summary>
		private void EditChoice_Click(object sender, EventArgs e)
		{
			var args = e as ChoiceEventArgs;
			if (args != null)
			{
				var choice = ViewModel.Form.QuestionChoices.FirstOrDefault(c => c.Id == args.ChoiceId);
				if (choice != null)
				{
					var dialog = SetupChoiceDialog(args.ChoiceId);
					dialog.Show();
					LoadChoices();
				}
			}
		}
		private void QuestionChoices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			LoadChoices();
		}

		/// <summary>
		/// Each call builds a new adapter over a snapshot of QuestionChoices, wired to the remove
		/// and edit handlers, and sizes the list from the per-row dimension.
		/// </summary>
		private void LoadChoices()
		{
			var choices = ViewModel.Form.QuestionChoices.ToList();
			ChoiceList.Adapter = new ChoiceListAdapter(this, choices, RemoveChoice_Click, EditChoice_Click);
			float cellHeight = this.Resources.GetDimension(Resource.Dimension.choiceListItemHeight);
			ListViewUtils.SetListViewHeightBasedOnChildren(ChoiceList, (int)cellHeight);
		}

		/// <summary>
		/// Opens the clicked sub-question in a new instance without a ParentQuestionId extra, then
		/// finishes this one.
		/// </summary>
		private void SubQuestionList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			var question = ViewModel.Question.SubQuestions.ElementAt(e.Position);

			var intent = new Intent(this, typeof(QuestionFormActivity));
			intent.PutExtra("SurveyId", $"{ViewModel.Form.SurveyId}");
			intent.PutExtra("SurveyVersionId", $"{ViewModel.Form.SurveyVersionId}");
			intent.PutExtra("QuestionId", question.Id.ToString());
			StartActivity(intent);
			this.Finish();
		}

		/// <summary>
		/// The question text is required. RangeMaximum must be a whole number from 1 to 100 while
		/// it is visible: 0, 101 or blank fail, 100 passes, and a hidden field always passes.
		/// </summary>
		private void WireUpValidations()
		{
			_validation.AddRequiredValidation(Question, Resource.String.validationQuestion);
			Question.TextChanged += _validation.View_TextChanged;
			Question.FocusChange += _validation.View_FocusChange;

			Func<EditText, bool> IsRangeMinMaxValid = (a) =>
			{
				if (a.Visibility == ViewStates.Gone)
					return true;

				int x;
				if (!int.TryParse(a.Text, out x))
					return false;

				if (x > 0 && x <= 100)
				{
					return true;
				}
				return false;
			};

			_validation.AddValidation(RangeMaximum, IsRangeMinMaxValid, GetString(Resource.String.validationRange));
		}

		private IEnumerable<QuestionCategory> GetSelectedQuestionCategories()
		{
			// Returns the lookup categories whose positions are selected in the multi-select, in
			// the order the spinner reports them.
			return Categories.GetSelectedIndicies().Select(x => _questionCategories.ElementAt(x));
		}

		/// <summary>
		/// Setting QuestionTypeId triggers the WhenAnyValue subscriber in BindControls, which
		/// updates the visibility of the choice, condition and range widgets.
		/// </summary>
		private void QuestionTypes_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			var questionType = _questionTypes.ElementAt(e.Position);
			if (questionType != null)
			{
				ViewModel.Form.QuestionTypeId = questionType.Id;
			}
		}

		/// <summary>
		/// Builds the move dialog once, with the question list captured at build time. Move needs
		/// before or after plus a spinner choice, and the dialog stays open when the move result is
		/// null.
		/// </summary>
		private async Task<Dialog> GetMoveDialogAsync()
		{
			var moveQuestionDialog = new Dialog(this);
			moveQuestionDialog.SetTitle(GetString(Resource.String.move));
			moveQuestionDialog.SetContentView(Resource.Layout.dialogMoveQuestion);

			var before = moveQuestionDialog.FindViewById<RadioButton>(Resource.Id.before);
			var after = moveQuestionDialog.FindViewById<RadioButton>(Resource.Id.after);
			var spinnerQuestions = moveQuestionDialog.FindViewById<Spinner>(Resource.Id.questions);
			var btnMoveQuestion = moveQuestionDialog.FindViewById<Button>(Resource.Id.btnMoveQuestion);

			var allQuestions = await ViewModel.GetAllSurveyQuestionsAsync();
			spinnerQuestions.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, allQuestions.Select(c => c.Content).ToArray());

			btnMoveQuestion.Click += async (src2, ev2) =>
			{
				if (before.Checked || after.Checked)
				{
					if (spinnerQuestions.SelectedItemPosition >= 0)
					{
						var selectedQuestion = allQuestions.ElementAt(spinnerQuestions.SelectedItemPosition);
						if (before.Checked)
						{
							var moved = await ViewModel.MoveBeforeAsync(selectedQuestion.Id);
							if (moved != null)
							{
								moveQuestionDialog.Hide();
							}
						}
						else if (after.Checked)
						{
							var moved = await ViewModel.MoveAfterAsync(selectedQuestion.Id);
							if (moved != null)
							{
								moveQuestionDialog.Hide();
							}
						}
					}
				}
			};
			return moveQuestionDialog;
		}

		/// <summary>
		/// Builds an action sheet of next steps: question bank, new question, return to the parent
		/// question (shown only for sub-questions), finish to survey details, save to the survey
		/// list, and cancel.
		/// </summary>
		private Acr.UserDialogs.ActionSheetConfig ConfigureNextChoice(Guid surveyId, Guid surveyVersionId)
		{
			var config = new Acr.UserDialogs.ActionSheetConfig();

			config.SetCancel(GetString(Resource.String.dialogCancel), null);

			var optionQuestionBank = new Acr.UserDialogs.ActionSheetOption(
					this.Resources.GetString(Resource.String.addFromQuestionBank),
					() =>
					{
						_dialog?.Alert("create from question bank");
					}, null);
			config.Options.Add(optionQuestionBank);

			var optionNewQuestion = new Acr.UserDialogs.ActionSheetOption(
					this.Resources.GetString(Resource.String.addNew),
					() =>
					{
						var intent = new Intent(this, typeof(QuestionFormActivity));
						intent.PutExtra("SurveyId", $"{surveyId}");
						intent.PutExtra("SurveyVersionId", $"{surveyVersionId}");
						// The new form gets the current question's id as PreviousQuestionId, and
						// keeps the parent and condition context only when those ids are not
						// empty.
						intent.PutExtra("PreviousQuestionId", ViewModel.Form.Id.ToString());
						if (ViewModel.ParentQuestionId != Guid.Empty)
						{
							intent.PutExtra("ParentQuestionId", ViewModel.ParentQuestionId.ToString());
						}
						if (ViewModel.ConditionId != Guid.Empty)
						{
							intent.PutExtra("ConditionId", ViewModel.ConditionId.ToString());
						}
						StartActivity(intent);
						Finish();
					}, null);
			config.Options.Add(optionNewQuestion);
			if (ViewModel.ParentQuestionId != Guid.Empty)
			{
				var optionParentQuestion = new Acr.UserDialogs.ActionSheetOption(
				this.Resources.GetString(Resource.String.returnToMainQuestion),
				() =>
				{
					var intent = new Intent(this, typeof(QuestionFormActivity));
					intent.PutExtra("SurveyId", $"{surveyId}");
					intent.PutExtra("SurveyVersionId", $"{surveyVersionId}");
					intent.PutExtra("QuestionId", ViewModel.ParentQuestionId.ToString());
					StartActivity(intent);
					Finish();
				}, null);
				config.Options.Add(optionParentQuestion);

			}
			var optionToSurveyDetails = new Acr.UserDialogs.ActionSheetOption(
				this.Resources.GetString(Resource.String._finish),
				() =>
				{
					var intent = new Intent(this, typeof(SurveyDetailsActivity));
					intent.PutExtra("SurveyId", $"{surveyId}");
					intent.PutExtra("SurveyVersionId", $"{surveyVersionId}");
					StartActivity(intent);
					Finish();
				}, null);

			config.Options.Add(optionToSurveyDetails);

			var optionSaveToDataCollector = new Acr.UserDialogs.ActionSheetOption(
							this.Resources.GetString(Resource.String.saveToDataCollector),
							() =>
							{
								var intent = new Intent(this, typeof(SurveyListActivity));
								StartActivity(intent);
								Finish();
							}, null);

			config.Options.Add(optionSaveToDataCollector);

			var optionCancel = new Acr.UserDialogs.ActionSheetOption(
				this.Resources.GetString(Resource.String.cancel),
				() =>
				{
				}, null);

			config.Options.Add(optionCancel);
			return config;
		}

		/// <summary>
		/// Binds content two-way, and the range maximum through an integer/string converter. It
		/// also reloads the lists on collection changes and updates widget visibility whenever the
		/// question type changes.
		/// </summary>
		private void BindControls()
		{
			this.Bind(ViewModel, x => x.Form.Content, x => x.Question.Text);

			this.Bind(ViewModel, x => x.Form.RangeMaximum, x => x.RangeMaximum.Text, new IntegerToStringTypeConverter());

			ViewModel.Form.QuestionChoices.CollectionChanged += QuestionChoices_CollectionChanged;
			ViewModel.Form.Conditions.CollectionChanged += Conditions_CollectionChanged;
			ViewModel.WhenAnyValue(x => x.Form.QuestionTypeId).Subscribe(x =>
			{
				// Only MultiChoice and Select questions show the choice editor.
				if (x == (int)QuestionTypeType.MultiChoice || x == (int)QuestionTypeType.Select)
				{
					TxtChoices.Visibility = ViewStates.Visible;
					ChoiceList.Visibility = ViewStates.Visible;
					AddChoice.Visibility = ViewStates.Visible;
				}
				else
				{
					TxtChoices.Visibility = ViewStates.Gone;
					ChoiceList.Visibility = ViewStates.Gone;
					AddChoice.Visibility = ViewStates.Gone;
				}
				// These five types can carry conditional navigation. Any other type hides the
				// condition widgets and unchecks IsConditional.
				if (x == (int)QuestionTypeType.Boolean || x == (int)QuestionTypeType.Select || x == (int)QuestionTypeType.MultiChoice || x == (int)QuestionTypeType.Number || x == (int)QuestionTypeType.Percent)
				{
					IsConditional.Visibility = ViewStates.Visible;
				}
				else
				{
					IsConditional.Visibility = ViewStates.Gone;
					TxtConditions.Visibility = ViewStates.Gone;
					ConditionList.Visibility = ViewStates.Gone;
					AddConditions.Visibility = ViewStates.Gone;
					IsConditional.Checked = false;
				}
				// The range maximum field shows only for Range questions, and that visibility also
				// decides whether its validation applies.
				RangeMaximum.Visibility = (x == (int)QuestionTypeType.Range) ? ViewStates.Visible : ViewStates.Gone;
			});
			// The condition list and its add button show only while IsConditional is checked.
			IsConditional.CheckedChange += (src, ev) =>
			{
				if (ev.IsChecked)
				{
					TxtConditions.Visibility = ViewStates.Visible;
					ConditionList.Visibility = ViewStates.Visible;
					AddConditions.Visibility = ViewStates.Visible;
				}
				else
				{
					TxtConditions.Visibility = ViewStates.Gone;
					ConditionList.Visibility = ViewStates.Gone;
					AddConditions.Visibility = ViewStates.Gone;
				}
			};
		}

		/// <summary>
		/// The position of each name is one less than its ConditionBinaryOperator value, as used in
		/// AddConditions_Click.
		/// </summary>
		private string[] GetBinaryOperatorNames()
		{
			return new string[] {
				GetString(Resource.String.greaterThanConditionality),
				GetString(Resource.String.lessThanConditionality),
				GetString(Resource.String.greaterOREqualToConditionality),
				GetString(Resource.String.lessOREqualToConditionality),
				GetString(Resource.String.equalToConditionality),
				GetString(Resource.String.notEqualToConditionality)
			};
		}
	}
}
