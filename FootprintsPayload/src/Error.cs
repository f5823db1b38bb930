/*
 * Records one error's message and stack trace, giving each new instance a fresh Guid and UTC
 * creation time.
 */
using System;
using Footprints.Payload.REST;

namespace Footprints.Payload
{
    public class Error
    {
        public Guid Id { get; set; }

        public string Message { get; set; }
    
        public string StackTrace { get; set; }

        public DateTime DateCreated { get; set; }

        public Error()
        {
            Id = Guid.NewGuid();
            DateCreated = DateTime.UtcNow;
        }

        /// <summary>
        /// Copies only message and stack trace; the id and creation time stay as they were.
        /// </summary>
        public void Update(Error other)
        {
            Message = other.Message;
            StackTrace = other.StackTrace;
        }
    }
}
