// Stand-in for the Java side of Xamarin.Android (Java.Lang, Java.IO, Java.Net, Java.Util, Java.Interop,
// Android.Runtime) and for Android's org.json. Objects get a unique Handle; JNIEnv keeps the fields
// written through it per object handle and field.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        static long nextHandle;
        public IntPtr Handle { get; private set; } = (IntPtr)System.Threading.Interlocked.Increment(ref nextHandle);
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { Handle = handle; }
        /// <summary>
        /// Disposing sets Handle to IntPtr.Zero, so code that keeps using the object afterwards
        /// sees a zero handle.
        /// </summary>
        public void Dispose() { Dispose(true); Handle = IntPtr.Zero; }
        protected virtual void Dispose(bool disposing) { }
    }

    public class Throwable : System.Exception { public Throwable(string message = null) : base(message) { } }
    public class Exception : Throwable { public Exception(string message = null) : base(message) { } }
    public class RuntimeException : Exception { public RuntimeException(string message = null) : base(message) { } }
    public class IllegalStateException : RuntimeException { public IllegalStateException(string message = null) : base(message) { } }
    public class Error : Throwable { }
    public class OutOfMemoryError : Error { }

    public interface IRunnable { void Run(); }

    public class Runnable : Object, IRunnable
    {
        readonly Action action;
        public Runnable(Action action) { this.action = action; }
        public void Run() => action();
    }

    /// <summary>Runs its runnable on a real background thread.</summary>
    public class Thread : Object
    {
        readonly IRunnable runnable;
        public Thread(IRunnable runnable) { this.runnable = runnable; }
        public void Start() => new System.Threading.Thread(runnable.Run) { IsBackground = true }.Start();
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception { public IOException(string message = null) : base(message) { } }
    public class FileNotFoundException : IOException { public FileNotFoundException(string message) : base(message) { } }
}

namespace Java.Net
{
    public class MalformedURLException : Java.IO.IOException { public MalformedURLException(string message) : base(message) { } }

    public class URL : Java.Lang.Object
    {
        readonly Uri uri;
        public URL(string spec)
        {
            // Only http, https, file and ftp are accepted here, and every rejection says "no
            // protocol". Java's URL also handles jar and mailto, and reports a scheme it has no
            // handler for as "unknown protocol".
            if (!Uri.TryCreate(spec, UriKind.Absolute, out uri) || !(uri.Scheme is "http" or "https" or "file" or "ftp"))
                throw new MalformedURLException("no protocol: " + spec);
        }
        public override string ToString() => uri.AbsoluteUri;
    }
}

namespace Java.Util
{
    public static class Arrays
    {
        /// <summary>Copies [from, to); positions past the end stay 0, as in Java.</summary>
        public static byte[] CopyOfRange(byte[] original, int from, int to)
        {
            var copy = new byte[to - from];
            // Java throws IllegalArgumentException when from is greater than to, and
            // ArrayIndexOutOfBoundsException when from is negative or past the end. Here those
            // cases fail with the .NET exception from the allocation or from Array.Copy instead.
            Array.Copy(original, from, copy, 0, Math.Min(to, original.Length) - from);
            return copy;
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute { }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class JNIEnv
    {
        static readonly Dictionary<string, IntPtr> ids = new Dictionary<string, IntPtr>();
        /// <summary>Values written by SetField, per (object handle, field id).</summary>
        public static readonly Dictionary<(IntPtr, IntPtr), int> Fields = new Dictionary<(IntPtr, IntPtr), int>();

        static IntPtr Id(string key)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(key, out var id)) ids[key] = id = (IntPtr)(ids.Count + 1);
                return id;
            }
        }

        public static IntPtr FindClass(Type type) => Id(type.FullName);
        /// <summary>
        /// Any name and signature get an id here, whereas the real lookup raises NoSuchFieldError
        /// for a field the class does not have.
        /// </summary>
        public static IntPtr GetFieldID(IntPtr jclass, string name, string signature) => Id($"{jclass}.{name}:{signature}");
        /// <summary>
        /// No Java object is touched: the value only lands in Fields, while the real call writes
        /// the field of the Java instance.
        /// </summary>
        public static void SetField(IntPtr jobject, IntPtr jfieldID, int val) { lock (Fields) Fields[(jobject, jfieldID)] = val; }
    }
}

namespace Org.Json
{
    public class JSONException : Java.Lang.Exception { public JSONException(string message) : base(message) { } }

    public class JSONObject : Java.Lang.Object
    {
        readonly JsonElement root;
        /// <summary>
        /// Invalid JSON raises System.Text.Json's JsonException here, not JSONException as in
        /// org.json. A root that is not an object is also accepted here, and then fails on the
        /// first lookup.
        /// </summary>
        public JSONObject(string json) { root = JsonDocument.Parse(json).RootElement; }

        public string GetString(string name)
        {
            if (!root.TryGetProperty(name, out var value)) throw new JSONException("No value for " + name);
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }
    }
}
