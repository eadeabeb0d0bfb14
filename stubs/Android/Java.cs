// Stand-in for Android's Java bridge types (not the real platform): Java.Lang, Java.Util, Java.IO
// and Android.Runtime, only what the MiniBridge app calls.
using System;

namespace Java.Lang
{
    /// <summary>Base of the platform's objects; Dispose does nothing on this device.</summary>
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence : Android.Runtime.IJavaObject
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? string.Empty;
        }

        public override string ToString() => _value;
    }

    public interface IRunnable : Android.Runtime.IJavaObject
    {
        void Run();
    }

    public sealed class Runnable : Object, IRunnable
    {
        private readonly Action _action;

        public Runnable(Action action)
        {
            _action = action;
        }

        public void Run() => _action?.Invoke();
    }
}

namespace Java.Util
{
    /// <summary>A language (and optional country). Hebrew keeps Java's legacy code "iw".</summary>
    public sealed class Locale : Java.Lang.Object
    {
        internal static readonly Locale DeviceDefault = new Locale("en");
        private static Locale _default = DeviceDefault;

        public Locale(string language) : this(language, string.Empty)
        {
        }

        public Locale(string language, string country)
        {
            var lang = (language ?? string.Empty).Trim().ToLowerInvariant();
            // Java maps the new ISO codes onto the old ones it has always used.
            if (lang == "he") lang = "iw";
            else if (lang == "yi") lang = "ji";
            else if (lang == "id") lang = "in";
            Language = lang;
            Country = (country ?? string.Empty).Trim().ToUpperInvariant();
        }

        public static Locale Default
        {
            get => _default;
            set => _default = value ?? DeviceDefault;
        }

        public string Language { get; }

        public string Country { get; }

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;

        public override bool Equals(object obj) => obj is Locale l && l.Language == Language && l.Country == Country;

        public override int GetHashCode() => ToString().GetHashCode();
    }
}

namespace Java.IO
{
    public sealed class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path ?? string.Empty;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public override string ToString() => Path;
    }
}

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    public static class Extensions
    {
        /// <summary>On this device every platform object already is its .NET type.</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
            => instance == null ? null : (TResult)(object)instance;
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
