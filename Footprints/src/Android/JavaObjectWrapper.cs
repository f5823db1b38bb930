/*
 * Wraps any .NET value in a Java object, so it can be passed where Android requires a
 * Java.Lang.Object.
 */
using System;
using Java.Lang;

namespace Footprints.Android
{
    public class JavaObjectWrapper<T> : Java.Lang.Object
    {
        public JavaObjectWrapper(T value)
        {
            this.Value = value;
        }

        public T Value { get; set; }
    }
}
