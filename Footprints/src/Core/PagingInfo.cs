/*
 * Holds the paging inputs and derives the page count from them.
 */
namespace Footprints.Core
{
    using System;

    public class PagingInfo
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public int TotalResults { get; set; }

        /// <summary>
        /// Ceiling division: 25 results at 10 per page gives 2 with remainder 5, so 3 pages. A page
        /// size of zero returns 1 instead of dividing by zero.
        /// </summary>
        public int TotalPages
        {
            get
            {
                var remainder = 0;

                if (PageSize == 0)
                    return 1;

                var res = Math.DivRem(TotalResults, PageSize, out remainder);

                if (remainder > 0)
                    res++;

                return res;
            }
        }

    }
}
