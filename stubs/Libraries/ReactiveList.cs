// Replacement for ReactiveUI 6's ReactiveList<T> and its derived collections, which no served
// version of ReactiveUI holds: a list that reports its changes, with the members the app calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ReactiveUI
{
    public interface IReactiveDerivedList<T> : IReadOnlyList<T>, IDisposable
    {
        IObservable<T> ItemsAdded { get; }
        IObservable<T> ItemsRemoved { get; }
        IObservable<ItemChangedEventArgs<T>> ItemChanged { get; }
        IObservable<NotifyCollectionChangedEventArgs> Changed { get; }
    }

    public class ItemChangedEventArgs<T>
    {
        public T Sender { get; set; }
        public string PropertyName { get; set; }
    }

    public class ReactiveList<T> : Collection<T>, INotifyCollectionChanged
    {
        readonly Subject<ItemChangedEventArgs<T>> _itemChanged = new Subject<ItemChangedEventArgs<T>>();
        int _suppressed;
        bool _changeTracking;

        public ReactiveList()
        {
        }

        public ReactiveList(IEnumerable<T> items) : base(new List<T>(items ?? Enumerable.Empty<T>()))
        {
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IObservable<ItemChangedEventArgs<T>> ItemChanged => _itemChanged;

        /// <summary>When on, a property change of an item is reported through ItemChanged.</summary>
        public bool ChangeTrackingEnabled
        {
            get => _changeTracking;
            set
            {
                if (_changeTracking == value)
                    return;
                _changeTracking = value;
                foreach (var item in this)
                    Track(item, value);
            }
        }

        void Track(T item, bool on)
        {
            if (item is INotifyPropertyChanged npc)
            {
                if (on)
                    npc.PropertyChanged += OnItemPropertyChanged;
                else
                    npc.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _itemChanged.OnNext(new ItemChangedEventArgs<T> { Sender = (T)sender, PropertyName = e.PropertyName });
        }

        void Raise(NotifyCollectionChangedEventArgs e)
        {
            if (_suppressed > 0)
                return;
            CollectionChanged?.Invoke(this, e);
        }

        public IDisposable SuppressChangeNotifications()
        {
            _suppressed++;
            return Disposable.Create(() =>
            {
                if (--_suppressed == 0)
                    Reset();
            });
        }

        public void Reset()
        {
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                Add(item);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (_changeTracking)
                Track(item, true);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            if (_changeTracking)
                Track(item, false);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            if (_changeTracking)
            {
                Track(old, false);
                Track(item, true);
            }
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index));
        }

        protected override void ClearItems()
        {
            if (_changeTracking)
                foreach (var item in this)
                    Track(item, false);
            base.ClearItems();
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public static class ObservableCollectionMixin
    {
        /// <summary>A read-only view of the collection through the selector, rebuilt on each change.</summary>
        public static IReactiveDerivedList<TNew> CreateDerivedCollection<T, TNew>(this IEnumerable<T> source, Func<T, TNew> selector)
        {
            return new DerivedList<T, TNew>(source, selector);
        }

        class DerivedList<T, TNew> : IReactiveDerivedList<TNew>
        {
            readonly IEnumerable<T> _source;
            readonly Func<T, TNew> _selector;
            readonly Subject<TNew> _added = new Subject<TNew>();
            readonly Subject<TNew> _removed = new Subject<TNew>();
            readonly Subject<NotifyCollectionChangedEventArgs> _changed = new Subject<NotifyCollectionChangedEventArgs>();
            List<TNew> _items;

            public DerivedList(IEnumerable<T> source, Func<T, TNew> selector)
            {
                _source = source;
                _selector = selector;
                _items = source.Select(selector).ToList();
                if (source is INotifyCollectionChanged notifying)
                    notifying.CollectionChanged += OnSourceChanged;
            }

            void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                var old = _items;
                _items = _source.Select(_selector).ToList();
                // Except compares by Equals and drops repeats. A selector that builds a new object
                // per item therefore reports every item as removed and added again on each change,
                // and a repeated value is reported once. ReactiveUI's derived list reports only
                // the items a change touched, and with the change's own action rather than Reset.
                foreach (var item in old.Except(_items).ToList())
                    _removed.OnNext(item);
                foreach (var item in _items.Except(old).ToList())
                    _added.OnNext(item);
                _changed.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            public IObservable<TNew> ItemsAdded => _added;
            public IObservable<TNew> ItemsRemoved => _removed;
            /// <summary>
            /// Sender is a fresh result of the selector, not the element held in this list, and
            /// events come only while the source list's ChangeTrackingEnabled is on; in ReactiveUI
            /// a derived collection reports changes of its own items through its own tracking.
            /// </summary>
            public IObservable<ItemChangedEventArgs<TNew>> ItemChanged => _source is ReactiveList<T> list
                ? list.ItemChanged.Select(x => new ItemChangedEventArgs<TNew> { Sender = _selector(x.Sender), PropertyName = x.PropertyName })
                : Observable.Never<ItemChangedEventArgs<TNew>>();
            public IObservable<NotifyCollectionChangedEventArgs> Changed => _changed;

            public TNew this[int index] => _items[index];
            public int Count => _items.Count;
            public IEnumerator<TNew> GetEnumerator() => _items.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            public void Dispose()
            {
                if (_source is INotifyCollectionChanged notifying)
                    notifying.CollectionChanged -= OnSourceChanged;
            }
        }
    }
}
