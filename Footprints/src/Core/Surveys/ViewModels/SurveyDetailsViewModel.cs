/*
 * Backs a survey details screen whose commands act on the survey named by SurveyId and the version
 * named by VersionId, both set by the caller before the commands run. Delete removes the survey's
 * answers, removes it from every project that lists it, then deletes it, and reports through
 * OnDelete. Finalize and MarkAsDraft only queue a serialized PendingAction with the executor and
 * then signal OnFinalize or OnDraft. Edit, Test and Conduct only echo their parameter, so their
 * handling is left to subscribers.
 */
using System;
using ReactiveUI;
using System.Threading.Tasks;
using System.Reactive.Subjects;
using System.Linq;
using Footprints.Payload;
using System.Collections.Generic;
using Footprints.Core.Offline;
using Newtonsoft.Json;
using Footprints.Payload.REST;
using Footprints.Payload.REST.SurveyPayload;
using Footprints.Core.Projects;

namespace Footprints.Core.Surveys.ViewModels
{
	public class SurveyDetailsViewModel : ReactiveObject
	{
		/// <summary>
		/// These subjects back the public observables; only this class can push values into them.
		/// </summary>
		Subject<bool> _onDelete;
		Subject<bool> _onFinalize;
		Subject<bool> _onDraft;
		SurveyRegistry _surveyRegistry;
		AnswerRegistry _answerRegistry;
		ProjectRegistry _projectRegistry;

		public ReactiveCommand<object, Object> Edit { get; set; }
		public ReactiveCommand<object, Object> Delete { get; set; }
		public ReactiveCommand<object, Object> MarkAsDraft { get; set; }
		public ReactiveCommand<object, Object> Finalize { get; set; }
		public ReactiveCommand<object, Object> Test { get; set; }
		public ReactiveCommand<object, Object> Conduct{ get; set; }


		public IObservable<bool> OnDelete {
			get { return _onDelete; }
		}

		public IObservable<bool> OnFinalize {
			get { return _onFinalize; }
		}

		public IObservable<bool> OnDraft
		{
			get{ return _onDraft; }
		}

		public Guid SurveyId { get; set; }

		public Guid VersionId{ get; set; }

		public SurveyDetailsViewModel (
			SurveyRegistry surveyRegistry,	
			AnswerRegistry answerRegistry,
			ProjectRegistry projectRegistry,
			PendingActionExecutor executor,
			UserInfo currentUser) 
		{
			_surveyRegistry = surveyRegistry;
			_answerRegistry = answerRegistry;
			_projectRegistry = projectRegistry;

			_onDelete = new Subject<bool>();
			_onFinalize = new Subject<bool>();
			_onDraft = new Subject<bool>();
			Edit = ReactiveCommand.Create<object, object>(p => p);
			Delete = ReactiveCommand.Create<object, object>(p => p);
			MarkAsDraft = ReactiveCommand.Create<object, object>(p => p);
			Finalize = ReactiveCommand.Create<object, object>(p => p);
			Test = ReactiveCommand.Create<object, object>(p => p);
			Conduct= ReactiveCommand.Create<object, object>(p => p);

			// On success OnDelete emits true and then completes, so it emits nothing more after
			// that; on failure it emits false and stays open for another attempt.
			Delete.Subscribe(async x => {

				var answerDeletionResult = await DeleteSurveyAsync();
				if(answerDeletionResult.IsTrue)
				{
					_onDelete.OnNext(true);
					_onDelete.OnCompleted();
				}
				else
				{
					_onDelete.OnNext(false);
				}
				
			});

			Finalize.Subscribe(async x => 
				{
					var result = await _surveyRegistry.GetVersionAsync(VersionId);
					// If the version is not found, the command does nothing and OnFinalize does
					// not fire.
					if(!result.IsFound) return;

					var surveyManager = new SurveyManager(result.Item.Survey);
					var survey = surveyManager.CloneSurvey();
					// The survey's REST model is marked finalized and unlocked; the change travels
					// only as the JSON payload of the queued UpdateSurvey action.
					var model = survey.ToREST();
					model.IsFinalized = true;
					model.IsLocked = false;

					var finalization = new PendingAction
					{
						DateCreated = DateTime.UtcNow,
						Type = PendingActionType.UpdateSurvey,
						Payload = JsonConvert.SerializeObject(model)
					};

					await executor.AppendAsync(finalization, "");

					// OnFinalize signals that the action was queued, not that it has been carried
					// out.
					_onFinalize.OnNext(true);
				});
			MarkAsDraft.Subscribe (async x => 
				{
					var result = await _surveyRegistry.GetVersionAsync(VersionId);
					if(!result.IsFound) return;

					// The draft request carries the survey id taken from the looked-up version,
					// not VersionId.
					var model = new SetAsDraft
					{
						SurveyId = result.Item.Survey.Id,
						RequestMade = DateTime.UtcNow
					};

					var markAsDraft = new PendingAction
					{
						DateCreated = DateTime.UtcNow,
						Type = PendingActionType.MarkSurveyAsDraft,
						Payload = JsonConvert.SerializeObject(model)
					};

					await executor.AppendAsync(markAsDraft, "");
					_onDraft.OnNext(true);
				});
		}

		/// <summary>
		/// Runs in a fixed order: confirm the survey exists, delete its answers, remove it from
		/// projects, then delete the survey. A failed step returns its result unchanged and the
		/// later steps do not run; a thrown exception becomes a false result with the exception
		/// message. Steps that already finished are not undone.
		/// </summary>
		async Task<Result<None>> DeleteSurveyAsync()
		{
			try
			{
				//Survey is already deleted, do not proceed any further as you would have other things deleted
				var survey = await _surveyRegistry.GetGroupingAsync(SurveyId);
				if (!survey.IsFound) return Result<None>.False("Survey Not found");

				//Delete the answers that are associted to the survey
				var answerResult = await _answerRegistry.DeleteSurveyAnswersAsync (SurveyId);
				if (answerResult.IsFalse)
					return answerResult;

				//get all the projects
				var response = await _projectRegistry.GetCollectionAsync ();
				var projectsWithSurvey = new List<Project>( );

				//Loop thgrou all the projects and find the surveys with the mathcin survey ids
				foreach (var project in response.Projects) 
				{
					var temp = project.Surveys.ToList ();				
					// RemoveAll returns how many entries matched, so count shows whether this
					// project referenced the survey at all.
					var count = temp.RemoveAll (c => c.SurveyId == SurveyId);
					project.Surveys = temp;
					//If survey is found and removed, include it in the list of all projects that were updated
					if (count > 0) {
						projectsWithSurvey.Add (project);						
					}
				}

				// Only projects that changed are saved, and the save is skipped when none did.
				if (projectsWithSurvey.Any())
				{
					var update = await _projectRegistry.SaveOrUpdateAsync (projectsWithSurvey);
					if (update.IsFalse)
						return update;
				}


				//Finally delete them from the surveys
				var result = await _surveyRegistry.DeleteSurveyAsync (SurveyId);
				if (result.IsFalse)
					return result;

				return Result<None>.True (None.Instance);
			}catch(Exception e)
			{
				return  Result<None>.False(e.Message);
			}
		}
			
	}
}
