/*
 * Wraps a native record handle and exposes its fields through typed getters and setters. A field
 * can be addressed by name, by position, or by a Consts value passed as the index with an empty
 * name. Each accessor fills a Skin.TCMValue, tags it with a numeric type code (such as 1 for bool,
 * 5 for int, 10 for string and 12 for record; a negative code carries a string length) and calls
 * TCMGetField, TCMSetField or a related native call on _record. Managed wrappers for nested
 * records, and values that have no type code, are kept in _cache keyed by native pointer. Repeated
 * reads therefore return the same instance, and Dispose releases them together with the parent.
 * Records can also be built from text, streams, files or a Resource port, and enumeration yields
 * each field's value by position.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Toast.Chameleon
{
    /// <summary>
    /// Implementing IEnumerable together with the Add overloads lets collection initializers fill a
    /// record. Each initializer entry goes through SetField, so values of any type are accepted.
    /// </summary>
    public class Record : IDisposable, System.Collections.IEnumerable
    {
        /// <summary>
        /// Finalizers add the handles of records that were never disposed to this list instead of
        /// deleting them. The list is static and shared by every Record.
        /// </summary>
        public static List<IntPtr> _disposed = new List<IntPtr>();

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new Record.Enumerator(this);
        }

        public void Add(string name, object value)
        {
            SetField(name, value);
        }

        public void Add(Consts cname, object value)
        {
            SetField(cname, value);
        }

        /// <summary>
        /// Removes the fields from the last to the first, by position, so a removal never shifts a
        /// field that is still to be visited. Fields whose type reads as 0 are skipped.
        /// </summary>
        public void RemoveAll()
        {
            for (int i = this.Count - 1; i >= 0; --i)
            {
                if (this.GetType(i) == 0)
                    continue;

                this.RemoveAt(i);
            }
        }

        /// <summary>
        /// Walks the fields by position from 0 up to Count. Count is read again on each MoveNext,
        /// so removing fields during enumeration shortens the walk.
        /// </summary>
        private class Enumerator : System.Collections.IEnumerator
        {
            private Record _record;
            private int _index = -1;

            public Enumerator(Record record)
            {
                _record = record;
            }

            public object Current
            {
                get 
                {
                    return _record.GetField(_index);
                }
            }

            public bool MoveNext()
            {
                // Increments before comparing, so the first call moves from -1 to 0. With Count 3,
                // it returns true for 0, 1 and 2 and false at 3.
                return (_index += 1) < _record.Count;
            }

            public void Reset()
            {
                _index = -1;
            }
        }

        /// <summary>
        /// Creates from code 0 and a null value, the same call FromPort uses before importing into
        /// the new record.
        /// </summary>
        public Record ()
        {
            Skin.TCMValue val = Skin.NULL;
            _record = Skin.TCMCreateRecord(0, ref val, 0);
        }

        /// <summary>
        /// The id is copied to an unmanaged ANSI buffer that is freed as soon as TCMCreateRecord
        /// returns, so the pointer is valid only during that call.
        /// </summary>
        public Record (string id)
        {
            Skin.TCMValue val = Skin.NULL;
            val.p = Marshal.StringToHGlobalAnsi (id);
            _record = Skin.TCMCreateRecord(10, ref val, 0);
            Marshal.FreeHGlobal (val.p);
        }

        /// <summary>
        /// Sends the constant as an int with code -3, the same code SetId(Consts) and SetString use
        /// for constant values.
        /// </summary>
        public Record (Consts cid)
        {
            Skin.TCMValue val = Skin.NULL;
            val.i = (int) cid;
            _record = Skin.TCMCreateRecord(-3, ref val, 0);
        }
        
        /// <summary>
        /// Same as the string-id constructor, but the translator class goes as the third argument.
        /// </summary>
        public Record (string text, int translatorClass)
        {
            Skin.TCMValue val = Skin.NULL;
            val.p = Marshal.StringToHGlobalAnsi (text);
            _record = Skin.TCMCreateRecord(10, ref val, translatorClass);
            Marshal.FreeHGlobal (val.p);
        }

        /// <summary>
        /// The stream's buffer is passed as it is and is not freed here; it stays owned by the
        /// stream.
        /// </summary>
        public Record (Skin.TCMStream stream, int translatorClass)
        {
            Skin.TCMValue val = Skin.NULL;
            val.p = stream._bytes;
            _record = Skin.TCMCreateRecord(10, ref val, translatorClass);
        }
        
        /// <summary>
        /// Copies the native record with code 12, then rebuilds the cache. Nested Records are
        /// copied recursively and kept only when the copy has its own cache; otherwise the copy is
        /// disposed. Any other cached object is shared by reference under the same key.
        /// </summary>
        public Record (Record copy)
        {
            Skin.TCMValue val = Skin.NULL;
            val.p = copy._record;
            _record = Skin.TCMCreateRecord(12, ref val, 0);

            if (copy._cache != null)
            {
                foreach (var pair in new Dictionary<IntPtr, object>(copy._cache))
                {
                    if (pair.Value is Record)
                    {
                        var r = new Record((Record) pair.Value);
                        if (r._cache != null)
                        {
                            if (this._cache == null)
                                this._cache = new Dictionary<IntPtr, object>();

                            this._cache[pair.Key] = r;
                        }
                        else
                        {
                            r.Dispose();
                        }
                    }
                    else
                    {
                        if (this._cache == null)
                            this._cache = new Dictionary<IntPtr, object>();

                        this._cache[pair.Key] = pair.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Adopts an existing handle, which Dispose will delete. Wrapping the same pointer in two
        /// Records makes both of them delete it.
        /// </summary>
        public Record (IntPtr record)
        {
            _record = record;
        }

        /// <summary>
        /// A null id goes as a zero key pointer. port starts at -1 and returns whatever the import
        /// writes back into it.
        /// </summary>
        public static Record FromPort (Resource resource, string id, int tag, out int port)
        {
            IntPtr key = id != null ? Marshal.StringToHGlobalAnsi (id) : IntPtr.Zero;
            port = -1;
            Record record = FromPort (resource, key, tag, ref port);
            if (key != IntPtr.Zero) {
                Marshal.FreeHGlobal (key);
            }

            return record;
        }

        public static Record FromPort (Resource resource, Consts cid, int tag, out int port)
        {
            // An empty key with the constant as port names the constant entry, as an empty name
            // with the constant as index does for fields.
            IntPtr key = Marshal.StringToHGlobalAnsi (string.Empty);
            port = (int) cid;
            Record record = FromPort (resource, key, tag, ref port);
            Marshal.FreeHGlobal (key);

            return record;
        }

        /// <summary>
        /// Imports in two steps. The first TCMImportResource call, with a zero record pointer,
        /// passes the key, and a nonzero result returns null at once. Only then is a native record
        /// created for the second call to import into. If the second call fails, that record is
        /// deleted, so a null result leaves nothing allocated.
        /// </summary>
        private static Record FromPort (Resource resource, IntPtr key, int tag, ref int port)
        {
            if (Skin.TCMImportResource (resource._resource, IntPtr.Zero, key, tag, ref port) != 0) {
                return null;
            }

            Skin.TCMValue val = Skin.NULL;
            IntPtr record = Skin.TCMCreateRecord (0, ref val, 0);
            if (Skin.TCMImportResource (resource._resource, record, IntPtr.Zero, tag, ref port) == 0) {
                return new Record (record);
            }

            Skin.TCMDeleteRecord (record);
            return null;
        }

        /// <summary>
        /// The feed handle goes where the key pointer goes, and port starts at int.MinValue.
        /// </summary>
        public static Record FromPort (Resource resource, Feed feed, int tag, out int port)
        {
            port = int.MinValue;
            return FromPort (resource, feed._feed, tag, ref port);
        }

        /// <summary>
        /// No key is passed, and port is sent in by value, so whatever the native call writes back
        /// is not returned.
        /// </summary>
        public static Record FromPort (Resource resource, int tag, int port)
        {
            return FromPort (resource, IntPtr.Zero, tag, ref port);
        }

        private void Attach (IntPtr record)
        {
            _record = record;
        }

        private void Detach ()
        {
            _record = IntPtr.Zero;
        }

        /// <summary>
        /// Does not call TCMDeleteRecord. A live handle is added to the static _disposed list and
        /// zeroed first, so the Dispose call below only disposes the cached records.
        /// </summary>
        ~Record ()
        {
            if (_record != IntPtr.Zero) {
                _disposed.Add(_record);
                _record = IntPtr.Zero;
            }
            Dispose ();
        }

        /// <summary>
        /// Repeated calls do nothing more, because both _record and _cache are cleared. Cached
        /// Records are disposed along with this one; other cached objects are only dropped.
        /// </summary>
        public void Dispose ()
        {
            if (_record != IntPtr.Zero) {
                Skin.TCMDeleteRecord (_record);
            }
            _record = IntPtr.Zero;

            if (_cache != null) {
                foreach (KeyValuePair<IntPtr,object> pair in _cache) {
                    if (pair.Value is Record) {
                        ((Record) pair.Value).Dispose();
                    }
                }
                _cache.Clear();
                _cache = null;
            }
        }

        /// <summary>
        /// Requests index -1 as a string. The negative type that comes back is the length plus one,
        /// so outType -12 yields 11 characters.
        /// </summary>
        public override string ToString()
        {
            int outType = 10;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMGetField(_record, (string) null, -1, ref outType, ref val);
            return Marshal.PtrToStringAnsi(val.p, -outType - 1);
        }

        /// <summary>
        /// Only the native contents are exchanged; each wrapper keeps its own _cache.
        /// </summary>
        public void Swap (Record record)
        {
            Skin.TCMSwapRecord (_record, record._record);
        }
        
        /// <summary>
        /// Maps a returned type code to a boxed value. Code 9 goes through CacheRecord, so the same
        /// pointer always yields the same Record. Codes 10 and 11 read a zero-terminated ANSI
        /// string, and a zero pointer gives an empty string. A negative code is a counted string of
        /// -type - 1 characters, so -4 gives 3. Other codes, including 3 and 12, return null.
        /// </summary>
        private object ToObject (int type, Skin.TCMValue value)
        {
            switch (type) {
            case 1: return value.z;
            case 2: return value.b;
            case 4: return value.s;
            case 5: return value.i;
            case 6: return value.l;
            case 7: return value.f;
            case 8: return value.d;

            case 9: return value.p != IntPtr.Zero ? CacheRecord (value) : null;
            case 10: case 11:
                return value.p != IntPtr.Zero ? Marshal.PtrToStringAnsi (value.p) : string.Empty;
            default:
                if (value.p != IntPtr.Zero && type < 0) {
                    return Marshal.PtrToStringAnsi (value.p, -type - 1);
                }
                else break;
            }
            return null;
        }
        /// <summary>
        /// Works in the reverse direction: returns the type code for the value's runtime type and
        /// fills the matching union member. For code 10 a new unmanaged buffer is allocated, which
        /// the caller frees. A Record passes its own handle. Any other type, including null or a
        /// boxed enum, returns 0 and leaves value untouched.
        /// </summary>
        private int ToValue (object obj, ref Skin.TCMValue value)
        {
            if (obj is bool) {
                value.z = (bool) obj;
                return 1;
            }
            else if (obj is byte) {
                value.b = (byte) obj;
                return 2;
            }
            else if (obj is short) {
                value.s = (short) obj;
                return 4;
            }
            else if (obj is int) {
                value.i = (int) obj;
                return 5;
            }
            else if (obj is long) {
                value.l = (long) obj;
                return 6;
            }
            else if (obj is float) {
                value.f = (float) obj;
                return 7;
            }
            else if (obj is double) {
                value.d = (double) obj;
                return 8;
            }
            else if (obj is string) {
                value.p = Marshal.StringToHGlobalAnsi ((string) obj);
                return 10;
            }
            else if (obj is Record) {
                value.p = ((Record) obj)._record;
                return 12;
            }
            else return 0;
        }

        #region Attributes

        /// <summary>
        /// Requests attribute 1 of index -1. Any nonzero returned type counts as true, whatever
        /// value comes back.
        /// </summary>
        public bool IsMap ()
        {
            int outType = 0;
            Skin.TCMValue value = Skin.NULL;
            Skin.TCMGetAttribute (_record , -1, (string) null, 1, ref outType , ref value );

            return (outType != 0);
        }

        /// <summary>
        /// The TCMSetField call with code -1 sends the constant through ref iname, and
        /// TCMGetAttribute uses whatever index comes back. outType enters the attribute call as -1
        /// and holds the attribute's type when ToObject reads it.
        /// </summary>
        public object GetAttribute (Consts cname, Consts cattrib)
        {
            int outType = -1;
            int iname = (int) cname;
            Skin.TCMValue value = Skin.NULL;
            Skin.TCMSetField (_record, string.Empty, ref iname, outType, ref value);
            Skin.TCMGetAttribute (_record, iname, string.Empty, (int) cattrib, ref outType, ref value);

            return ToObject (outType, value);
        }

        /// <summary>
        /// Resolves the index the same way as GetAttribute, then converts the value with ToValue. A
        /// string buffer is freed after the call. An unconvertible value is sent with code 0.
        /// </summary>
        public void SetAttribute (Consts cname, Consts cattrib, object value)
        {
            int otype = -1;
            int iname = (int) cname;
            int iattrib = (int) cattrib;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMSetField (_record, string.Empty, ref iname, otype, ref val);

            otype = ToValue (value, ref val);
            Skin.TCMSetAttribute (_record, iname, string.Empty, ref iattrib, otype, ref val);
            if (otype == 10) {
                Marshal.FreeHGlobal (val.p);
            }
        }
		
        #endregion // Attributes

		
        #region Field names

        /// <summary>
        /// Index -4 with code 5 returns the field count in val.i. It is read on every access, never
        /// stored.
        /// </summary>
        public int Count
        {
            get {
                int outType = 5;
                Skin.TCMValue val = Skin.NULL;
                Skin.TCMGetField (_record, null, -4, ref outType, ref val);

                return val.i;
            }
        }

        /// <summary>
        /// Index -2 holds the id, read as a counted string in the same way as ToString.
        /// </summary>
        public string GetId ()
        {
            int outType = 10;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMGetField(_record, null, -2, ref outType, ref val);

            return Marshal.PtrToStringAnsi (val.p, -outType - 1);
        }

        /// <summary>
        /// Writes index -2 as a string; the buffer is freed right after the call.
        /// </summary>
        public void SetId (string id)
        {
            int iname = -2;
            Skin.TCMValue val = Skin.NULL;
            val.p = Marshal.StringToHGlobalAnsi (id);
            Skin.TCMSetField (_record, null, ref iname, 10, ref val);
            Marshal.FreeHGlobal (val.p);
        }

        public void SetId (Consts cid)
        {
            int iname = -2;
            Skin.TCMValue val = Skin.NULL;
            val.i = (int) cid;
            Skin.TCMSetField (_record, null, ref iname, -3, ref val);
        }

        /// <summary>
        /// Index -3 receives another record's handle with code 12. Nothing is added to _cache,
        /// unlike SetRecord.
        /// </summary>
        public void SetDefault (Record record)
        {
            int iname = -3;
            Skin.TCMValue val = Skin.NULL;
            val.p = record._record;
            Skin.TCMSetField (_record, null, ref iname, 12, ref val);
        }

        /// <summary>
        /// Requests code -2 at the position. A zero pointer gives null; otherwise the negative type
        /// that comes back sets the length.
        /// </summary>
        public string GetName (int index)
        {
            int outType = -2;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMGetField (_record, null, index, ref outType, ref val);

            return val.p != IntPtr.Zero ? Marshal.PtrToStringAnsi (val.p, -outType - 1) : null;
        }
		
        #endregion // Field names

		
        #region Key/value get/set

        /// <summary>
        /// Requests code -1 and returns the type the native call writes back. Every negative
        /// result, the form counted strings take, is folded to 10, so -6 becomes 10.
        /// </summary>
        private int GetType (string name, int index)
        {
            int outType = -1;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMGetField (_record, name, index, ref outType, ref val);

            return outType >= 0 ? outType : 10;
        }

        public int GetType (int index)
        {
            return GetType ((string) null, index);
        }

        public int GetType (string name)
        {
            return GetType (name, 0);
        }

        public int GetType (Consts cname)
        {
            return GetType (string.Empty, (int) cname);
        }

        /// <summary>
        /// Each typed accessor has the same shape. The private (name, index) version makes the
        /// call, and the public overloads pass (null, index) for a position, (name, 0) for a name,
        /// or (string.Empty, constant) for a Consts. The requested type goes in outType, and the
        /// value is read from the matching union member without checking the type that came back.
        /// </summary>
        private bool GetBool (string name, int index)
        {
            int outType = 1;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMGetField (_record, name, index, ref outType, ref val);

            return val.z;
        }

        public bool GetBool (int index)
        {
            return GetBool ((string) null, index);
        }

        public bool GetBool (string name)
        {
            return GetBool (name, 0);
        }

        public bool GetBool (Consts cname)
        {
            return GetBool (string.Empty, (int) cname);
        }

        /// <summary>
        /// Returns the index the native call writes back through ref; this is how AddBool reports
        /// where the value went.
        /// </summary>
        private int SetBool (string name, int index, bool value)
        {
            Skin.TCMValue val = Skin.NULL;
            val.z = value;
            Skin.TCMSetField (_record, name, ref index, 1, ref val);

            return index;
        }

        public void SetBool (int index, bool value)
        {
            SetBool ((string) null, index, value);
        }

        public void SetBool (string name, bool value)
        {
            SetBool (name, 0, value);
        }

        public void SetBool (Consts cname, bool value)
        {
            SetBool (string.Empty, (int) cname, value);
        }

        /// <summary>
        /// Index -6 is the one every Add method passes, and the returned value is the position
        /// written back.
        /// </summary>
        public int AddBool (bool value)
        {
            return SetBool ((string) null, -6, value);
        }

        private int GetInt32 (string name, int index)
        {
            int outType = 5;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMGetField (_record, name, index, ref outType, ref val);

            return val.i;
        }

        public int GetInt32 (int index)
        {
            return GetInt32 ((string) null, index);
        }

        public int GetInt32 (string name)
        {
            return GetInt32 (name, 0);
        }

        public int GetInt32 (Consts cname)
        {
            return GetInt32 (string.Empty, (int) cname);
        }

        /// <summary>
        /// Joins the query parts into one name with Skin.QueryToString and looks that name up.
        /// </summary>
        public int GetInt32 (params object[] query)
        {
            return GetInt32 (Skin.QueryToString (query, null));
        }

        private int SetInt32 (string name, int index, int value)
        {
            Skin.TCMValue val = Skin.NULL;
            val.i = value;
            Skin.TCMSetField (_record, name, ref index, 5, ref val);

            return index;
        }

        public void SetInt32 (int index, int value)
        {
            SetInt32 ((string) null, index, value);
        }

        public void SetInt32 (string name, int value)
        {
            SetInt32 (name, 0, value);
        }

        public void SetInt32 (Consts cname, int value)
        {
            SetInt32 (string.Empty, (int) cname, value);
        }

        public int AddInt32 (int value)
        {
            return SetInt32 ((string) null, -6, value);
        }

        private long GetInt64 (string name, int index)
        {
            int outType = 6;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMGetField (_record, name, index, ref outType, ref val);

            return val.l;
        }

        public long GetInt64 (int index)
        {
            return GetInt64 ((string) null, index);
        }

        public long GetInt64 (string name)
        {
            return GetInt64 (name, 0);
        }

        public long GetInt64 (Consts cname)
        {
            return GetInt64 (string.Empty, (int) cname);
        }

        public long GetInt64 (params object[] query)
        {
            return GetInt64 (Skin.QueryToString (query, null));
        }

        private int SetInt64 (string name, int index, long value)
        {
            Skin.TCMValue val = Skin.NULL;
            val.l = value;
            Skin.TCMSetField (_record, name, ref index, 6, ref val);

            return index;
        }

        public void SetInt64 (int index, long value)
        {
            SetInt64 ((string) null, index, value);
        }

        public void SetInt64 (string name, long value)
        {
            SetInt64 (name, 0, value);
        }

        public void SetInt64 (Consts cname, long value)
        {
            SetInt64 (string.Empty, (int) cname, value);
        }

        public int AddInt64 (long value)
        {
            return SetInt64 ((string) null, -6, value);
        }

        /// <summary>
        /// Uses values.Length as the capacity. The native call may lower length, and only that many
        /// floats are copied back, leaving the rest of the array unchanged. The unmanaged buffer is
        /// freed after the copy.
        /// </summary>
        private void GetFloats (string name, int index, float[] values)
        {
            int otype = 7;
            int length = values.Length;
            IntPtr data = Marshal.AllocHGlobal (length * sizeof(float));
            Skin.TCMGetFields (_record, name, index, otype, data, ref length);
            Marshal.Copy (data, values, 0, length);
            Marshal.FreeHGlobal (data);
        }

        public void GetFloats (string name, float[] values)
        {
            GetFloats (name, 0, values);
        }

        public void GetFloats (Consts cname, float[] values)
        {
            GetFloats (string.Empty, (int) cname, values);
        }

        /// <summary>
        /// Copies the whole array into a temporary unmanaged buffer, sent with code 7 and the
        /// element count, then frees it.
        /// </summary>
        private void SetFloats (string name, int index, float[] values)
        {
            IntPtr data = Marshal.AllocHGlobal (values.Length * sizeof(float));
            Marshal.Copy (values, 0, data, values.Length);
            Skin.TCMSetFields (_record, name, index, 7, data, values.Length);
            Marshal.FreeHGlobal (data);
        }

        public void SetFloats (string name, float[] values)
        {
            SetFloats (name, 0, values);
        }

        public void SetFloats (Consts cname, float[] values)
        {
            SetFloats (string.Empty, (int) cname, values);
        }

        private double GetDouble (string name, int index)
        {
            int outType = 8;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMGetField (_record, name, index, ref outType, ref val);

            return val.d;
        }

        public double GetDouble (int index)
        {
            return GetDouble ((string) null, index);
        }

        public double GetDouble (string name)
        {
            return GetDouble (name, 0);
        }

        public double GetDouble (Consts cname)
        {
            return GetDouble (string.Empty, (int) cname);
        }

        private int SetDouble (string name, int index, double value)
        {
            Skin.TCMValue val = Skin.NULL;
            val.d= value;
            Skin.TCMSetField (_record, name, ref index, 8, ref val);

            return index;
        }

        public void SetDouble (string name, double value)
        {
            SetDouble (name, 0, value);
        }

        public void SetDouble (Consts cname, double value)
        {
            SetDouble (string.Empty, (int) cname, value);
        }

        public int AddDouble (double value)
        {
            return SetDouble ((string) null, -6, value);
        }

        /// <summary>
        /// Code 9 returns the raw pointer; unlike ToObject, nothing is wrapped or cached here.
        /// </summary>
        private IntPtr GetPointer (string name, int index)
        {
            int outType = 9;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMGetField (_record, name, index, ref outType, ref val);

            return val.p;
        }

        public IntPtr GetPointer (int index)
        {
            return GetPointer ((string) null, index);
        }

        private int SetPointer (string name, int index, IntPtr value)
        {
            Skin.TCMValue val = Skin.NULL;
            val.p = value;
            Skin.TCMSetField (_record, name, ref index, 9, ref val);

            return index;
        }

        public int AddPointer (IntPtr value)
        {
            return SetPointer (null, -6, value);
        }
		
        /// <summary>
        /// -outType &gt; 1 means at least one character: outType -1 is an empty string, and -6
        /// gives 5 characters. A non-negative outType also gives an empty string.
        /// </summary>
        private string GetString (string name, int index)
        {
            int outType = 10;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMGetField (_record, name, index, ref outType, ref val);

            return -outType > 1 ? Marshal.PtrToStringAnsi (val.p, -outType - 1) : string.Empty;
        }

        public string GetString (int index)
        {
            return GetString ((string) null, index);
        }

        public string GetString (string name)
        {
            return GetString (name, 0);
        }

        public string GetString (Consts cname)
        {
            return GetString (string.Empty, (int) cname);
        }

        /// <summary>
        /// Passes index 0 so that the joined query string is looked up as a name.
        /// </summary>
        public string GetString (params object[] query)
        {
            return GetString (Skin.QueryToString (query, null), 0);
        }

        /// <summary>
        /// A string is copied to unmanaged memory and freed after the call, and null goes as a
        /// zero pointer. An IntPtr is passed as-is and stays owned by the caller. Any other value
        /// is unboxed as int and stored as a constant (-3), so a boxed non-int throws
        /// InvalidCastException.
        /// </summary>
        public int SetString (string name, int index, object value)
        {
            Skin.TCMValue val = Skin.NULL;
            if (value is string || value == null) {
                val.p = Marshal.StringToHGlobalAnsi ((string) value);
                Skin.TCMSetField (_record, name, ref index, 10, ref val);
                Marshal.FreeHGlobal (val.p);
            }
            else if (value is IntPtr) {
                val.p = (IntPtr) value;
                Skin.TCMSetField (_record, name, ref index, 10, ref val);
            }
            else {
                val.i = (int) value;
                Skin.TCMSetField (_record, name, ref index, -3, ref val);
            }

            return index;
        }

        public void SetString (int index, string value)
        {
            SetString ((string) null, index, value);
        }

        public void SetString (string name, string value)
        {
            SetString (name, 0, (object) value);
        }

        public void SetString (Consts cname, string value)
        {
            SetString (string.Empty, (int) cname, (object) value);
        }

        public void SetString (Consts cname, Consts cvalue)
        {
            SetString (string.Empty, (int) cname, (object) cvalue);
        }

        public int AddString (string value)
        {
            return SetString ((string) null, -6, (object) value);
        }

        /// <summary>
        /// Same conversion as SetString(string, int, object), but the value goes through
        /// TCMAddField; the index written back is returned.
        /// </summary>
        public int AddString (string name, int index, object value)
        {
            Skin.TCMValue val = Skin.NULL;
            if (value is string || value == null) {
                val.p = Marshal.StringToHGlobalAnsi ((string) value);
                Skin.TCMAddField (_record, name, ref index, 10, ref val);
                Marshal.FreeHGlobal (val.p);
            }
            else if (value is IntPtr) {
                val.p = (IntPtr) value;
                Skin.TCMAddField (_record, name, ref index, 10, ref val);
            }
            else {
                val.i = (int) value;
                Skin.TCMAddField (_record, name, ref index, -3, ref val);
            }

            return index;
        }

        public int AddString (Consts cname, string value)
        {
            return AddString (string.Empty, (int) cname, (object) value);
        }

        public int AddString (Consts cname, Consts cvalue)
        {
            return AddString (string.Empty, (int) cname, (object) cvalue);
        }

        public int IndexOf (Record record)
        {
            int otype = 12;
            Skin.TCMValue val = Skin.NULL;
            val.p = record._record;
            // Index -5 asks this record for the position of the argument, which comes back in val.i.
            Skin.TCMGetField (_record, null, -5, ref otype, ref val);

            return val.i;
        }

        private Dictionary<IntPtr, object> _cache = null;

        /// <summary>
        /// Returns the cached object for the pointer when there is one. Otherwise it wraps the
        /// pointer in a new Record created from code 9 and stores it under that pointer. When the
        /// dictionary does not exist yet, it is created and the lookup is skipped.
        /// </summary>
        private object CacheRecord (Skin.TCMValue val)
        {
            object obj = null;

            if (_cache == null)
                _cache = new Dictionary<IntPtr, object>();
            else if (_cache.TryGetValue (val.p, out obj))
                return obj;
            
            obj = new Record (Skin.TCMCreateRecord (9, ref val, 0));
            _cache[val.p] = obj;

            return obj;
        }

        /// <summary>
        /// Reads the field as code 12 and goes through CacheRecord, so two reads of the same nested
        /// record return one instance, which this record's Dispose later disposes. The as-cast
        /// yields null if the cache holds a non-Record under that pointer.
        /// </summary>
        private Record GetRecord (string name, int index)
        {
            int outType = 12;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMGetField (_record, name, index, ref outType, ref val);

            return val.p != IntPtr.Zero ? CacheRecord (val) as Record : null;
        }

        public Record GetRecord (int index)
        {
            return GetRecord ((string) null, index);
        }

        public Record GetRecord (string name)
        {
            return GetRecord (name, 0);
        }

        public Record GetRecord (Consts cname)
        {
            return GetRecord (string.Empty, (int) cname);
        }

        /// <summary>
        /// TCMCopyField returns a new handle, which is wrapped but not cached. It is therefore not
        /// disposed with this record, and whoever holds it must dispose it.
        /// </summary>
        private Record CopyRecord (string name, int index)
        {
            int outType = 12;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMCopyField (_record, name, index, ref outType, ref val);

            return val.p != IntPtr.Zero ? new Record (val.p) : null;
        }

        public Record CopyRecord (int index)
        {
            return CopyRecord ((string) null, index);
        }

        public Record CopyRecord (string name)
        {
            return CopyRecord (name, 0);
        }

        public Record CopyRecord (Consts cname)
        {
            return CopyRecord (string.Empty, (int) cname);
        }

        /// <summary>
        /// After storing the handle, reads the field back at the written index when the stored
        /// Record has a cache. The Record is then keyed under the returned pointer, so later
        /// GetRecord calls get this same instance with its cached values.
        /// </summary>
        private void SetRecord (string name, int index, Record record)
        {
            Skin.TCMValue val = Skin.NULL;
            val.p = record._record;
            Skin.TCMSetField (_record, name, ref index, 12, ref val);
			
            if (record._cache != null) {
                var itype = 12;
                Skin.TCMGetField (_record, null, index, ref itype, ref val);
                if (_cache == null)
                    _cache = new Dictionary<IntPtr, object>();

                _cache[val.p] = record;
            }
        }
		
        public void SetRecord (int index, Record record)
        {
            SetRecord ((string) null, index, record);
        }

        public void SetRecord (string name, Record record)
        {
            SetRecord (name, 0, record);
        }

        public void SetRecord (Consts cname, Record record)
        {
            SetRecord (string.Empty, (int) cname, record);
        }

        public void AddRecord (Record record)
        {
            SetRecord ((string) null, -6, record);
        }

        #endregion // Key/value get/set

		
        #region Fields get/set

        /// <summary>
        /// Requests code -1 so that the native side reports the field's own type, and ToObject
        /// boxes the value.
        /// </summary>
        private object GetField (string name, int index)
        {
            int outType = -1;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMGetField (_record, name, index, ref outType, ref val);

            return ToObject (outType, val);
        }

        public object GetField (int index)
        {
            return GetField ((string) null, index);
        }

        public object GetField (string name)
        {
            return GetField (name, 0);
        }

        public object GetField (Consts cname)
        {
            return GetField (string.Empty, (int) cname);
        }

        /// <summary>
        /// Code 0 means ToValue could not convert the value. In that case a temporary native record
        /// is created and the managed object is cached under its pointer. The field is set as code
        /// 12 with that pointer, and the temporary record is deleted. For a Record, the field is
        /// set, and the stored pointer is read back at the returned index to key the cache, so
        /// GetRecord returns the same instance. Other values are set directly, and any string
        /// buffer is freed.
        /// </summary>
        private int SetField (string name, int index, object value)
        {
            Skin.TCMValue val = Skin.NULL;
            int otype = ToValue (value, ref val);
            switch (otype) {
            case 0:
                IntPtr record = Skin.TCMCreateRecord(0, ref val, 0);
                val.p = record;
                if (_cache == null)
                    _cache = new Dictionary<IntPtr, object> ();

                _cache[val.p] = value;
                
                Skin.TCMSetField (this._record, name, ref index, 12, ref val);
                Skin.TCMDeleteRecord (record);
              break;
            case 12:
                Skin.TCMSetField (this._record, name, ref index, otype, ref val);
                Skin.TCMGetField (this._record, null, index, ref otype, ref val);
                if (_cache == null)
                    _cache = new Dictionary<IntPtr, object> ();

                _cache[val.p] = value;
              break;
            default:
                Skin.TCMSetField (this._record, name, ref index, otype, ref val);
                if (otype == 10)
                    Marshal.FreeHGlobal (val.p);
              break;
            }
            return index;
        }

        public void SetField (string name, object value)
        {
            SetField (name, 0, value);
        }

        public void SetField (Consts cname, object value)
        {
            SetField (string.Empty, (int) cname, value);
        }
        
        public void AddField (object value)
        {
          SetField ((string) null, -6, value);
        }

        /// <summary>
        /// Moves a field within this same record with the flag true and returns the index written
        /// back.
        /// </summary>
        public int DuplicateField (int index)
        {
            Skin.TCMMoveField (_record, null, ref index, _record, true);

            return index;
        }
        
        /// <summary>
        /// Sends this record's fields to the argument with flag false. MakeAliasesFor runs the
        /// other way, from the argument into this record, with flag true.
        /// </summary>
        public void MoveFieldsTo (Record record)
        {
            Skin.TCMMoveAllFields (_record, record._record, false);
        }

        public void MakeAliasesFor (Record record)
        {
            Skin.TCMMoveAllFields (record._record, _record, true);
        }

        /// <summary>
        /// A set with code 0 and a null value removes the field. Remove(name) and Remove(Consts) do
        /// the same using index 0 or the constant.
        /// </summary>
        public void RemoveAt (int index)
        {
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMSetField (_record, (string) null, ref index, 0, ref val);
        }
        
        public void Remove (string name)
        {
            int index = 0;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMSetField (_record, name, ref index, 0, ref val);
        }

        public void Remove (Consts cname)
        {
            int index = (int) cname;
            Skin.TCMValue val = Skin.NULL;
            Skin.TCMSetField (_record, string.Empty, ref index, 0, ref val);
        }
		
        #endregion // Fields get/set

		
        #region Asset I/O
        
        /// <summary>
        /// The record is returned whatever TCMLoadRecord reports. Load returns true only when it
        /// reports 0.
        /// </summary>
        public static Record FromFile (string path, int translatorClass)
        {
            Record record = new Record ();
            Skin.TCMLoadRecord (record._record, path, translatorClass);

            return record;
        }

        public bool Load (string path, int translatorClass)
        {
            return Skin.TCMLoadRecord (_record, path, translatorClass) == 0;
        }
        
        public void Save (string path, int translatorClass)
        {
            Skin.TCMSaveRecord (_record, path, translatorClass);
        }
        
        #endregion // Asset I/O

        #region Environment

        /// <summary>
        /// Passes the factors array and a null third argument straight to the native call.
        /// </summary>
        public void CollectEnvironment (params Consts[] factors)
        {
            Skin.TCMCollectEnvironment (_record, factors, null);
        }

        /// <summary>
        /// Updates the record's field first, storing a non-null value or removing the field for
        /// null, and only then passes the factor to the native side.
        /// </summary>
        public void OverrideEnvironment (Consts factor, object value)
        {
            if (value != null) {
                SetField (factor, value);
            } else {
                Remove (factor);
            }
            Skin.TCMOverrideEnvironment (_record, factor, null);
        }        

        #endregion // Environment

        /// <summary>
        /// The native handle, zeroed by Dispose or the finalizer. Resource.Export and FromPort's
        /// callers read it directly.
        /// </summary>
        public IntPtr _record;
    }
}
