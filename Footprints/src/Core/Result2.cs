/*
 * Outcome object that pairs a success flag with a status and value on success, or with an
 * exception and message on failure. The static True and False factories build results through
 * SetTrue and SetFalse. IsFalse is simply the inverse of IsTrue.
 */
namespace Footprints.Core
{
    using System;

    public class Result2<S, T>
    {
        private Exception _exceptionObject;

        public S Status { get; private set; }
        public T Value { get; private set; }

        /// <summary>
        /// On a failure with no stored exception, an ApplicationException is built from Message, or
        /// from default text, and kept, so later reads return the same object. On success with
        /// nothing stored, this returns null.
        /// </summary>
        public Exception ExceptionObject
        {
            get
            {
                if (_exceptionObject == null && IsFalse)
                    _exceptionObject = new ApplicationException(this.Message ?? "There is no exception message available");
                return _exceptionObject;
            }
            protected set { _exceptionObject = value; }
        }

        public Result2()
        {
        }

        public Result2(S status, T payload)
        {
            this.Status = status;
            this.Value = payload;
        }

        /// <summary>
        /// Stores the exception but leaves IsTrue at its default of false and Message null.
        /// </summary>
        public Result2(Exception e)
        {
            this.ExceptionObject = e;
        }

        public string Message { get; protected set; }

        public bool IsTrue { get; set; }

        public bool IsFalse
        {
            get
            {
                return !IsTrue;
            }
            set
            {
                IsTrue = !value;
            }
        }

        public void SetTrue(S status, T val)
        {
            IsTrue = true;
            this.Status = status;
            this.Value = val;
        }

        public void SetFalse()
        {
            IsTrue = false;
        }

        /// <summary>
        /// Message is copied from the exception, so e must not be null.
        /// </summary>
        public void SetFalse(Exception e)
        {
            IsTrue = false;
            this.ExceptionObject = e;
            this.Message = e.Message;
        }

        public static Result2<S, T> False()
        {
            var res = new Result2<S,T>();
            res.SetFalse();
            return res;
        }

        public static Result2<S,T> False(Exception e)
        {
            var res = new Result2<S,T>();
            res.SetFalse(e);
            return res;
        }

        public static Result2<S, T> False(string errorMsg)
        {
            var res = new Result2<S,T>();
            res.SetFalse();
            res.Message = errorMsg;
            return res;
        }

        public static Result2<S, T> True(S status, T val)
        {
            var res = new Result2<S, T>();
            res.SetTrue(status, val);
            return res;
        }
    }

}
