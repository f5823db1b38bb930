/*
 * Holds the pending actions in a ReactiveList and reports through subjects. LoadAsync replaces the
 * list from the registry, RefreshAsync wraps it and turns failures into messages, and
 * DeleteAllAsync clears the registry and announces it.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using Footprints.Core.Offline;

namespace Footprints.Core.ViewModels
{
    /// <summary>
    /// The queued pending actions, oldest first, as the registry holds them.
    /// </summary>
    public class ActionListViewModel : ReactiveObject
    {
        PendingActionRegistry _registry;
        /// <summary>
        /// Plain subjects keep no past values, so a subscriber added after an event misses it.
        /// </summary>
        Subject<bool> _onRefreshDone = new Subject<bool>();
        Subject<bool> _onDeleteAllDone = new Subject<bool>();
        Subject<string> _refreshMessage = new Subject<string>();

        /// <summary>
        /// The list object is created once in the constructor and only its contents change, so
        /// bindings to it stay valid.
        /// </summary>
        public ReactiveList<PendingAction> Actions { get; set; }
        public IObservable<bool> OnRefreshDone => _onRefreshDone;
        public IObservable<bool> OnDeleteAllDone => _onDeleteAllDone;
        public IObservable<string> OnRefreshMessage => _refreshMessage;

        public ActionListViewModel(PendingActionRegistry registry)
        {
            _registry = registry;
            Actions = new ReactiveList<PendingAction>();
        }

        public async Task LoadAsync()
        {
            var actions = await _registry.GetCollectionAsync();
            // Clearing happens only after the registry call succeeds, so a failed read leaves the
            // old contents in place.
            Actions.Clear();
            Actions.AddRange(actions);
        }

        public async Task RefreshAsync()
        {
            try
            {
                await LoadAsync();
                // Raised only when loading succeeds. A failure sends the exception's message
                // instead and is not rethrown.
                _onRefreshDone.OnNext(true);
            }
            catch (Exception ex)
            {
                _refreshMessage.OnNext(ex.Message);
            }
        }

        /// <summary>
        /// Exceptions are not caught here. Actions is not touched, so the list changes only with a
        /// later load.
        /// </summary>
        public async Task DeleteAllAsync()
        {
            await _registry.DeleteAllAsync();
            _onDeleteAllDone.OnNext(true);
        }
    }
}
