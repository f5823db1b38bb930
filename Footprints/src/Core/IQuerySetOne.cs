/*
 * Result of a single-item query; out T makes the interface covariant in T.
 */
namespace Footprints.Core
{
    public interface IQuerySetOne<out T>
    {
        bool IsFound { get; }
        T Item { get; }
        System.Exception Exception { get; }
    }
}
