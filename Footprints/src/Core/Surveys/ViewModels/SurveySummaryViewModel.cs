/*
 * One row in the survey list, holding a version's ids, name, question count, last-update time,
 * objective and draft flag. Every setter goes through RaiseAndSetIfChanged, so bound views are
 * notified only when a value actually differs from the stored one.
 */
using System;
using ReactiveUI;
using System.Reactive;

namespace Footprints.Core.Surveys.ViewModels {
	public class SurveySummaryViewModel : ReactiveObject {
		Guid _surveyId;
		public Guid SurveyId { 
			get { return _surveyId; } 
			set { this.RaiseAndSetIfChanged (ref _surveyId, value); }
		}

		Guid _versionId;
		public Guid VersionId { 
			get { return _versionId; } 
			set { this.RaiseAndSetIfChanged (ref _versionId, value); }
		}


		string _name;
		public string Name {
			get { return _name; }
			set { this.RaiseAndSetIfChanged (ref _name, value); }
		}

		int _questionCount;
		public int QuestionCount {
			get { return _questionCount; }
			set { this.RaiseAndSetIfChanged (ref _questionCount, value); }
		}

		DateTime _lastUpdated;
		public DateTime LastUpdated {
			get { return _lastUpdated;}
			set { this.RaiseAndSetIfChanged (ref _lastUpdated, value); }
		}

		/// <summary>
		/// SurveyListViewModel.LoadAsync never assigns this, so it stays null on rows built there.
		/// </summary>
		string _objective;
		public string Objective {
		    get { return _objective; }
		    set {  this.RaiseAndSetIfChanged (ref _objective, value);}
		}


		bool _isDraft;
		public bool IsDraft {
			get { return _isDraft; }
			set { this.RaiseAndSetIfChanged (ref _isDraft, value); }
		}

	}
}
