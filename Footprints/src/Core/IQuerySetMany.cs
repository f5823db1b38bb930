/*
 * Result of a query for many items: count, found flag, items and any exception.
 */
using System.Collections.Generic;

namespace Footprints.Core
{
    public interface IQuerySetMany<T>
    {
        int Count { get; }
        bool IsFound { get; }
        IEnumerable<T> Items { get; }
        System.Exception Exception { get; }
    }
}
