// Stand-in for Xamarin's Java bindings (Java.Lang, Java.IO) and Android.Runtime/Android.Util, over plain .NET.
using System;
using System.IO;
using Android.Runtime;

namespace Android.Runtime
{
    public interface IJavaObject { IntPtr Handle { get; } }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.ReturnValue | AttributeTargets.Parameter | AttributeTargets.Property)]
    public class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Util
{
    public interface IAttributeSet { string GetAttributeValue(string ns, string name); }

    public static class Log
    {
        /// <summary>
        /// Both methods return 0, unlike Android's Log, which returns the number of bytes written.
        /// </summary>
        public static int Debug(string tag, string msg) { System.Diagnostics.Debug.WriteLine(tag + ": " + msg); return 0; }
        public static int Error(string tag, string msg) { System.Diagnostics.Debug.WriteLine(tag + ": " + msg); return 0; }
    }
}

namespace Java.Lang
{
    public interface ICharSequence { }

    public class Object : IJavaObject, IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { }
        public IntPtr Handle { get; }
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
        public static explicit operator string(Object o) => o?.ToString();
        public static implicit operator Object(int value) => new Integer(value);
        public static explicit operator int(Object o) => ((Integer)o).IntValue();
    }

    public sealed class Integer : Object
    {
        readonly int _value;
        public Integer(int value) { _value = value; }
        public int IntValue() => _value;
    }

    public class Throwable : Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Error : Throwable { }

    public class OutOfMemoryError : Error { }

    public class Thread : Object
    {
        public interface IUncaughtExceptionHandler : IJavaObject, IDisposable
        {
            void UncaughtException(Thread thread, Throwable ex);
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }
        public File(File parent, string child) : this(parent.Path, child) { }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public string Parent => System.IO.Path.GetDirectoryName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public bool Delete()
        {
            // Only files are removed; a directory gives false, unlike Java's File.delete, which
            // also removes an empty directory.
            if (!System.IO.File.Exists(Path)) return false;
            System.IO.File.Delete(Path);
            return true;
        }
        public override string ToString() => Path;
    }

    public class InputStream : Java.Lang.Object
    {
        protected Stream Stream;
        public int Read(byte[] buffer)
        {
            int n = Stream.Read(buffer, 0, buffer.Length);
            return n == 0 ? -1 : n;
        }
        protected override void Dispose(bool disposing) { Stream?.Dispose(); }
    }

    public class FileInputStream : InputStream
    {
        public FileInputStream(File file) { Stream = System.IO.File.OpenRead(file.Path); }
    }

    public class OutputStream : Java.Lang.Object
    {
        protected Stream Stream;
        public void Write(byte[] buffer, int offset, int count) { Stream.Write(buffer, offset, count); }
    }

    public class ByteArrayOutputStream : OutputStream
    {
        public ByteArrayOutputStream() { Stream = new MemoryStream(); }
        public byte[] ToByteArray() => ((MemoryStream)Stream).ToArray();
    }
}
