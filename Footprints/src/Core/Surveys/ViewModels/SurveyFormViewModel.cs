/*
 * Creates or edits a survey from the fields of a bindable form. SurveyFormViewModel holds a
 * SurveyViewModel as Form. LoadSurveyAsync fills Form from a stored version and keeps the loaded
 * Survey, and the Create command then either updates that version or saves a new one. Before
 * saving, Create adds the Demographic and General sections and the Sex, Age and Year of Birth
 * questions if they are missing, copies Form onto the survey, and, when the survey names a
 * project, records the saved version's meta on that project. OnSurveyCompleted reports the
 * outcome, and SearchLocations looks up location matches for the form.
 */
using System;
using ReactiveUI;
using System.Threading.Tasks;
using Footprints.Payload;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Linq;
using Realms;
using Footprints.Core.Services;
using Footprints.Core.Projects;
using Footprints.Payload.REST;
using Survey = Footprints.Payload.Survey;
using Section = Footprints.Payload.Section;
using Question = Footprints.Payload.Question;
using QuestionChoice = Footprints.Payload.QuestionChoice;

namespace Footprints.Core.Surveys.ViewModels
{
	public class SurveyFormViewModel : ReactiveObject
	{
		bool _surveyCreated;
		/// <summary>
		/// Holds the result of the last SearchLocations call; each search replaces it.
		/// </summary>
		public List<Footprints.Core.Services.ViewModel.Location> MatchedLocations;
		public SurveyViewModel Form { get; set; }
		public ReactiveCommand<object, Object> Create { get; set; }
		public Survey Survey { get; set; }

		SurveyRegistry _registry { get; set; }

		LocationService _locationService { get; set; }
		Realm _realm{ get; set; }

		public SurveyFormViewModel(
			SurveyRegistry registry, 
			ProjectRegistry projectRegistry, 
			LocationService locationService,
			Realm realm,
			UserInfo user)
		{
			_registry = registry;
			_locationService = locationService;
			_realm = realm;

			// The command only echoes its parameter and the parameter is ignored; the subscription
			// below does the work.
			Create = ReactiveCommand.Create<object, object>(p => p);
			Form = new SurveyViewModel ();

			Create.Subscribe(async x =>
				{
					var survey = new Survey(Form.Name);
					survey.CreatedByUserId = user.User.Id;

					// A loaded survey replaces the freshly built one, so the current user's id is
					// set as creator only on new surveys.
					if (Survey != null)
					{
						survey = Survey;
					}

					//Setting the required sections to the survey
					if ( !survey.Sections.Any(y => y.Name == "Demographic") )
					{
						// Sections are matched only by name, so Demographic goes first and General
						// second only when each is missing; a section that already exists keeps
						// its position.
						survey.InsertSection(0, GetDemographicSection( ));
					}

					if ( !survey.Sections.Any(y => y.Name == "General") )
					{
						survey.InsertSection(1, GetGeneralSection( ));
					}

					//Setting the required questions to the survey
					var questions = survey.Questions.ToList ();
					// Demographic is certain to exist by this point, so First cannot throw here;
					// the three fixed questions are attached to this section.
					var sectionId = 
						survey
						.Sections
						.First (y => y.Name == "Demographic")
						.Id;
					
					// Questions are matched by their exact content text. When all three are
					// missing, inserting at 0, 1 and 2 in this order puts them at the front, e.g.
					// questions A, B become Sex, Age, Year of Birth, A, B.
					if ( !survey.Questions.Any(y => y.Content == "Sex") )
					{
						questions.Insert (0, GetSexQuestion(sectionId));
					}

					if ( !survey.Questions.Any(y => y.Content == "Age") )
					{
						questions.Insert (1, GetAgeQuestion(sectionId));
					}

					if ( !survey.Questions.Any(y => y.Content == "Year of Birth") )
					{
						questions.Insert (2, GetYearOfBirthQuestion(sectionId));
					}
					// The questions are edited in a separate list, and that list is then assigned
					// back to the survey.
					survey.Questions = questions;
					
					// Form values overwrite these survey fields on every save, including for a
					// loaded survey.
					survey.Name = Form.Name;
					survey.DateFrom = Form.DateFrom;
					survey.DateTo  = Form.DateTo;
					survey.Locations = Form.Locations;
					survey.SurveyCategoryIds = Form.SurveyCategories;
					survey.TargetGroupIds = Form.TargetGroups;
					survey.Objective = Form.Objectives;
					survey.IsTemplate = Form.MakeTemplate;
					survey.TargetNumberOfInterviews = Form.NumberOfInterviews;
					survey.ProjectId = Form.ProjectId;
					survey.IsRequireConsent = Form.RequireConsent;
					survey.ConsentForm  = Form.ConsentForm;

					// The project is looked up before saving; if the id is set but not found, the
					// survey is still saved and no project is updated.
					Project project = null;
					if(survey.ProjectId.HasValue)
					{
						var projectResult = await projectRegistry.GetProjectAsync(survey.ProjectId.Value);
						if (projectResult.IsFound)
						{
							project = projectResult.Item;
						}
					}
								
					var result = Result<SurveyVersion>.False();
					if(Survey != null)
					{
						// Updating needs Form.VersionId, which LoadSurveyAsync sets together with
						// Survey.
						result = await registry.UpdateAsync(Form.VersionId.Value, survey, false);
					}
					else
					{
						result = await registry.SaveNewVersionAsync(survey);
					}
					
					
					if(result.IsTrue)
					{
						// After a save, Form and Survey point at the saved version, so the next
						// Create updates it instead of saving another new version.
						Form.Id = result.Value.Survey.Id;
						Form.VersionId = result.Value.VersionId;
						Survey = result.Value.Survey;
						
						if (project != null)
						{
							// The project's entry for this survey is added or refreshed from the
							// saved version's meta.
							project.AddOrUpdateSurvey(result.Value.Meta);
							var updateResult = await projectRegistry.SaveNewOrUpdateAsync(project);
							project = updateResult.Value;
						}
						
						// RaiseAndSetIfChanged notifies only on a change, so two successful saves
						// in a row raise one notification.
						OnSurveyCompleted = true;
					}
					else
					{
						OnSurveyCompleted = false;
					}
				});
		}

