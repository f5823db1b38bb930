/*
 * Chart styles, pie or bar; Pie is 0, the default.
 */
namespace Footprints.Core.Surveys
{
    public enum ChartType
    {
        Pie,
        Bar
    }
}
