/*
 * Loads one survey version for display. The constructor starts Load, which fetches the version by
 * id and, if it is found, sets SurveyVersion and then OnSurveyLoaded. Load is async void, so the
 * constructor returns before the data arrives and a view should watch OnSurveyLoaded; if the
 * version is missing, neither property changes.
 */
using System;
using ReactiveUI;

namespace Footprints.Core.Surveys.ViewModels
{
	public class SurveyInfoViewModel : ReactiveObject
	{
		Payload.SurveyVersion _surveyVersion;
		SurveyRegistry _registry;
		Guid _surveyVersionId;
		bool _surveyCreated;
		bool _viewCreated;

		public Payload.SurveyVersion SurveyVersion
		{
			get { return _surveyVersion; }
			set { this.RaiseAndSetIfChanged(ref _surveyVersion, value); }
		}

		public bool OnSurveyLoaded
		{
			get { return _surveyCreated; }
			set { this.RaiseAndSetIfChanged(ref _surveyCreated, value); }
		}

		public bool OnViewCreated
		{
			get { return _viewCreated; }
			set { this.RaiseAndSetIfChanged(ref _viewCreated, value); }
		}

		public SurveyInfoViewModel(SurveyRegistry registry, Guid surveyVersionId)
		{
			_registry = registry;
			_surveyVersionId = surveyVersionId;

			Load();
		}

		async void Load()
		{
			var result = await _registry.GetVersionAsync(_surveyVersionId);
			if (result.IsFound)
			{
				SurveyVersion = result.Item;
				OnSurveyLoaded = true;
			}
		}
	}
}
