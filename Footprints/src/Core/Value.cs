/*
 * Wraps a struct value in a reference type with a settable Val.
 */
namespace Footprints.Core
{
    public class Value<T>
        where T : struct
    {
        public T Val { get; set; }
        public Value(T val)
        {
            this.Val = val;
        }
    }

}
