namespace Footprints.Payload.REST
{
    //Don't sort it always keep the list as see in frontend-admin
    public enum TaskStatusEnum
    {
        /// <summary>
        /// Explicit values spaced by 10 keep the stored numbers stable while the list order follows
        /// the admin screen.
        /// </summary>
        New = 10,
        Completed = 20,
        Cancelled = 30,
        Delegated = 40,
        Appointment = 50,
        Scheduled = 60
    }
}
