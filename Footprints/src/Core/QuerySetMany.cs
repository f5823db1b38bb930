/*
 * Query set over many items that exposes Multiple through IQuerySetMany. A null or empty sequence
 * yields a not-found set through the base constructor.
 */
namespace Footprints.Core
{
    using System.Collections.Generic;
    
    public class QuerySetMany<T> : QuerySet<T>, IQuerySetMany<T>
        where T : class
    {
        public QuerySetMany()
        {}

        public QuerySetMany(IEnumerable<T> items)
            : base(null, items)
        {}

        IEnumerable<T> IQuerySetMany<T>.Items { get { return Multiple; } }

        public QuerySetMany<T> Create(IEnumerable<T> items) 
        { 
            return new QuerySetMany<T>(items);
        }
    }

}
