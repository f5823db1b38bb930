using System;

namespace Footprints.ChatServer.Client
{
    /// <summary>
    /// Runs an action on the UI thread.
    /// </summary>
    public interface IUIThreadDispacher
    {
        void Dispatch(Action action);
    }
}
