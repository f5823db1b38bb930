/*
 * Many-item query result that also carries PagingInfo for the returned page.
 */
namespace Footprints.Core
{
    public interface IQuerySetPaging<T> : IQuerySetMany<T>
    {
        PagingInfo PagingInfo { get; }
    }
}
