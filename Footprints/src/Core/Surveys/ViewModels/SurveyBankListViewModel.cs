/*
 * Fills the survey bank list. Each run of Search queries the registry with the current
 * SurveyCategories, turns every version of every returned grouping into a summary row, and
 * replaces the contents of Surveys. OnSearchCompleted goes false when a search starts and true
 * once the list is refilled, so a view can watch it to know when results are ready.
 */
using System;
using System.Linq;
using ReactiveUI;
using System.Reactive.Linq;
using System.Collections.Generic;
using Footprints.Core.Services.ViewModel;
using Footprints.Payload;

namespace Footprints.Core.Surveys.ViewModels
{
	public class SurveyBankListViewModel : ReactiveObject
	{
		SurveyRegistry _registry;
		bool _searchCompleted;
		List<Guid> _categories;

		public ReactiveList<SurveySummaryViewModel> Surveys { get; set; }
		public List<Guid> SurveyCategories
		{
			get { return _categories; }
			set { this.RaiseAndSetIfChanged(ref _categories, value); }
		}

		public ReactiveCommand<object, Object> Search { get; set; }

		public bool OnSearchCompleted
		{
			get { return _searchCompleted; }
			set { this.RaiseAndSetIfChanged (ref _searchCompleted, value); }
		}

		public SurveyBankListViewModel (SurveyRegistry registry) 
		{
			// The command only echoes its parameter and the parameter is ignored; the subscription
			// below does the work.
			Search = ReactiveCommand.Create<object, object>(p => p);
			Surveys = new ReactiveList<SurveySummaryViewModel> ();
			SurveyCategories = new List<Guid> ();

			_registry = registry;
			Search.Subscribe (async x =>   
			{
				OnSearchCompleted = false;
				// The categories are copied to an array at call time, so changes to
				// SurveyCategories during the await do not affect this search.
				var all = await _registry.SearchGroupingAsync (SurveyCategories.ToArray ());

				using (Surveys.SuppressChangeNotifications ())
				{
					// Surveys is cleared and refilled inside the suppression scope, so no per-item
					// notifications are raised.
					Surveys.Clear ();
					// Each grouping adds one row per version, e.g. two groupings with 3 and 1
					// versions give 4 rows; a row's SurveyId holds the version id.
					Surveys.AddRange (all.Items
						.SelectMany (m => m.Versions)
						.Select(z => new SurveySummaryViewModel 
						{ 
							SurveyId = z.VersionId, 
							LastUpdated = z.LastSubmitted, 
							Name = z.SurveyName, 
							QuestionCount = z.QuestionsCount, 
							Objective = z.Objectives, 
							IsDraft = z.IsDraft 
						}));
					OnSearchCompleted = true;
				}

				// Reset is raised on the list so bound views rebuild once after the whole
				// batch is added.
				Surveys.Reset ();
			});
		}
	}
}
