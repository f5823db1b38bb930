/*
 * Multiple-item query set that also carries a PagingInfo built from the constructor's page number,
 * page size and total.
 */
namespace Footprints.Core
{
    using System.Collections.Generic;

    public class QuerySetPaging<T> : QuerySetMany<T>, IQuerySetPaging<T>
     where T : class
    {
        public PagingInfo PagingInfo { get; set; }

        /// <summary>
        /// This constructor leaves PagingInfo null until it is assigned.
        /// </summary>
        public QuerySetPaging() 
            : base()
        {
        }

        public QuerySetPaging(IEnumerable<T> items, int currentPage, int pageSize, int totalResults) 
            : base(items)
        {
            this.PagingInfo = new PagingInfo
            {
                CurrentPage = currentPage,
                PageSize = pageSize,
                TotalResults = totalResults,
            };
        }
        
    }

}
