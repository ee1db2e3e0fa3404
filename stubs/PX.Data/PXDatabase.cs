// Stand-in for the ERP host: the in-memory database (one table per DAC), identities, slots and transactions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
    public interface IPrefetchable { void Prefetch(); }
    public interface IPrefetchable<in TParameter> { void Prefetch(TParameter parameter); }
    public interface IPXCompanyDependent { }

    public static class PXDatabase
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<Type, List<object>> _tables = new Dictionary<Type, List<object>>();
        private static readonly Dictionary<(Type, string), long> _identities = new Dictionary<(Type, string), long>();
        private static readonly Dictionary<string, (object slot, Type[] tables)> _slots = new Dictionary<string, (object, Type[])>();
        public static string CompanyName { get; set; } = "Company";

        /// <summary>The live list of stored rows of the table the DAC lives in.</summary>
        public static IList<object> StoredRows(Type dacType)
        {
            var table = DacMeta.TableOf(dacType);
            lock (_lock)
            {
                if (!_tables.TryGetValue(table, out var list)) _tables[table] = list = new List<object>();
                return list;
            }
        }

        /// <summary>Empties the database (tables, identities, slots).</summary>
        public static void Reset()
        {
            lock (_lock)
            {
                _tables.Clear();
                _identities.Clear();
                _slots.Clear();
            }
            PXTransactionScope.ResetJournal();
            PXSharedUserSession.Reset();
            PXLongOperation.Reset();
            PXProcessing.ResetMessages();
            PXTrace.Clear();
        }

        internal static long NextIdentity(Type table, string field)
        {
            lock (_lock)
            {
                _identities.TryGetValue((table, field), out var cur);
                if (cur == 0)
                    foreach (var r in StoredRows(table))
                    {
                        var v = PXCache.GetRowValue(r, field);
                        if (v != null) cur = Math.Max(cur, Convert.ToInt64(v));
                    }
                cur++;
                _identities[(table, field)] = cur;
                return cur;
            }
        }

        private static bool Match(object row, string[] keys, object[] values)
        {
            for (int i = 0; i < keys.Length; i++)
                if (!PXCache.ValuesEqual(PXCache.GetRowValue(row, keys[i]), values[i])) return false;
            return true;
        }

        public static object Find(Type dac, string[] keys, object[] values)
        {
            if (keys.Length == 0) return null;
            lock (_lock) return StoredRows(dac).FirstOrDefault(r => Match(r, keys, values));
        }

        internal static void InsertRow(Type dac, string[] keys, object row)
        {
            var list = StoredRows(dac);
            lock (_lock)
            {
                if (keys.Length > 0 && list.Any(r => Match(r, keys, keys.Select(k => PXCache.GetRowValue(row, k)).ToArray())))
                    throw new PXException("Another process has added the '{0}' record. Your changes will be lost.", dac.Name);
                list.Add(row);
            }
            PXTransactionScope.Journal(() => { lock (_lock) list.Remove(row); });
            Changed(dac);
        }

        internal static void UpdateRow(Type dac, string[] keys, object[] keyValues, object source) => UpdateRow(dac, keys, keyValues, source, null);

        /// <summary>Writes the given columns (all when null) of the source into the stored row with the key.</summary>
        internal static void UpdateRow(Type dac, string[] keys, object[] keyValues, object source, Dictionary<string, object> columns)
        {
            var list = StoredRows(dac);
            object stored;
            lock (_lock) stored = keys.Length == 0 ? null : list.FirstOrDefault(r => Match(r, keys, keyValues));
            if (stored == null)
            {
                InsertRow(dac, keys, PXCache.CopyTo(source, source.GetType()));
                return;
            }
            var backup = PXCache.CopyTo(stored, stored.GetType());
            Apply(source, stored, columns);
            PXTransactionScope.Journal(() => PXCache.CopyValues(backup, stored));
            Changed(dac);
        }

        private static void Apply(object source, object stored, Dictionary<string, object> columns)
        {
            if (columns == null) { PXCache.CopyValues(source, stored); return; }
            foreach (var kv in columns) PXCache.SetRowValue(stored, kv.Key, kv.Value);
        }

        /// <summary>A record without keys is found by the stored instance it was read from.</summary>
        internal static object UpdateKeyless(Type dac, object stored, object source, Dictionary<string, object> columns = null)
        {
            var list = StoredRows(dac);
            bool present;
            lock (_lock) present = stored != null && list.Contains(stored);
            if (!present)
            {
                var copy = PXCache.CopyTo(source, source.GetType());
                InsertRow(dac, new string[0], copy);
                return copy;
            }
            var backup = PXCache.CopyTo(stored, stored.GetType());
            Apply(source, stored, columns);
            PXTransactionScope.Journal(() => PXCache.CopyValues(backup, stored));
            Changed(dac);
            return stored;
        }

        internal static void DeleteKeyless(Type dac, object stored)
        {
            if (stored == null) return;
            var list = StoredRows(dac);
            int idx;
            lock (_lock) { idx = list.IndexOf(stored); if (idx >= 0) list.RemoveAt(idx); }
            if (idx < 0) return;
            PXTransactionScope.Journal(() => { lock (_lock) list.Insert(Math.Min(idx, list.Count), stored); });
            Changed(dac);
        }

        internal static void DeleteRow(Type dac, string[] keys, object[] keyValues)
        {
            var list = StoredRows(dac);
            List<(int, object)> removed = new List<(int, object)>();
            lock (_lock)
            {
                if (keys.Length == 0) return;
                for (int i = list.Count - 1; i >= 0; i--)
                    if (Match(list[i], keys, keyValues)) { removed.Add((i, list[i])); list.RemoveAt(i); }
            }
            if (removed.Count == 0) return;
            PXTransactionScope.Journal(() => { lock (_lock) foreach (var (i, r) in removed.AsEnumerable().Reverse()) list.Insert(Math.Min(i, list.Count), r); });
            Changed(dac);
        }

        /// <summary>Called after a table changed: slots that depend on it are dropped.</summary>
        public static void Changed(Type dac)
        {
            var table = DacMeta.TableOf(dac);
            lock (_lock)
            {
                foreach (var k in _slots.Where(s => s.Value.tables != null && s.Value.tables.Any(t => DacMeta.TableOf(t) == table)).Select(s => s.Key).ToList())
                    _slots.Remove(k);
            }
        }

        public static T GetSlot<T>(string key, params Type[] tables) where T : class
        {
            var k = typeof(T).FullName + "|" + key;
            lock (_lock)
                if (_slots.TryGetValue(k, out var s)) return (T)s.slot;
            var slot = (T)Activator.CreateInstance(typeof(T), true);
            (slot as IPrefetchable)?.Prefetch();
            lock (_lock) _slots[k] = (slot, tables);
            return slot;
        }

        public static T GetSlot<T, TParameter>(string key, TParameter parameter, params Type[] tables) where T : class, IPrefetchable<TParameter>
        {
            var k = typeof(T).FullName + "|" + key;
            lock (_lock)
                if (_slots.TryGetValue(k, out var s)) return (T)s.slot;
            var slot = (T)Activator.CreateInstance(typeof(T), true);
            slot.Prefetch(parameter);
            lock (_lock) _slots[k] = (slot, tables);
            return slot;
        }

        public static void ResetSlot<T>(string key, params Type[] tables) where T : class
        {
            lock (_lock) _slots.Remove(typeof(T).FullName + "|" + key);
        }

        public static void ResetSlots() { lock (_lock) _slots.Clear(); }

        public static bool ReadOnly => false;
    }

    /// <summary>A database transaction: writes are undone on Dispose unless Complete() was called.</summary>
    public class PXTransactionScope : IDisposable
    {
        // process-wide (not per thread): an async long operation may continue on another thread inside its scope
        private static List<Action> _journal = new List<Action>();
        private static int _depth;
        private readonly int _start;
        private bool _completed;
        private bool _disposed;

        public PXTransactionScope()
        {
            _start = _journal.Count;
            _depth++;
        }

        public static bool IsScoped => _depth > 0;

        internal static void Journal(Action undo)
        {
            if (_depth > 0) _journal.Add(undo);
        }

        internal static void ResetJournal() { _journal.Clear(); _depth = 0; }

        public void Complete() { _completed = true; }
        public void Complete(PXGraph graph) { _completed = true; }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _depth--;
            if (!_completed)
            {
                for (int i = _journal.Count - 1; i >= _start; i--)
                {
                    try { _journal[i](); } catch (Exception) { }
                }
                if (_journal.Count > _start) _journal.RemoveRange(_start, _journal.Count - _start);
            }
            if (_depth == 0) _journal.Clear();
        }
    }

    /// <summary>
    /// This stub opens no connection, and its constructor and Dispose do nothing. In Acumatica,
    /// this scope keeps one database connection open for the code that runs inside it.
    /// </summary>
    public class PXConnectionScope : IDisposable
    {
        public PXConnectionScope() { }
        public void Dispose() { }
    }

    /// <summary>
    /// This stub has no effect, because its Dispose is empty and it has no constructor logic. In
    /// Acumatica, selects inside this scope also return records that are marked as deleted.
    /// </summary>
    public class PXReadDeletedScope : IDisposable { public void Dispose() { } }
    public class PXReadBranchRestrictedScope : IDisposable { public void Dispose() { } }
}
