using System;

namespace Footprints.ChatServer.Client.Converters
{
    /// <summary>
    /// A message's local time as shown beside it: the time of day today, else the date too.
    /// </summary>
    public class TimestampConverter
    {
        public string Convert(DateTime timestamp)
        {
            return timestamp.Date == DateTime.Today
                ? timestamp.ToString("HH:mm")
                : timestamp.ToString("d MMM HH:mm");
        }
    }
}
