/*
 * Factory shortcuts that build single, multiple or paged query results. Paging copies the sequence
 * into an array so it is enumerated once, and passes the total count through as given.
 */
namespace Footprints.Core
{
    using System.Collections.Generic;
    using System.Linq;

    public static class QuerySet
    {
        public static QuerySetOne<T> One<T>(T item)
            where T : class
        {
            return new QuerySetOne<T>(item);
        }

        public static QuerySetMany<T> Many<T>(IEnumerable<T> items)
            where T : class
        {
            return new QuerySetMany<T>(items);
        }

        public static QueryResults<T> Paging<T>(IEnumerable<T> results, int total)
            where T : class
        {
            return new QueryResults<T>(results.ToArray(), total);
        }
    }

}