		public bool OnSurveyCompleted
		{
			get { return _surveyCreated; }
			set { this.RaiseAndSetIfChanged (ref _surveyCreated, value); }
		}

		/// <summary>
		/// If the version is not found, Survey and Form are left unchanged. Missing locations
		/// become an empty list, unset dates keep Form's current dates, and target groups are
		/// copied only when there is at least one.
		/// </summary>
		public async Task LoadSurveyAsync(Guid versionId)
		{
			var current = await _registry.GetVersionAsync (versionId);
			if (current.IsFound) 
			{
				Survey = current.Item.Survey;

				Form.Name = Survey.Name;
				Form.Id = Survey.Id;
				Form.VersionId = current.Item.VersionId;

				if(Survey.Locations != null)
				{
					Form.Locations = Survey.Locations.ToList();
				}
				else
				{
					Form.Locations = new List<Footprints.Payload.REST.Location>();
				}

				if (Survey.DateFrom.HasValue)
				{
					Form.DateFrom = Survey.DateFrom.Value;
				}

				if (Survey.DateTo.HasValue)
				{
					Form.DateTo = Survey.DateTo.Value;
				}

				if (Survey.TargetGroupIds.Any())
				{
					Form.TargetGroups = Survey.TargetGroupIds.ToArray ();
				}

				// A survey with no interview target shows 0.
				Form.NumberOfInterviews = Survey.TargetNumberOfInterviews ?? 0;
				Form.SurveyCategories = Survey.SurveyCategoryIds.ToList ();
				Form.Objectives = Survey.Objective;
				Form.MakeTemplate = Survey.IsTemplate;
				Form.ProjectId = Survey.ProjectId;
				Form.RequireConsent = Survey.IsRequireConsent;
				Form.ConsentForm = Survey.ConsentForm;
			}

		}

		Section GetDemographicSection()
		{
			return new Section ("Demographic");
		}

		Section GetGeneralSection()
		{
			return new Section ("General");
		}

		/// <summary>
		/// The choices are fixed, and QuestionNumber and NumberForDisplay match the insert position
		/// that Create uses for this question.
		/// </summary>
		Question GetSexQuestion(Guid sectionId)
		{
			var sex = new Question
			{
				Content = "Sex",
				SectionId = sectionId,
				QuestionTypeId = (int)QuestionType.SingleChoice,
				Choices = new QuestionChoice[]
				{
					new QuestionChoice("Male"),
					new QuestionChoice("Female"),
					new QuestionChoice("Trans-gender")
				},
				QuestionNumber = 1,
				NumberForDisplay = "1",
			};

			return sex;
		}

