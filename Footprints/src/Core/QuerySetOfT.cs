/*
 * Result holder for queries that records, in its Type state, whether zero, one or many items were
 * found or an error occurred. The constructors and the Found, NotFound and Error methods set that
 * state, and Count and IsFound read it back. Derived sets expose Single or Multiple through their
 * own interfaces.
 */
namespace Footprints.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    // Simulates behavior of IEnumerable<T> and offers a number of helper methods common 
    // to most of the app queries
    public class QuerySet<T>
        where T:class
    {
        bool _isFound;
        T _single;
        protected IEnumerable<T> _multiple;
        Exception _ex;

        /// <summary>
        /// A non-null single takes precedence over multiple. With both null, the set starts as not
        /// found.
        /// </summary>
        public QuerySet(T single = null, IEnumerable<T> multiple = null)
        {
            if (single == null && multiple == null)
            {
                NotFound();
                return;
            }

            if (single != null)
            {
                Found(single);
                return;
            }

            Found(multiple);
        }

        /// <summary>
        /// Leaves no item and Type None, the same state NotFound sets.
        /// </summary>
        public QuerySet()
        {
            Type = QuerySetType.None;
        }

        public QuerySetType Type { get; private set; }

        public void NotFound()
        {
            Type = QuerySetType.None;
            _isFound = false;
        }

        public T Single
        {
            get { return _single; }
        }

        public IEnumerable<T> Multiple
        {
            get { return _multiple; }
        }

        public void Found(T single)
        {
            if (single == null)
            {
                NotFound();
                return;
            }
            Type = QuerySetType.Single;
            _single = single;
        }

        public void Found(IEnumerable<T> multiple)
        {
            if (multiple == null)
            {
                NotFound();
                return;
            }

            // Any() enumerates the sequence here and Count may enumerate it again, so a lazy query
            // can run more than once.
            if (!multiple.Any())
            {
                _multiple = multiple; // for paging, keep the result set even if nothing found in the page range
                NotFound();
                return;
            }

            Type = QuerySetType.Multiple;
            _multiple = multiple;
        }

        public Exception Exception
        {
            get { return _ex; }
        }

        /// <summary>
        /// Setting an error leaves Single and Multiple untouched and changes only Type, so Count
        /// drops to 0 and IsFound to false.
        /// </summary>
        public void Error(Exception ex)
        {
            _ex = ex;
            Type = QuerySetType.QueryError;
        }

        /// <summary>
        /// In the Multiple case, Count enumerates the stored sequence on every call.
        /// </summary>
        public int Count 
        { 
            get 
            {
                switch (Type)
                {
                    case QuerySetType.None:
                        return 0;
                    case QuerySetType.Single:
                        return 1;
                    case QuerySetType.Multiple:
                        return _multiple.Count();
                    default:
                        return 0;
                }
            }
        }

        public bool IsFound
        {
            get { return Type != QuerySetType.None && Type != QuerySetType.QueryError; }
        }

    }
}
