using System;
using OxyPlot;
using OxyPlot.Series;

namespace Footprints.Core.Surveys
{
    /// <summary>
    /// Holds the chart data for one survey question.
    /// </summary>
    public class QuestionChartData
    {
        #region public properties

        //Question label
        public string Question { get; set; } 

        //Total responses.
        public int Responses { get; set; }
        
        //Array of response values.
        public int[] Values { get; set; }

        //Array of response labels.
        public string[] Labels { get; set; }

        //Array of hex color values (ex. #FFFFFF FOR WHITE) for each response.
        public string[] Colors { get; set; }

        //Chart type to be displayed
        public ChartType ChartType { get; set; }

        //Array contents valid if all indexed arrays have an equal amount of members
        private bool IsValid {

            get
            {
                // Values, Labels and Colors are indexed together, one entry per answer option, so
                // all three lengths must match. A null array here throws NullReferenceException
                // rather than returning false.
                return Values.Length == Labels.Length && Labels.Length == Colors.Length;
            }
        }

        #endregion

        #region constructor
        public QuestionChartData()
        {

        }
        #endregion
    }
}
