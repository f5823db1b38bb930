using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Akavache;
using Footprints.Core.Offline;
using Footprints.Payload;
using Footprints.Payload.REST;
using Newtonsoft.Json;
using ReactiveUI;


namespace Footprints.Core.Surveys.ViewModels
{
	/// <summary>
	///	This model allows a survey version to be shown to enumerator
	/// </summary>
	public class PreviewSurveyViewModel : ReactiveObject
	{
		private SurveyVersion _surveyVersion;
	

		/// <summary>
		/// Surveys registry to get all surveys and its versions
		/// </summary>
		protected SurveyRegistry _registry;

		

		public SurveyVersion SurveyVersion
	    {
	        get { return _surveyVersion; }
	        set { this.RaiseAndSetIfChanged(ref _surveyVersion, value); }
	    }

        /// <summary>
        /// Leaves _registry null, so GetVersionAsync throws on an instance built this way.
        /// </summary>
        public PreviewSurveyViewModel()
		{
		}

        /// <summary>
        /// Sets survey registry to get surveys and its versions
        /// </summary>
        /// <param name="registry"></param>
        public PreviewSurveyViewModel(SurveyRegistry registry)
		{
			_registry = registry;
			
        }

		/// <summary>
		/// Gets survey version by its id from the registry, recalculating question numbers when missing.
		/// </summary>
		/// <param name="surveyVersionId">GUID</param>
		/// <returns>
		/// <see cref="Task" />
		/// </returns>
		public async Task GetVersionAsync(Guid surveyVersionId)
        {
             var result = await _registry.GetVersionAsync(surveyVersionId);

		    if (result.IsFound)
		    {
		        //fix for NumberForDisplay changes
		        if (result.Item.Survey.Questions.Any(x => string.IsNullOrWhiteSpace(x.NumberForDisplay)))
		        {
		            //Recalculate survey to update the numbers and store it
                    SurveyManager mngr = new SurveyManager(result.Item.Survey);
                    // The clone is assigned back before saving, so both the stored version and the
                    // one shown carry the recalculated numbers.
                    result.Item.Survey = mngr.CloneSurvey();

                    await _registry.UpdateAsync(result.Item.VersionId, result.Item.Survey, false);                    
		        }

                // When the version is not found, SurveyVersion keeps its previous value.
                SurveyVersion = result.Item;
            }
        }
        
	}
}
