/*
 * Task states with explicit values in steps of ten; none of them equals zero.
 */
namespace Footprints.Core.Tasks
{
    public enum TaskStatusType
    {
        Active = 10,
        Completed = 20,
        Cancelled = 30,
        Delegated = 40,
        Appointment = 50,
        Scheduled = 60
    }
}