		Question GetAgeQuestion(Guid sectionId)
		{
			var age = new Question
			{
				Content = "Age",
				SectionId = sectionId,
				QuestionTypeId = (int)QuestionType.NumberOnly,
				QuestionNumber = 2,
				NumberForDisplay = "2",
			};

			return age;
		}

		Question GetYearOfBirthQuestion(Guid sectionId)
		{
			var age = new Question
			{
				Content = "Year of Birth",
				SectionId = sectionId,
				QuestionTypeId = (int)QuestionType.NumberOnly,
				QuestionNumber = 3,
				NumberForDisplay = "3",
			};

			return age;
		}



		/// <summary>
		/// Runs the location search against the realm and stores the result in MatchedLocations; a
		/// failed search gives an empty list instead of null.
		/// </summary>
		public List<global::Footprints.Core.Services.ViewModel.Location> SearchLocations(string text)
		{
			var result = _locationService.Search (_realm, text, 20);
			if (result.IsTrue) 
			{
				MatchedLocations = result.Value;
			}
			else 
			{
				MatchedLocations = new List<Services.ViewModel.Location> ();
			}

			return MatchedLocations;
		}
	}

	/// <summary>
	/// Bindable form state for one survey, where each property raises a notification only when its
	/// value changes. Collections start empty rather than null, while Id, VersionId and ProjectId
	/// stay null until a survey is loaded or saved.
	/// </summary>
	public class SurveyViewModel : ReactiveObject
	{
		Guid? _id;
		Guid? _versionId;
		string _name;
		List<Footprints.Payload.REST.Location> _locations = new List<Footprints.Payload.REST.Location>();
		System.DateTime _dateFrom;
		System.DateTime _dateTo;
		string[] _groups = new string[0];
		int _interviews;
		List<Guid> _categoryIds = new List<Guid> ();
		string _objectives;
		bool _makeTemplate;
		string _consentForm;
		bool _requireConsent;
		Guid? _projectId;

		public Guid? Id
		{
			get { return _id; }
			set { this.RaiseAndSetIfChanged(ref _id, value); }
		}

		public Guid? VersionId
		{
			get { return _versionId; }
			set { this.RaiseAndSetIfChanged(ref _versionId, value); }
		}

		public string Name
		{
			get { return _name; }
			set { this.RaiseAndSetIfChanged(ref _name, value); }
		}

		public List<Footprints.Payload.REST.Location> Locations
		{
			get { return _locations; }
			set { this.RaiseAndSetIfChanged(ref _locations, value); }
		}

		public DateTime DateFrom
		{
			get { return _dateFrom; }
			set { this.RaiseAndSetIfChanged(ref _dateFrom, value); }
		}

		public DateTime DateTo
		{
			get { return _dateTo; }
			set { this.RaiseAndSetIfChanged(ref _dateTo, value); }
		}

		public string[] TargetGroups
		{
			get { return _groups; }
			set { this.RaiseAndSetIfChanged(ref _groups, value); }
		}

		public int NumberOfInterviews
		{
			get { return _interviews; }
			set { this.RaiseAndSetIfChanged(ref _interviews, value); }
		}

		public List<Guid> SurveyCategories
		{
			get { return _categoryIds; }
			set { this.RaiseAndSetIfChanged(ref _categoryIds, value); }
		}

		public string Objectives
		{
			get { return _objectives; }
			set { this.RaiseAndSetIfChanged(ref _objectives, value); }
		}

		public bool MakeTemplate
		{
			get { return _makeTemplate; }
			set { this.RaiseAndSetIfChanged(ref _makeTemplate, value); }
		}

		public string ConsentForm
		{
			get { return _consentForm; }
			set { this.RaiseAndSetIfChanged(ref _consentForm, value); }
		}

		public bool RequireConsent
		{
			get { return _requireConsent; }
			set { this.RaiseAndSetIfChanged(ref _requireConsent, value); }
		}

		public Guid? ProjectId
		{
			get { return _projectId; }
			set { this.RaiseAndSetIfChanged(ref _projectId, value); }
		}
	}
}
