using ReactiveUI;

namespace Footprints.Core.Surveys.ViewModels
{
    /// <summary>
    /// The chart screen's view model; the chart itself comes in the intent as QuestionChartData.
    /// </summary>
    public class QuestionChartViewModel : ReactiveObject
    {
    }
}
