/*
 * Holds the survey summaries shown in a list and the command that refreshes them from the server.
 * A refresh checks connectivity and fetches either one project's surveys or the current user's. It
 * saves them through SurveyRegistry and attaches the returned version metadata to matching
 * projects in ProjectRegistry. It then rebuilds the list with LoadAsync. Outcomes reach the UI
 * through four subjects, not through exceptions. ProjectId is set only by LoadAsync, so a refresh
 * targets a project only after LoadAsync was called with one.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Plugin.Connectivity.Abstractions;
using ReactiveUI;
using Akavache;
using System.IO;
using Footprints.Payload;
using Footprints.Core.Projects;
using System.Reactive.Subjects;

namespace Footprints.Core.Surveys.ViewModels {
	public class SurveyListViewModel : ReactiveObject {
		SurveyRegistry _registry;

		public ReactiveList<SurveySummaryViewModel> Surveys { get; set; }

		public ReactiveCommand<object, object> ClickSurveyItem{ get; set; }
		public ReactiveCommand<object, object> NewSurvey{ get; set; }
		public ReactiveCommand<object, Unit> RefreshSurveysAsync { get; set; }


		/// <summary>
		/// Signals that a refresh found no connection; no survey request is made in that case.
		/// </summary>
		Subject<bool> _onNoConnection = new Subject<bool> ();
		public IObservable<bool> OnNoConnection { get { return _onNoConnection; } }

		Subject<bool> _onRefreshDone = new Subject<bool> ();
		public IObservable<bool> OnRefreshDone { get { return _onRefreshDone; } }

		Subject<string> _onRefreshMessage = new Subject<string> ();
		public IObservable<string> OnRefreshMessage { get { return _onRefreshMessage; } }

		Subject<bool> _onUnauthorized = new Subject<bool> ();
		public IObservable<bool> OnUnAuthorized { get { return _onUnauthorized; } }

		/// <summary>
		/// Project filter last passed to LoadAsync; null means the current user's surveys.
		/// </summary>
		Guid? ProjectId { get; set; }


		public SurveyListViewModel (SurveyRegistry registry, ProjectRegistry projectRegistry, Sensors sensors, UserInfo currentUser) {
			ClickSurveyItem = ReactiveCommand.Create<object, object>(p => p);
			NewSurvey = ReactiveCommand.Create<object, object>(p => p);
			Surveys = new ReactiveList<SurveySummaryViewModel> ();

			var surveyAPI = new Footprints.Core.API.SurveyAPI ();

			// The task does not fault: failures are reported through the subjects and it still
			// returns Unit.Default.
			RefreshSurveysAsync = ReactiveCommand.CreateFromTask<object, Unit>(async x => {
				try {
					var conn = await sensors.GetConnectivityAsync();
					if(!conn.Value.IsOK) {
						_onNoConnection.OnNext(true);
						return Unit.Default;
					}
	                Footprints.Payload.REST.SurveyPayload.ListReply result;
	                if(ProjectId.HasValue) {
	                    result = await surveyAPI.GetProjectSurveysAsync(currentUser.User.SessionId, ProjectId.Value);
	                }
	                else if(currentUser?.User != null) {
	                    result = await surveyAPI.GetUserSurveysAsync (currentUser.User.SessionId, currentUser.User.Id);
	                }
	                else {
	                    // With no project and no logged-in user it returns without firing any
	                    // subject.
	                    return Unit.Default;
	                }
					// A null reply sends false on OnRefreshDone together with a generic message.
					if(result == null) {
						_onRefreshDone.OnNext(false);
						_onRefreshMessage.OnNext("Unknown error occurred, Please try again later.");
						return Unit.Default;
					}
	                if(result.Status == Footprints.Payload.REST.SurveyPayload.ListSurveyResult.Ok && result.Surveys != null) {
						var surveyList = new List<Survey>();
						// The project collection is loaded first so version metadata can be
						// attached to these same objects and saved back in one call.
						var projects = await projectRegistry.GetCollectionAsync();

						foreach(var i in result.Surveys) {
							var item = new Survey();
							item.IsOutDated = false;
							item.Update(i);
						    surveyList.Add(item);
						}
	                    Result<List<SurveyVersionMeta>> m = await registry.UpdateMultipleSurveys(surveyList);
						// If the registry update fails, projects are left unchanged, but the list
						// is still reloaded from the registry.
						if (m.IsTrue) {
							foreach (var meta in m.Value)
							{
								if(meta.ProjectId.HasValue)
								{
									// Metadata whose project is not in the local collection is
									// skipped.
									var p = projects.Projects.FirstOrDefault(z => z.Id == meta.ProjectId);
									if (p != null)
									{
										p.AddOrUpdateSurvey(meta);
									}
								}							
							}
							await projectRegistry.SaveOrUpdateAsync(projects.Projects);

						}
	                    
	                    // Reloading with the current ProjectId keeps the list filtered the same
	                    // way after refresh.
	                    if(ProjectId.HasValue)
	                        await LoadAsync(ProjectId.Value);
	                    else
	                        await LoadAsync();

		    			_onRefreshDone.OnNext(true);
						return Unit.Default;
	                }
	                else {
						// A non-Ok status or a null survey list sends the server's message but
						// does not fire OnRefreshDone.
						_onRefreshMessage.OnNext(result.Message);
						return Unit.Default;
	                }
				} catch(UnauthorizedAccessException e) {
					_onRefreshMessage.OnNext(e.Message);
					_onUnauthorized.OnNext(true);
				} catch(Exception ex) {
					_onRefreshMessage.OnNext(ex?.Message);
				}

				return Unit.Default;
			});


			_registry = registry;
		}

		/// <summary>
		/// Flattens every version of every survey grouping into one row each. Guid.Empty is treated
		/// like null here and applies no filter, but it is still stored in ProjectId, so a later
		/// refresh asks for that project's surveys.
		/// </summary>
		public async Task LoadAsync(Guid? projectId = null) {
			var surveyRegistry = await _registry.GetRegistryAsync();
			ProjectId = projectId;
			var groupings = surveyRegistry.Versions;
			// Suppressing notifications during Clear and AddRange, then calling Reset, gives bound
			// views one reset instead of one event per row.
			using (Surveys.SuppressChangeNotifications ()){
				var versions = groupings.SelectMany(m => m.Versions);
				if (projectId.HasValue && projectId.Value != Guid.Empty) {
					versions = versions.Where (c => c.ProjectId == projectId);
				}
				Surveys.Clear ();
				// LastUpdated comes from LastSubmitted, and Objective is left unset.
				Surveys.AddRange (versions.Select( (x) => new SurveySummaryViewModel { SurveyId = x.SurveyId, VersionId = x.VersionId, LastUpdated = x.LastSubmitted, Name = x.SurveyName, QuestionCount = x.QuestionsCount, IsDraft = x.IsDraft}));
			}
			Surveys.Reset ();
		}
	}
}
