namespace Footprints.Core
{
    using System;

    /// <summary>
    /// A Result2 whose status carries nothing: only true or false, the value and the error.
    /// </summary>
    public class Result<T> : Result2<None, T>
    {
        public static Result<T> True(T val)
        {
            var res = new Result<T>();
            res.SetTrue(None.Instance, val);
            return res;
        }

        public new static Result<T> False()
        {
            var res = new Result<T>();
            res.SetFalse();
            return res;
        }

        public new static Result<T> False(Exception e)
        {
            var res = new Result<T>();
            res.SetFalse(e);
            return res;
        }

        public new static Result<T> False(string errorMsg)
        {
            var res = new Result<T>();
            res.SetFalse();
            res.Message = errorMsg;
            return res;
        }
    }
}
