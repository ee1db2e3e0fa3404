// Stand-in for the ERP host: cache event arguments, handler delegates and subscriber interfaces.
using System;

namespace PX.Data
{
    /// <summary>
    /// The stub defines only the four commands and Normal. The platform's operation type also
    /// defines a Command mask and further option bits that are combined with the command, so
    /// handlers there compare Operation &amp; Command.
    /// </summary>
    public enum PXDBOperation { Select = 0, Update = 1, Insert = 2, Delete = 3, Normal = 0 }
    public enum PXTranStatus { Open, Completed, Aborted }
    public enum PXEntryStatus { Notchanged, Updated, Inserted, Deleted, InsertedDeleted, Held }
    public enum PXErrorLevel { Undefined, RowInfo, RowWarning, RowError, Warning, Error }
    public enum PXPersistingCheck { Null, NullOrBlank, Nothing }
    public enum PXClearOption { PreserveData, PreserveTimeStamp, PreserveQueries, ClearQueriesOnly, ClearAll }
    public enum PXComp { EQ, NE, GT, GE, LT, LE, NI, LIKE, NOTLIKE, ISNULL, ISNOTNULL }
    public enum PXUIVisibility { Undefined = 0, Invisible = 1, Visible = 3, SelectorVisible = 7, Dynamic = 9, Service = 19, HiddenByAccessRights = 33 }
    public enum PXCacheRights { Denied, Select, Update, Insert, Delete }
    public enum MergeMethod { Replace, Append, Merge }
    public enum PXSpecialButtonType { Default, Save, SaveNotClose, Cancel, Refresh, Insert, Delete, First, Prev, Next, Last, Approve, ApproveAll, Process, ProcessAll, Report, ActionsFolder, InquiriesFolder, ReportsFolder, Copy, Paste, CopyPaste, EditDetail }

    public class PXFieldDefaultingEventArgs : EventArgs
    {
        public PXFieldDefaultingEventArgs(object row) { Row = row; }
        public object Row { get; }
        public object NewValue { get; set; }
        public bool Cancel { get; set; }
    }

    public class PXFieldUpdatingEventArgs : EventArgs
    {
        public PXFieldUpdatingEventArgs(object row, object newValue) { Row = row; NewValue = newValue; }
        public object Row { get; }
        public object NewValue { get; set; }
        public bool Cancel { get; set; }
    }

    public class PXFieldVerifyingEventArgs : EventArgs
    {
        public PXFieldVerifyingEventArgs(object row, object newValue, bool externalCall) { Row = row; NewValue = newValue; ExternalCall = externalCall; }
        public object Row { get; }
        public object NewValue { get; set; }
        public bool Cancel { get; set; }
        public bool ExternalCall { get; }
    }

    public class PXFieldUpdatedEventArgs : EventArgs
    {
        public PXFieldUpdatedEventArgs(object row, object oldValue, bool externalCall) { Row = row; OldValue = oldValue; ExternalCall = externalCall; }
        public object Row { get; }
        public object OldValue { get; }
        public bool ExternalCall { get; }
    }

    /// <summary>ReturnValue and ReturnState share one slot, as in the framework: once a field state is set,
    /// ReturnValue reads and writes the state's Value; before that, ReturnState reads the plain value.</summary>
    public class PXFieldSelectingEventArgs : EventArgs
    {
        private object _value;
        private object _state;
        public PXFieldSelectingEventArgs(object row, object returnValue, bool isAltered, bool externalCall)
        { Row = row; _value = returnValue; IsAltered = isAltered; ExternalCall = externalCall; }
        public object Row { get; }
        public object ReturnValue
        {
            get => _state is PXFieldState s ? s.Value : _value;
            set { _value = value; if (_state is PXFieldState s) s.Value = value; }
        }
        public object ReturnState
        {
            get => _state ?? _value;
            set { _state = value is PXFieldState ? value : null; if (!(value is PXFieldState)) _value = value; }
        }
        internal PXFieldState State => _state as PXFieldState;
        public bool IsAltered { get; set; }
        public bool ExternalCall { get; }
        public bool Cancel { get; set; }
    }

