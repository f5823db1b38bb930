namespace Footprints.Core
{
    using System;

    // This class is used as a result value that has no real value.
    // It is useful in cases when the return payload when a function returns successfully
    // even when the result value is not relevant we need a value we can check.
    public class None
    {
        /// <summary>
        /// Each read returns a new object, so compare by type, never by reference.
        /// </summary>
        public static None Instance
        {
            get { return new None(); }
        }

        /// <summary>
        /// Shortcuts for Result&lt;None&gt; when only success or failure matters.
        /// </summary>
        public static Result<None> True()
        {
            return Result<None>.True(None.Instance);
        }

        public static Result<None> False(Exception ex)
        {
            return Result<None>.False(ex);
        }
    }
}
