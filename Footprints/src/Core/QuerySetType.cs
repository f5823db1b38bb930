/*
 * Kind of query result: nothing, one item, many items, or an error.
 */
namespace Footprints.Core
{
    public enum QuerySetType
    {
        None,
        Single,
        Multiple,
        QueryError
    }
}
