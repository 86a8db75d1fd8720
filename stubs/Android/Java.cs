// Stand-in for the Java types of the Android host (Mono.Android) that the app names: no JVM
// behind them, only what the app's code calls.
using System;

namespace Java.Lang
{
    public class Object
    {
    }

    /// <summary>A Java string handed to callbacks; equal to a .NET string of the same text.</summary>
    public class String : Object
    {
        readonly string value;

        public String(string value) { this.value = value; }

        public override string ToString() => value;
        public override bool Equals(object obj) => obj?.ToString() == value;
        public override int GetHashCode() => value.GetHashCode();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }

        public string AbsolutePath { get; }
        public File AbsoluteFile => this;

        public override string ToString() => AbsolutePath;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { Name = name; }

        public string Name { get; }
    }
}