    public class PXExceptionHandlingEventArgs : EventArgs
    {
        public PXExceptionHandlingEventArgs(object row, object newValue, Exception exception) { Row = row; NewValue = newValue; Exception = exception; }
        public object Row { get; }
        public object NewValue { get; set; }
        public Exception Exception { get; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// These arguments carry only the row, the read-only flag and Cancel. The platform's arguments
    /// also give the data record being read and the current column position for reading values from
    /// it.
    /// </summary>
    public class PXRowSelectingEventArgs : EventArgs
    {
        public PXRowSelectingEventArgs(object row, bool isReadOnly) { Row = row; IsReadOnly = isReadOnly; }
        public object Row { get; set; }
        public bool IsReadOnly { get; }
        public bool Cancel { get; set; }
    }

    public class PXRowSelectedEventArgs : EventArgs
    {
        public PXRowSelectedEventArgs(object row) { Row = row; }
        public object Row { get; }
    }

    public class PXRowInsertingEventArgs : EventArgs
    {
        public PXRowInsertingEventArgs(object row, bool externalCall) { Row = row; ExternalCall = externalCall; }
        public object Row { get; }
        public bool Cancel { get; set; }
        public bool ExternalCall { get; }
    }

    public class PXRowInsertedEventArgs : EventArgs
    {
        public PXRowInsertedEventArgs(object row, bool externalCall) { Row = row; ExternalCall = externalCall; }
        public object Row { get; }
        public bool ExternalCall { get; }
    }

    public class PXRowUpdatingEventArgs : EventArgs
    {
        public PXRowUpdatingEventArgs(object row, object newRow, bool externalCall) { Row = row; NewRow = newRow; ExternalCall = externalCall; }
        public object Row { get; }
        public object NewRow { get; }
        public bool Cancel { get; set; }
        public bool ExternalCall { get; }
    }

    public class PXRowUpdatedEventArgs : EventArgs
    {
        public PXRowUpdatedEventArgs(object row, object oldRow, bool externalCall) { Row = row; OldRow = oldRow; ExternalCall = externalCall; }
        public object Row { get; }
        public object OldRow { get; }
        public bool ExternalCall { get; }
    }

    public class PXRowDeletingEventArgs : EventArgs
    {
        public PXRowDeletingEventArgs(object row, bool externalCall) { Row = row; ExternalCall = externalCall; }
        public object Row { get; }
        public bool Cancel { get; set; }
        public bool ExternalCall { get; }
    }

    public class PXRowDeletedEventArgs : EventArgs
    {
        public PXRowDeletedEventArgs(object row, bool externalCall) { Row = row; ExternalCall = externalCall; }
        public object Row { get; }
        public bool ExternalCall { get; }
    }

    public class PXRowPersistingEventArgs : EventArgs
    {
        public PXRowPersistingEventArgs(PXDBOperation operation, object row) { Operation = operation; Row = row; }
        public object Row { get; }
        public PXDBOperation Operation { get; }
        public bool Cancel { get; set; }
    }

    public class PXRowPersistedEventArgs : EventArgs
    {
        public PXRowPersistedEventArgs(object row, PXDBOperation operation, PXTranStatus tranStatus, Exception exception)
        { Row = row; Operation = operation; TranStatus = tranStatus; Exception = exception; }
        public object Row { get; }
        public PXDBOperation Operation { get; }
        public PXTranStatus TranStatus { get; }
        public Exception Exception { get; }
    }

    public delegate void PXFieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e);
    public delegate void PXFieldUpdating(PXCache sender, PXFieldUpdatingEventArgs e);
    public delegate void PXFieldVerifying(PXCache sender, PXFieldVerifyingEventArgs e);
    public delegate void PXFieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e);
    public delegate void PXFieldSelecting(PXCache sender, PXFieldSelectingEventArgs e);
    public delegate void PXExceptionHandling(PXCache sender, PXExceptionHandlingEventArgs e);
    public delegate void PXRowSelecting(PXCache sender, PXRowSelectingEventArgs e);
    public delegate void PXRowSelected(PXCache sender, PXRowSelectedEventArgs e);
    public delegate void PXRowInserting(PXCache sender, PXRowInsertingEventArgs e);
    public delegate void PXRowInserted(PXCache sender, PXRowInsertedEventArgs e);
    public delegate void PXRowUpdating(PXCache sender, PXRowUpdatingEventArgs e);
    public delegate void PXRowUpdated(PXCache sender, PXRowUpdatedEventArgs e);
    public delegate void PXRowDeleting(PXCache sender, PXRowDeletingEventArgs e);
    public delegate void PXRowDeleted(PXCache sender, PXRowDeletedEventArgs e);
    public delegate void PXRowPersisting(PXCache sender, PXRowPersistingEventArgs e);
    public delegate void PXRowPersisted(PXCache sender, PXRowPersistedEventArgs e);

    public interface IPXFieldDefaultingSubscriber { void FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e); }
    public interface IPXFieldUpdatingSubscriber { void FieldUpdating(PXCache sender, PXFieldUpdatingEventArgs e); }
    public interface IPXFieldVerifyingSubscriber { void FieldVerifying(PXCache sender, PXFieldVerifyingEventArgs e); }
    public interface IPXFieldUpdatedSubscriber { void FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e); }
    public interface IPXFieldSelectingSubscriber { void FieldSelecting(PXCache sender, PXFieldSelectingEventArgs e); }
    public interface IPXExceptionHandlingSubscriber { void ExceptionHandling(PXCache sender, PXExceptionHandlingEventArgs e); }
    public interface IPXRowSelectingSubscriber { void RowSelecting(PXCache sender, PXRowSelectingEventArgs e); }
    public interface IPXRowSelectedSubscriber { void RowSelected(PXCache sender, PXRowSelectedEventArgs e); }
    public interface IPXRowInsertingSubscriber { void RowInserting(PXCache sender, PXRowInsertingEventArgs e); }
    public interface IPXRowInsertedSubscriber { void RowInserted(PXCache sender, PXRowInsertedEventArgs e); }
    public interface IPXRowUpdatingSubscriber { void RowUpdating(PXCache sender, PXRowUpdatingEventArgs e); }
    public interface IPXRowUpdatedSubscriber { void RowUpdated(PXCache sender, PXRowUpdatedEventArgs e); }
    public interface IPXRowDeletingSubscriber { void RowDeleting(PXCache sender, PXRowDeletingEventArgs e); }
    public interface IPXRowDeletedSubscriber { void RowDeleted(PXCache sender, PXRowDeletedEventArgs e); }
    public interface IPXRowPersistingSubscriber { void RowPersisting(PXCache sender, PXRowPersistingEventArgs e); }
    public interface IPXRowPersistedSubscriber { void RowPersisted(PXCache sender, PXRowPersistedEventArgs e); }
}
