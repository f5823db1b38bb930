/*
 * Collects user-entered segment locations from submitted local survey answers and uploads them to
 * the server. LoadSurveyAnswers skips answer ids the server already holds. It keeps only submitted
 * answers with at least one segment location lacking an id, and fills SurveyAnswerLocations with
 * them. UploadSegments sends each entry and adds successful ids to UploadedInterviews, so a later
 * LoadSurveyAnswers(false) leaves them out without asking the server. Both methods check
 * connectivity first.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Footprints.Core.API;
using Footprints.Core.CrossPlatform.API;
using Footprints.Core.Surveys;
using Footprints.Payload;
using Footprints.Payload.REST;
using ReactiveUI;
using System.Linq;

namespace Footprints.Core.ViewModels
{
	public class SegmentsViewModel : ReactiveObject
	{
		private AnswerRegistry _registry;
		private Sensors _sensors;
		private UserInfo _currentUser;

		public ReactiveList<SurveyAnswerLocations> SurveyAnswerLocations { get; set; }
		/// <summary>
		/// Ids of answers the server already holds; replaced by LoadExistingFromServerAsync and
		/// appended to by UploadSegments.
		/// </summary>
		List<Guid> UploadedInterviews { get; set; }


		#region Observable event
		private readonly Subject<bool> _onNoConnection;
		public IObservable<bool> OnNoConnection { get { return _onNoConnection; } }

		private readonly Subject<bool> _onRefreshDone;
		public IObservable<bool> OnRefreshDone { get { return _onRefreshDone; } }
	
		private readonly Subject<string> _onRefreshMessage;
		public IObservable<string> OnRefreshMessage { get { return _onRefreshMessage; } }

		private readonly Subject<bool> _onUploadAllDone;
		public IObservable<bool> OnUploadAllDone { get { return _onUploadAllDone; } }

		private readonly Subject<string> _onUploadMessage;
		public IObservable<string> OnUploadMessage { get { return _onUploadMessage; } }
		#endregion

		public SegmentsViewModel(AnswerRegistry registry,  Sensors sensors,  UserInfo currentUser)
		{
			_registry = registry;
			_sensors = sensors;
			_currentUser = currentUser;

			SurveyAnswerLocations = new ReactiveList<SurveyAnswerLocations>();
			UploadedInterviews = new List<Guid>();

			_onNoConnection = new Subject<bool>();
			_onRefreshDone = new Subject<bool>();
			_onRefreshMessage = new Subject<string>();
			_onUploadAllDone = new Subject<bool>();
			_onUploadMessage = new Subject<string>();

		}

        /// <summary>
        /// Overwrites UploadedInterviews with the server's list for the current session, discarding
        /// ids added locally since the last fetch.
        /// </summary>
        public async Task LoadExistingFromServerAsync()
        {
			var locationAPI = new SegmentLocationAPI();
			UploadedInterviews = await locationAPI.GetExistingSurveyAnswersAsync(_currentUser.User.SessionId);
        }

		public async Task LoadSurveyAnswers(bool forceRefresh = true)
		{

			var connectivity = await _sensors.GetConnectivityAsync();

			if (!connectivity.Value.IsOK)
			{
				_onNoConnection.OnNext(true);
				return;
			}

			// With forceRefresh false, the ids already in memory are reused, so a reload after an
			// upload need not call the server.
			if (forceRefresh)
			{
				await LoadExistingFromServerAsync();
			}

			var answers = await _registry.GetAllAnswersAsync();

			// Where is lazy, so Contains runs against UploadedInterviews as the loop below
			// enumerates.
			var filteredAnswers = answers.Items.Where(x=>!UploadedInterviews.Contains(x.Id));

			var locationAnswers = new List<SurveyAnswerLocations>();
			foreach (var interview in filteredAnswers)
			{
				if (interview.IsSubmitted)
				{
					var record = new SurveyAnswerLocations();
					record.SurveyAnswerId = interview.Id;


					var segmentLocations = new List<SegmentLocation>();

							foreach (var answer in interview.Answers)
							{
								// Only answers whose QuestionTypeId is 14 are read for segment
								// locations.
								if (answer.QuestionTypeId == 14)
								{
									var segmentLocation = new SegmentLocation();
									segmentLocation.QuestionAnswerId = answer.Id;
                    
									var startLocation = answer.SegmentStartLocation?.GeoName;
									var endLocation = answer.SegmentEndLocation?.GeoName;

									// Only an end whose Id is null or zero is copied; an end with
									// a non-zero Id stays empty. For example, start Id 0 and end
									// Id 42 fill only StartLocation and StartCountryCode.
									if (startLocation != null && (startLocation.Id == null || startLocation.Id == 0))
									{
										segmentLocation.StartLocation = ((AbstractLocation)startLocation).Name;
										segmentLocation.StartCountryCode = startLocation.CountryCode;
									}
									if (endLocation != null && (endLocation.Id == null || endLocation.Id == 0))
									{
										segmentLocation.EndLocation = ((AbstractLocation)endLocation).Name;
										segmentLocation.EndCountryCode = endLocation.CountryCode;
									}

									// If both ends had a non-zero Id, both names are empty and the
									// segment is skipped.
									if (!String.IsNullOrEmpty(segmentLocation.StartLocation) || !String.IsNullOrEmpty(segmentLocation.EndLocation))
									{
										segmentLocations.Add(segmentLocation);
									}
								}
							}

					record.SegmentLocations = segmentLocations.ToArray();

					// Answers that yield no segment location are left out, so they are never
					// uploaded.
					if (record.SegmentLocations.Any())
					{
						locationAnswers.Add(record);
					}
				}
			}

			// Clear and AddRange run with notifications suppressed; the Reset afterwards raises
			// one reset notification, so bound views redraw once instead of per item.
			using (SurveyAnswerLocations.SuppressChangeNotifications())
			{
				SurveyAnswerLocations.Clear();
				SurveyAnswerLocations.AddRange(locationAnswers);
			}

			SurveyAnswerLocations.Reset();

			_onRefreshDone.OnNext(true);
		}

		/// <summary>
		/// Uploads each entry in SurveyAnswerLocations in turn and collects the messages of non-OK
		/// replies. If every reply is OK, OnUploadAllDone gets true; otherwise it gets false and
		/// OnUploadMessage gets the collected messages. Exceptions are not caught here, and
		/// uploaded entries stay in the list until the next load.
		/// </summary>
		public async Task UploadSegments()
		{
			var connectivity = await _sensors.GetConnectivityAsync();

			if (!connectivity.Value.IsOK)
			{
				_onNoConnection.OnNext(true);
				return;
			}

			var api = new SegmentLocationAPI();

			var error = "";
			foreach (var interview in SurveyAnswerLocations)
			{
				var reply = await api.UpdateSurveyAnswerLocationsAsync(interview, _currentUser.User.SessionId);

				if (reply.Status == Payload.REST.SurveyAnswerLocations.LocationsStatus.OK)
				{
					UploadedInterviews.Add(interview.SurveyAnswerId);
				}
				else
				{
					// Each message is followed by \n\r, so two failures A and B give "A\n\rB\n\r";
					// even an empty reply message makes error non-empty, so that reply still
					// counts as a failure.
					error += reply.Message + "\n\r";
				}
			}

			if (String.IsNullOrEmpty(error))
			{
				_onUploadAllDone.OnNext(true);
			}
			else
			{
				_onUploadAllDone.OnNext(false);
				_onUploadMessage.OnNext(error);
			}
		}
	}
}
