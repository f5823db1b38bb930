/*
 * Asynchronous yes/no checks; the setter variant also stores a typed value asynchronously.
 */
using System.Threading.Tasks;

namespace Footprints.Core
{
    public interface ICondition
    {
        Task<bool> Determine();
    }

    public interface IConditionWithSetter<T> : ICondition
    {
        Task Set(T value);
    }
}
