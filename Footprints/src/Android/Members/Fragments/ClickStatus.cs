/*
 * Two-state flag for whether something is clicked; Clicked is 0, the default.
 */
namespace Footprints.Android.Members.Fragments
{
    public enum ClickStatus
    {
        Clicked,
        Unclicked,
    }
}
