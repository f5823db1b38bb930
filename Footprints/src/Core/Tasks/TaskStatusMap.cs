/*
 * Turns a TaskStatusType into a TaskStatus with a numeric Id and a Name taken by nameof from the
 * enum member.
 */
using System;
using Footprints.Payload;

namespace Footprints.Core.Tasks
{
    public static class TaskStatusMap
    {
        public static TaskStatus Convert (TaskStatusType status)
        {
            switch (status) {
            case TaskStatusType.Active:
                return new TaskStatus { 
                    Id = 10,
                    Name = nameof (TaskStatusType.Active)
                };
            
            case TaskStatusType.Completed:
                return new TaskStatus { 
                    Id = 20,
                    Name = nameof (TaskStatusType.Completed)
                };
            
            case TaskStatusType.Delegated:
                return new TaskStatus { 
                    Id = 40,
                    Name = nameof (TaskStatusType.Delegated)
                };
            
            // Any other value falls back to Active with Id 10. An Active input and an unmatched
            // input therefore give identical results.
            default:
                return new TaskStatus { 
                    Id = 10,
                    Name =  nameof (TaskStatusType.Active)
                };
            }
        }
    }
}
