/*
 * Query set over at most one item that exposes Single as Item through IQuerySetOne; a null item
 * means not found.
 */
namespace Footprints.Core
{
    using System;

    public class QuerySetOne<T> : QuerySet<T>, IQuerySetOne<T>
        where T:class
    {
        public QuerySetOne()
        { }

        public QuerySetOne(T item) 
            : base(item)
        {}

        T IQuerySetOne<T>.Item { get { return Single; } }
    }
}
