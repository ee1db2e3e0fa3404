// Stand-in for the ERP host: exceptions, messages, trace, long operations, redirects, session, helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PX.Data
{
    public class PXException : Exception
    {
        public PXException() : base() { }
        public PXException(string message) : base(message) { MessageNoPrefix = message; }
        public PXException(string format, params object[] args) : base(PXMessages.LocalizeFormat(format, args)) { MessageNoPrefix = Message; }
        public PXException(Exception inner, string format, params object[] args) : base(PXMessages.LocalizeFormat(format, args), inner) { MessageNoPrefix = Message; }
        public virtual string MessageNoPrefix { get; protected set; }
    }

    public class PXSetPropertyException : PXException
    {
        public PXSetPropertyException(string message) : base(message) { ErrorLevel = PXErrorLevel.Error; }
        public PXSetPropertyException(string message, PXErrorLevel errorLevel) : base(message) { ErrorLevel = errorLevel; }
        public PXSetPropertyException(string format, params object[] args) : base(format, args) { ErrorLevel = PXErrorLevel.Error; }
        public PXSetPropertyException(string format, PXErrorLevel errorLevel, params object[] args) : base(format, args) { ErrorLevel = errorLevel; }
        public PXSetPropertyException(Exception inner, PXErrorLevel errorLevel, string format, params object[] args) : base(inner, format, args) { ErrorLevel = errorLevel; }
        public PXErrorLevel ErrorLevel { get; set; }
        public object ErrorValue { get; set; }
    }

    public class PXSetPropertyException<Field> : PXSetPropertyException
    {
        public PXSetPropertyException(string message) : base(message) { }
        public PXSetPropertyException(string message, PXErrorLevel errorLevel) : base(message, errorLevel) { }
        public PXSetPropertyException(string format, params object[] args) : base(format, args) { }
    }

    public class PXRowPersistingException : PXSetPropertyException
    {
        public PXRowPersistingException(string fieldName, object value, string format, params object[] args) : base(format, args)
        { FieldName = fieldName; Value = value; }
        public string FieldName { get; }
        public object Value { get; }
    }

    public class PXRowPersistedException : PXException
    {
        public PXRowPersistedException(string fieldName, object value, string format, params object[] args) : base(format, args) { FieldName = fieldName; Value = value; }
        public string FieldName { get; }
        public object Value { get; }
    }

    /// <summary>A save refused because a row carries field errors; InnerMessages are those errors.</summary>
    public class PXOuterException : PXException
    {
        public PXOuterException(IEnumerable<string> innerMessages, string format, params object[] args) : base(format, args)
        { InnerMessages = innerMessages?.ToArray() ?? new string[0]; }
        public string[] InnerMessages { get; }
    }

    public class PXOperationCompletedException : PXException
    {
        public PXOperationCompletedException(string message) : base(message) { }
        public PXOperationCompletedException(string format, params object[] args) : base(format, args) { }
    }

    public class PXOperationCompletedWithErrorException : PXOperationCompletedException
    {
        public PXOperationCompletedWithErrorException(string message) : base(message) { }
        public PXOperationCompletedWithErrorException(string format, params object[] args) : base(format, args) { }
    }

    public class PXOperationCompletedWithWarningException : PXOperationCompletedException
    {
        public PXOperationCompletedWithWarningException(string message) : base(message) { }
    }

    /// <summary>Thrown by Ask/AskExt when the view has no preset answer: the UI would show a dialog.</summary>
    public class PXDialogRequiredException : PXException
    {
        public PXDialogRequiredException(string message) : base(message) { }
        public PXDialogRequiredException(string viewName, string header, string message) : base(message) { ViewName = viewName; Header = header; }
        public string ViewName { get; set; }
        public string Header { get; set; }
    }

    public class PXBaseRedirectException : PXException
    {
        public PXBaseRedirectException(string message) : base(message) { }
        public PXRedirectHelper.WindowMode Mode { get; set; } = PXRedirectHelper.WindowMode.Same;
    }

    public class PXRedirectRequiredException : PXBaseRedirectException
    {
        public PXRedirectRequiredException(PXGraph graph, string message) : base(message ?? "Redirect") { Graph = graph; }
        public PXRedirectRequiredException(PXGraph graph, bool newWindow, string message) : base(message ?? "Redirect")
        { Graph = graph; if (newWindow) Mode = PXRedirectHelper.WindowMode.NewWindow; }
        public PXGraph Graph { get; }
    }

    public class PXRedirectToUrlException : PXBaseRedirectException
    {
        public PXRedirectToUrlException(string url, string message) : base(message ?? url) { Url = url; }
        public string Url { get; }
    }

    public class PXReportRequiredException : PXBaseRedirectException
    {
        public PXReportRequiredException(IDictionary<string, string> parameters, string reportID, string message) : base(message ?? reportID) { ReportID = reportID; Parameters = parameters; }
        public string ReportID { get; }
        public IDictionary<string, string> Parameters { get; }
    }

    public static class PXRedirectHelper
    {
        public enum WindowMode { Same, NewWindow, New, InlineWindow, Popup, Layer }

        public static void TryRedirect(PXGraph graph, WindowMode mode)
            => throw new PXRedirectRequiredException(graph, mode == WindowMode.NewWindow || mode == WindowMode.New, "Redirect") { Mode = mode };

        /// <summary>
        /// The row is ignored in this stub, which redirects to the cache's own graph, unlike the
        /// framework, which opens the entry screen that belongs to the given row.
        /// </summary>
        public static void TryRedirect(PXCache cache, object row, string message, WindowMode mode = WindowMode.Same)
            => throw new PXRedirectRequiredException(cache.Graph, mode == WindowMode.NewWindow, message) { Mode = mode };
    }

    public static class PXMessages
    {
        /// <summary>
        /// All four methods return the text unchanged, apart from formatting, unlike the framework,
        /// which looks up a translation for the current locale.
        /// </summary>
        public static string Localize(string message) => message;
        public static string LocalizeNoPrefix(string message) => message;
        public static string LocalizeFormat(string format, params object[] args)
            => args == null || args.Length == 0 ? format : string.Format(format, args);
        public static string LocalizeFormatNoPrefix(string format, params object[] args) => LocalizeFormat(format, args);
    }

    /// <summary>Trace log; entries are kept for inspection.</summary>
    public static class PXTrace
    {
        private static readonly List<(string level, string message)> _entries = new List<(string, string)>();
        public static IReadOnlyList<(string level, string message)> Entries { get { lock (_entries) return _entries.ToList(); } }
        private static void Add(string level, string msg) { lock (_entries) _entries.Add((level, msg)); }
        public static void WriteError(string message) => Add("Error", message);
        public static void WriteError(Exception e) => Add("Error", e?.Message);
        public static void WriteError(string format, params object[] args) => Add("Error", PXMessages.LocalizeFormat(format, args));
        public static void WriteWarning(string message) => Add("Warning", message);
        public static void WriteInformation(string message) => Add("Information", message);
        public static void WriteInformation(string format, params object[] args) => Add("Information", PXMessages.LocalizeFormat(format, args));
        public static void WriteVerbose(string message) => Add("Verbose", message);
        public static void Clear() { lock (_entries) _entries.Clear(); }
    }

    public delegate void PXToggleAsyncDelegate();
    public enum PXLongRunStatus { NotExists, InProcess, Completed, Aborted }

    /// <summary>Long operations run at once, on the caller's thread; an exception from the operation is rethrown.</summary>
    public static class PXLongOperation
    {
        private static readonly Dictionary<string, object> _customInfo = new Dictionary<string, object>();
        private static object _lastInfo;
        public static PXLongRunStatus LastStatus { get; private set; } = PXLongRunStatus.NotExists;
        public static Exception LastException { get; private set; }

        public static void StartOperation(PXGraph graph, PXToggleAsyncDelegate method) => Run(() => method());
        public static void StartOperation(object key, PXToggleAsyncDelegate method) => Run(() => method());
        public static void StartOperation(PXGraph graph, Func<CancellationToken, Task> method)
            => Run(() => method(CancellationToken.None).GetAwaiter().GetResult());

        private static void Run(Action a)
        {
            LastStatus = PXLongRunStatus.InProcess;
            LastException = null;
            try
            {
                a();
                LastStatus = PXLongRunStatus.Completed;
            }
            catch (Exception e)
            {
                LastStatus = PXLongRunStatus.Aborted;
                LastException = e;
                throw;
            }
        }

        public static void SetCustomInfo(object info) { lock (_customInfo) _lastInfo = info; }
        public static void SetCustomInfo(object info, string key) { lock (_customInfo) _customInfo[key ?? ""] = info; }
        public static object GetCustomInfo() { lock (_customInfo) return _lastInfo; }
        /// <summary>
        /// The key is ignored in this stub: the result is whatever SetCustomInfo(object) stored
        /// last. The framework instead returns the info of the operation identified by the key.
        /// </summary>
        public static object GetCustomInfo(object key) { lock (_customInfo) return _lastInfo; }
        public static object GetCustomInfo(object key, string name) => GetCustomInfo(name);
        public static object GetCustomInfo(string name) { lock (_customInfo) return _customInfo.TryGetValue(name ?? "", out var v) ? v : null; }
        /// <summary>
        /// The key is ignored in this stub: the result is the status of the last run, whichever
        /// operation that was. The framework reports the status of the operation identified by the
        /// key.
        /// </summary>
        public static PXLongRunStatus GetStatus(object key) => LastStatus;
        /// <summary>
        /// Does nothing in this stub, unlike the framework, which blocks until the operation for
        /// the key ends. Here an operation has already ended by the time StartOperation returns.
        /// </summary>
        public static void WaitCompletion(object key) { }
        public static void ClearStatus(object key) { LastStatus = PXLongRunStatus.NotExists; }
        /// <summary>
        /// Always false in this stub, unlike the framework, which reports whether an operation is
        /// registered for the key.
        /// </summary>
        public static bool Exists(object key) => false;
        public static void Reset() { lock (_customInfo) { _customInfo.Clear(); _lastInfo = null; } LastStatus = PXLongRunStatus.NotExists; LastException = null; }
    }

    /// <summary>Per-user session data shared between screens (one user in the stand-in).</summary>
    public class PXSharedUserSession
    {
        private static PXSharedUserSession _current = new PXSharedUserSession();
        public static PXSharedUserSession CurrentUser => _current;
        public IDictionary Items { get; } = new Hashtable();
        public void Add(string key, object value) => Items[key] = value;
        public object this[string key] { get => Items[key]; set => Items[key] = value; }
        public void Remove(string key) => Items.Remove(key);
        public static void Reset() { _current = new PXSharedUserSession(); }
    }

    public interface ICurrentUserInformationProvider
    {
        Guid GetUserIdAccountingForImpersonationOrDefault();
    }

    /// <summary>The current user as the stand-in knows it (AccessInfo defaults).</summary>
    public class CurrentUserInformationProvider : ICurrentUserInformationProvider
    {
        public Guid GetUserIdAccountingForImpersonationOrDefault() => PXAccessInfoDefaults.UserID;
    }

    public static class PXContext
    {
        private static readonly Dictionary<string, object> _slots = new Dictionary<string, object>();
        public static T GetSlot<T>(string key) { lock (_slots) return _slots.TryGetValue(key, out var v) ? (T)v : default(T); }
        public static T GetSlot<T>() => GetSlot<T>(typeof(T).FullName);
        public static T SetSlot<T>(string key, T value) { lock (_slots) _slots[key] = value; return value; }
        public static T SetSlot<T>(T value) => SetSlot(typeof(T).FullName, value);
        public static void ClearSlots() { lock (_slots) _slots.Clear(); }
        public static int? GetBranchID() => PXAccessInfoDefaults.BranchID;
        public static DateTime? GetBusinessDate() => PXAccessInfoDefaults.BusinessDate ?? DateTime.Today;
        public static string GetScreenID() => PXAccessInfoDefaults.ScreenID;
    }

    public static class GraphHelper
    {
        public static IEnumerable<T> RowCast<T>(this IEnumerable source)
        {
            if (source == null) yield break;
            foreach (var o in source)
            {
                var r = PXDefaultAttribute.UnwrapResult(o, typeof(T));
                if (r is T t) yield return t;
            }
        }
    }

    public static class EnumerableToArrayExt
    {
        public static T[] ToArray<T>(this IEnumerable source) => source == null ? new T[0] : source.Cast<T>().ToArray();
    }
}
