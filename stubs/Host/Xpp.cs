// Stand-in for the ERP host's X++ runtime (Microsoft.Dynamics.Ax.Xpp and the trace, session-context
// and URL helper namespaces). The host is not rebuilt: this gives the members that the project's
// compiled X++ calls their X++ meaning on in-memory data, and keeps the rest (traces, publisher
// scope, try levels, retry counts, interop permission) as plain no-ops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dynamics.AX.Application;

namespace Microsoft.Dynamics.Ax.Xpp
{
    public enum CompilerElementType { @Class = 0, Form = 1 }
    public enum XppEventHandlerCalledWhen { Pre = 0, Post = 1 }
    public enum BinOp { LogicalAnd = 13, Equal = 18 }
    public enum Types { String = 0, Container = 7 }
    public enum InfologLevel { Info = 0, Warning = 1, Error = 3 }

    [AttributeUsage(AttributeTargets.Class)]
    public class CompilerTypeAttribute : Attribute { public CompilerTypeAttribute(CompilerElementType type) { } }
    [AttributeUsage(AttributeTargets.Method)]
    public class OptionalParameterGeneratedMethodAttribute : Attribute { }

    public delegate void XppPrePostDelegate(XppPrePostArgs args);

    public class XppObjectBase
    {
        public virtual int handle() { return 0; }
        public object VerifyKernelClass() { return this; }
    }

    public class XppPrePostArgs
    {
        private readonly Dictionary<string, object> args = new Dictionary<string, object>();
        public XppPrePostArgs(object caller) { }
        public void addArg(string name, object value) { args[name] = value; }
        public object getArg(string name) { return args.TryGetValue(name, out object value) ? value : null; }
        public void setArg(string name, object value) { args[name] = value; }
        public void setCalledWhen(XppEventHandlerCalledWhen when) { }
    }

    /// <summary>The session's state: company, transaction level and infolog.</summary>
    public static class XppSession
    {
        public static string Company = "dat";
        public static readonly List<object[]> Infolog = new List<object[]>();
        internal static readonly List<string> Prefixes = new List<string>();
        internal static int TtsLevel;
        internal static readonly Dictionary<object, object> Statics = new Dictionary<object, object>();

        public static void Reset(string company)
        {
            Company = company;
            Infolog.Clear();
            Prefixes.Clear();
            TtsLevel = 0;
            Statics.Clear();
        }

        internal static InfologLevel Add(InfologLevel level, string text)
        {
            Infolog.Add(new object[] { (int)level, string.Concat(Prefixes.Select(p => p + "\t")) + text });
            return level;
        }
    }

    public class XppException : System.Exception
    {
        public XppException(string message) : base(message) { }
    }

    public static class XppExceptions
    {
        public static System.Exception Throw(int level)
        {
            object[] last = XppSession.Infolog.LastOrDefault();
            return new XppException(last == null ? ((InfologLevel)level).ToString() : (string)last[1]);
        }
    }

    public sealed class SetPrefixGuard : IDisposable
    {
        private readonly int depth = XppSession.Prefixes.Count;
        public static SetPrefixGuard CreateSetPrefixGuard() { return new SetPrefixGuard(); }
        public void PushPrefix(string prefix) { XppSession.Prefixes.Add(prefix); }
        public void Dispose()
        {
            if (XppSession.Prefixes.Count > depth)
            {
                XppSession.Prefixes.RemoveRange(depth, XppSession.Prefixes.Count - depth);
            }
        }
    }

    public static class LabelHelper
    {
        private static readonly Dictionary<string, string> labels = new Dictionary<string, string>();

