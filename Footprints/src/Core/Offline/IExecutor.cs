/*
 * Contract for running one pending offline action under a session id, returning an ExecutionResult
 * wrapped in Result; Type and Message are settable.
 */
using Footprints.Core.Offline;
using System;
using System.Threading.Tasks;

namespace Footprints.Core.Offline
{
    public interface IExecutor
    {
        PendingActionType Type { get; set; }
        ExecutionMessage Message { get; set; }

        Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId);
    }
}
