/*
 * Holds one page of items and the overall result count, and turns them into a paged query set when
 * given a page number and size.
 */
namespace Footprints.Core
{
    using System.Collections.Generic;
    using Realms;

    public class QueryResults<T>
    where T : class
    {
        public IReadOnlyCollection<T> Items { get; private set; }
        public int TotalResults { get; private set; }

        public QueryResults(IReadOnlyCollection<T> res, int totalResults)
        {
            this.Items = res;
            this.TotalResults = totalResults;
        }

        /// <summary>
        /// Page and size come only from the caller; this object does not keep them.
        /// </summary>
        public QuerySetPaging<T> GetPagingInfo(int page, int pageSize)
        {
            return new QuerySetPaging<T>(this.Items,
                                         currentPage: page,
                                         pageSize: pageSize,
                                         totalResults: TotalResults);
        }
    }

}