        /// <summary>Reads the label file "&lt;file&gt;.en-US.label.txt" that an application assembly embeds.</summary>
        public static string GetLabel(string file, string id)
        {
            lock (labels)
            {
                if (!labels.ContainsKey(file + "/"))
                {
                    labels[file + "/"] = "";
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        using Stream stream = assembly.IsDynamic ? null : assembly.GetManifestResourceStream(file + ".en-US.label.txt");
                        if (stream == null) continue;
                        foreach (string line in new StreamReader(stream).ReadToEnd().Split('\n'))
                        {
                            int eq = line.IndexOf('=');
                            if (eq > 0) labels[file + "/" + line.Substring(0, eq)] = line.Substring(eq + 1).TrimEnd('\r');
                        }
                    }
                }
                return labels.TryGetValue(file + "/" + id, out string text) ? text : "@" + file + ":" + id;
            }
        }
    }

    public static class EdtHelper
    {
        private static readonly Dictionary<string, int> lengths = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["char"] = 1, ["BankAccountStatementNum"] = 20, ["DLWICClientId"] = 60,
        };

        /// <summary>
        /// Only the three types in the table are truncated, and values of any other type pass
        /// through whole, whereas the host cuts every string to its type's declared length.
        /// </summary>
        public static string GetEdtStringTruncated(string value, string edt)
        {
            if (value != null && lengths.TryGetValue(edt, out int length) && value.Length > length)
            {
                return value.Substring(0, length);
            }
            return value ?? "";
        }
    }

    public static class TrueFalseHelper
    {
        public static bool TrueFalse(object value)
        {
            switch (value)
            {
                case null: return false;
                case bool b: return b;
                case string s: return s.Length > 0;
                case Common c: return c.RecId != 0;
                case Enum e: return Convert.ToInt64(e) != 0;
                case IConvertible c when Values.IsNumber(c): return Convert.ToDecimal(c) != 0;
                default: return true;
            }
        }
    }

    public static class EqualHelper
    {
        public static bool Equal(object a, object b) { return Values.Compare(a, b) == 0; }
    }

    public static class CastHelper
    {
        public static DateTime SysDateTimeToUtcdatetime(DateTime value) { return DateTime.SpecifyKind(value, DateTimeKind.Utc); }
        public static string ObjectToString(object value) { return value == null ? "" : value.ToString(); }
    }

    public static class ContainerHelper
    {
        public static readonly object[] connull = new object[0];
    }

    public static class ManagedSessionState
    {
        public static bool EnterPublisherScope(string scope, int kind, string publisher) { return true; }
        public static void LeavePublisherScope(string scope, int kind, string publisher) { }
    }

    public static class ReflectionCallHelper
    {
        public static void InitializeXppType(string name) { }
        public static void TrackFormInitializationMethodStarted(string method, object form) { }
        public static void TrackFormInitializationMethodEnded(string method, object form) { }
        public static IDisposable DisposableInitExtDesignETWEvent() { return new MemoryStream(); }
    }

    public static class ExtensionClassDebugSupport
    {
        public static object GetExtensionsOnObject(Type type, object instance) { return null; }
    }

    public static class XppSessionStaticVariableHelper
    {
        public static object GetKey(long type, int slot) { return (type, slot); }
        public static object GetObjectInSession(object key) { return XppSession.Statics.TryGetValue(key, out object value) ? value : null; }
        public static void SetObjectInSession(object key, object value) { XppSession.Statics[key] = value; }
    }

    public class CodeAccessPermission : XppObjectBase
    {
        /// <summary>
        /// Both methods do nothing, so code runs the same with or without an assert; in X++ assert
        /// grants the permission to the calls that follow, until revertAssert.
        /// </summary>
        public void assert() { }
        public static void revertAssert() { }
    }

    public enum InteropKind { ClrInterop = 0 }

    public class InteropPermission : CodeAccessPermission
    {
        public InteropPermission(InteropKind kind) { }
    }
}

namespace Microsoft.Dynamics.Ax.Xpp.AxShared
{
    /// <summary>An X++ date: a day without time; dateNull is 1900-01-01.</summary>
    public readonly struct Date
    {
        public readonly DateTime Value;
        public Date(DateTime value) { Value = value.Date; }
        public override string ToString() { return Value.ToString("yyyy-MM-dd"); }
    }
}

namespace Microsoft.Dynamics.AX.XppExecutionTraces
{
    public static class Microsoft_Dynamics_AX_XppExecutionTraces
    {
        public static void WriteEventXppMethodEnter(string source, string method, uint line) { }
        public static void WriteEventXppMethodExit(string source, string method, uint line) { }
    }
}

namespace Microsoft.Dynamics.Client.ServerForm.Contexts
{
    public class SessionContext
    {
        /// <summary>The request of the current web session; the host sets it per request.</summary>
        public static SessionContext Current { get; set; } = new SessionContext();
        public Uri RequestUrl { get; set; }
    }
}

namespace Microsoft.Dynamics.AX.Framework.Utilities.UrlHelper
{
    /// <summary>Builds a client URL "&lt;host&gt;/?cmp=&lt;company&gt;&amp;mi=&lt;menu item&gt;[&amp;prt=&lt;partition&gt;]".</summary>
    public class UrlGenerator
    {
        public string HostUrl { get; set; }
        public string Company { get; set; }
        public string MenuItemName { get; set; }
        public string Partition { get; set; }

        public Uri GenerateFullUrl()
        {
            string url = HostUrl.TrimEnd('/') + "/?cmp=" + Uri.EscapeDataString(Company) + "&mi=" + Uri.EscapeDataString(MenuItemName);
            return new Uri(string.IsNullOrEmpty(Partition) ? url : url + "&prt=" + Uri.EscapeDataString(Partition));
        }
    }
}
