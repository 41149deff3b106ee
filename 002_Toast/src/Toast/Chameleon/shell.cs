/*
 * Lets C# code build values, load classes, read fields and call methods on the ObjC or Java side
 * through the Skin calls. A Shell owns one Record and tracks every Var created against it. Each
 * Var is an index into that record, and disposing the Shell disposes the tracked Vars before the
 * record. The static ObjC and Java entry points create a temporary Shell, run a delegate and
 * dispose the Shell, so anything that must outlive the call is copied out with Move into a fresh
 * Shell. ObjectVar loads FieldVar and MethodVar handles, whose Get and Call pass the target and
 * member indices to the invoke and wrap the returned index by the requested type code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Toast.Chameleon
{
    public class Shell : IDisposable
    {
		/// <summary>
		/// Delegates run by the static ObjC and Java entry points: Expression and Expression0
		/// receive the temporary Shell, while Expression1 to Expression4 receive Vars built from
		/// fields 0 to 3 of a record the caller supplies.
		/// </summary>
		public delegate void    Expression( Shell shell );
		public delegate Var     Expression0( Shell shell );
		public delegate Var     Expression1( Var arg0 );
		public delegate Var     Expression2( Var arg0, Var arg1 );
		public delegate Var     Expression3( Var arg0, Var arg1, Var arg2 );
		public delegate Var     Expression4( Var arg0, Var arg1, Var arg2, Var arg3 );

		#region static Shell.Plugin
		/// <summary>
		/// Holds one platform object as _plugin and runs delegates against a moved copy of it in
		/// that copy's own Shell, so the copy and everything created in that Shell are released
		/// when the call ends.
		/// </summary>
		public class Plugin : IDisposable
		{
			public delegate void  Expression( Var instance );
			public delegate Var   Expression0( Var instance );

			/// <summary>
			/// Owned by this Plugin: Move replaces it and disposes the previous value, and Dispose
			/// frees it.
			/// </summary>
			public Var    _plugin;
			private Var   _instance;


			public Plugin() { }


			/// <summary>
			/// A null argument, or one equal to the current value (same reference or same pointer
			/// read from its record), is ignored. This keeps the held value from being disposed and
			/// then moved from. Otherwise the old value is disposed and a moved copy is kept.
			/// </summary>
			public void Move( Var plugin )
			{
				if ( plugin != null && !plugin.Equals( _plugin ) )
				{
					if ( _plugin != null ) _plugin.Dispose();
					_plugin = plugin.Move();
				}
			}

			~Plugin()
			{
				Dispose();
			}

			public void Dispose()
			{
				// Setting the field to null after disposing makes a second call do nothing, for
				// example the finalizer running after an explicit Dispose.
				if ( _plugin != null )
				{
					if ( !_plugin.IsNull() ) _plugin.Dispose();
					_plugin = null;
				}
			}

			#region ObjC
			/// <summary>
			/// Like the static ObjC entry points, this is removed from the caller's build unless
			/// UNITY_IPHONE is defined there, argument evaluation included. The delegate gets the
			/// moved instance, and the using block then disposes that instance's Shell.
			/// </summary>
			[Conditional("UNITY_IPHONE")]
			public void ObjC( Expression e )
			{
				using ( Shell shell = Instantiate() ) { e(_instance); }
			}

			/// <summary>
			/// Namespace.Expression takes an object, so the instance Var is passed, and a Namespace
			/// built from it resolves its Shell through the Var.
			/// </summary>
			[Conditional("UNITY_IPHONE")]
			public void ObjC( Namespace.Expression e )
			{
				using ( Shell shell = Instantiate() ) { e(_instance); }
			}

			/// <summary>
			/// Conditional methods must return void, so the result comes back through ref. It is
			/// moved into a new Shell before the using block disposes the instance's Shell, and it
			/// keeps its prior value when the call is compiled out.
			/// </summary>
			[Conditional("UNITY_IPHONE")]
			public void ObjC( Expression0 e, ref Var result )
			{
				using ( Shell shell = Instantiate() ) { result = e(_instance).Move(); }
			}

			[Conditional("UNITY_IPHONE")]
			public void ObjC( Namespace.Expression e, ref Var result )
			{
				using ( Shell shell = Instantiate() ) { result = e(_instance).Move(); }
			}
			#endregion ObjC

			#region Java
			/// <summary>
			/// Same as the ObjC overloads above, but built only when UNITY_ANDROID is defined.
			/// </summary>
			[Conditional("UNITY_ANDROID")]
			public void Java( Expression e )
			{
				using ( Shell shell = Instantiate() ) { e(_instance); }
			}

			[Conditional("UNITY_ANDROID")]
			public void Java( Namespace.Expression e )
			{
				using ( Shell shell = Instantiate() ) { e(_instance); }
			}

			[Conditional("UNITY_ANDROID")]
			public void Java( Expression0 e, ref Var result )
			{
				using ( Shell shell = Instantiate() ) { result = e(_instance).Move(); }
			}

			[Conditional("UNITY_ANDROID")]
			public void Java( Namespace.Expression e, ref Var result )
			{
				using ( Shell shell = Instantiate() ) { result = e(_instance).Move(); }
			}
			#endregion Java

			/// <summary>
			/// Moves _plugin into a fresh Shell and keeps that copy as _instance for the delegate.
			/// Disposing the returned Shell releases the copy while _plugin stays held. A _plugin
			/// that is a null Var yields the shared NullVar.
			/// </summary>
			private Shell Instantiate()
			{
				_instance = ( !_plugin.IsNull() ? _plugin.Move() : NullVar );
				return _instance._shell;
			}

			/// <summary>
			/// Prefers the live instance's Shell while a call is running, and falls back to the
			/// held plugin's Shell otherwise.
			/// </summary>
			public Shell shell { get{ return ( ( _instance != null && !_instance.IsNull() ) ? _instance._shell : _plugin._shell ); } }
		}

		/// <summary>
		/// Base for typed wrappers over a class or object Var. Subclasses expose platform members
		/// through the Callable and Delegatable delegates that Method and Target produce.
		/// </summary>
		public class Namespace
		{
			public delegate Var     Expression( object shell );
			public delegate Var     Expression0<NsType>( NsType ns ) where NsType : Namespace;
			public delegate void    Expression<NsType>( NsType ns ) where NsType : Namespace;

			public delegate Var       Callable( params object[] args );
			public delegate NsType    Delegatable<NsType>( params object[] args ) where NsType : Namespace;

			private Shell _shell;
			private Var   _var;

			protected Namespace() { }
			/// <summary>
			/// Accepts either a Shell or a Var as object. Anything that is not a Shell is cast to
			/// Var, so any other type throws InvalidCastException.
			/// </summary>
			protected Namespace( object shell )
			{ if ( shell is Shell ) _shell = (Shell)shell; else _var = (Var)shell; }

			/// <summary>
			/// Resolves to the Shell given directly, or else to the Shell of the wrapped Var.
			/// </summary>
			public Shell sh { get{ return ( _shell ?? _var._shell ); } }

			/// <summary>
			/// Creates a wrapper of the requested type around the class that this wrapper's Shell
			/// loads by name.
			/// </summary>
			protected NsType Class<NsType>( string name ) where NsType : Namespace, new()
			{ NsType ns = new NsType(); ns._var = sh.Class( name ); return ns; }

			/// <summary>
			/// Keeps the looked-up method Var as a field so the returned delegate can call it
			/// repeatedly. Each call converts its arguments as MethodVar.Call does.
			/// </summary>
			private class CallWrapper
			{
				private Var _method;
				public CallWrapper( Var method ) { _method = method; }
				public Var Call( params object[] args )
				{ return _method.Call( args ); }
			}

			/// <summary>
			/// Same as CallWrapper, but requests the result with the type code mapped from RetType.
			/// </summary>
			private class CallWrapper<RetType>
			{
				private Var _method;
				public CallWrapper( Var method ) { _method = method; }
				public Var Call( params object[] args )
				{ return _method.Call<RetType>( args ); }
			}

			/// <summary>
			/// The method is looked up once here, and every call of the returned delegate reuses
			/// that same MethodVar.
			/// </summary>
			protected Callable Method( string name )
			{ return ( new CallWrapper( _var.Method( name ) ) ).Call; }

			protected Callable Method<RetType>( string name )
			{ return ( new CallWrapper<RetType>( _var.Method( name ) ) ).Call; }


			/// <summary>
			/// Calls the method and wraps the resulting Var in a new NsType, so a member returning
			/// another object yields a typed wrapper.
			/// </summary>
			private class DelegateWrapper<NsType> where NsType : Namespace, new()
			{
				private Var _method;
				public DelegateWrapper( Var method ) { _method = method; }
				public NsType Delegate( params object[] args )
				{ NsType ns = new NsType(); ns._var = _method.Call( args ); return ns; }
			}

			protected Delegatable<NsType> Target<NsType>( string name ) where NsType : Namespace, new()
			{ return ( new DelegateWrapper<NsType>( _var.Method( name ) ) ).Delegate; }
		}
		#endregion static Shell.Plugin

		#region static Shell.Var, static Shell.ObjectVar, static Shell.MethodVar
		/// <summary>
		/// Handle to one field of its Shell's record: _pointer is the field index, and a negative
		/// index marks a null or disposed Var. Every constructed Var registers itself with its
		/// Shell so the Shell can dispose it.
		/// </summary>
		public class Var : IDisposable
		{
			internal Shell _shell;
			internal int _pointer;
			/// <summary>
			/// Passed to each Skin call, with the member-specific flag ORed in.
			/// </summary>
			internal int _flags;

			private static readonly IntPtr NullRecord = IntPtr.Zero;
			/// <summary>
			/// Shared null value that failed lookups return. Its pointer is -1, so IsNull is true
			/// and disposing it removes nothing from a record.
			/// </summary>
			public static Var _null = new Var( new Shell(0), -1, 0 );

			public   Var( Shell shell, int pointer, int flags ) { _shell = shell; if ( _shell != null ) _shell._vars.Add( this ); _pointer = pointer; _flags = flags; }
			/// <summary>
			/// Wraps an existing record field, choosing ObjectVar when the record reports an object
			/// type at that index. For example, an object at field 1 gives an ObjectVar flagged
			/// OBJECT_FLAG_FREE_SHELL, and any other type gives a plain Var.
			/// </summary>
			public static Var From( Shell shell, int pointer )            { return ( ( shell._record.GetType( pointer ) != (int)Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT ) ? new Var( shell, pointer, shell._flags ) : new ObjectVar( shell, pointer, shell._flags | (int)Skin.chameleon_flags_t.OBJECT_FLAG_FREE_SHELL ) ); }

			/// <summary>
			/// Removes the field only while the record handle is live, unregisters from the Shell
			/// and sets the pointer to -1. _shell is left set, which Replace relies on after
			/// disposing.
			/// </summary>
			public virtual void Dispose()
			{
				if ( _shell != null )
				{
					if ( !IsNull() && _shell._record != null && _shell._record._record != NullRecord ) _shell._record.RemoveAt( _pointer );
					_shell._vars.Remove( this );
				}
				_pointer = -1;
			}

			/// <summary>
			/// Two Vars are equal when they are the same object or when their fields resolve to the
			/// same pointer, even across different Shells. GetHashCode hashes that same pointer to
			/// stay consistent with this.
			/// </summary>
			public override bool Equals(object obj)
			{
				Var v = ( obj as Var );
				return ( v != null && ( v == this || _shell._record.GetPointer( _pointer ) == v._shell._record.GetPointer( v._pointer ) ) );
			}

			public override int GetHashCode()
			{
				return _shell._record.GetPointer( _pointer ).GetHashCode();
			}

			/// <summary>
			/// Duplicates the field into a Var registered with a new Shell built from this one, so
			/// the result survives disposal of the current Shell. A Var without a Shell moves to
			/// the shared null value.
			/// </summary>
			public virtual Var Move() { return ( ( _shell != null ) ? new Var( new Shell( _shell ), _shell._record.DuplicateField( _pointer ), _flags ) : _null ); }

			public bool IsNull() { return ( _pointer < 0 ); }

			/// <summary>
			/// Type code used by the parameterless Get and Call. Only FieldVar and MethodVar report
			/// a loaded type; a plain Var reports -1.
			/// </summary>
			public virtual int Type { get{ return -1; } }

			/// <summary>
			/// Field, Method, Get and Call only do something on the subclasses that override them.
			/// On a plain Var they log a message and return the null value.
			/// </summary>
			public virtual Var Field( string field ) { Console.WriteLine( "Not an object!" ); return _null; }

			public Var Get() { return Get( Type ); }
			public Var Get<RetType>() { return Get( ToIndex( typeof( RetType ) ) ); }
			protected virtual Var Get( int type ) { Console.WriteLine( "Not a field!" ); return _null; }

			public virtual Var Method( string method ) { Console.WriteLine( "Not an object!" ); return _null; }

			public Var Call( params object[] args ) { return Call( Type, args ); }
			public Var Call<RetType>( params object[] args ) { return Call( ToIndex( typeof( RetType ) ), args ); }
			protected virtual Var Call( int type, object[] args ) { Console.WriteLine( "Not a method!" ); return _null; }

			/// <summary>
			/// Reads the field and then disposes this Var, so the Var cannot be used afterwards.
			/// The converter overload runs before disposal, so the converter still sees a live
			/// field.
			/// </summary>
			public object Return() { object v = _shell._record.GetField( _pointer ); Dispose(); return v; }
			public RetType Return<RetType>( Converter<Var, RetType> converter ) { RetType v = converter(this); Dispose(); return v; }

			/// <summary>
			/// Reads element index through an INDEX invoke with arguments [this, index] and a count
			/// of 1. On success the result is wrapped by the requested type; otherwise NullVar is
			/// returned. The temporary index Var is disposed on leaving the using block, after the
			/// result has been built.
			/// </summary>
			public Var Index( int type, int index )
			{
				int ptr = -1;
				using ( Var iVar = _shell.Integer( index ) )
				{ if ( Skin.TCMInvokeShell( _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_INDEX, _shell._record._record, new int[] { _pointer, iVar._pointer }, 1, type, ref ptr ) == (int)Skin.chameleon_result_t.CHAMELEON_RESULT_OK )
				switch ( (Skin.chameleon_type_t)type )
				{
					case Skin.chameleon_type_t.CHAMELEON_TYPE_BOOLEAN:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_INTEGER:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_LONG:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_DOUBLE:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_STRING:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_RECORD:
						return new Var( _shell, ptr, _shell._flags );
					case Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT:
						return new ObjectVar( _shell, ptr, _shell._flags | (int)Skin.chameleon_flags_t.OBJECT_FLAG_FREE_SHELL );
					default: break;
				} }
				return NullVar;
			}

			/// <summary>
			/// Keys of type int, long and string become temporary Vars, and a Var key is used as
			/// given. Any other key returns NullVar without invoking.
			/// </summary>
			public Var Index( int type, object key )
			{
				Var v = NullVar;
				Var k;
				if      ( key is Int32  ) k = _shell.Integer( (int)key );
				else if ( key is Int64  ) k = _shell.Long( (long)key );
				else if ( key is String ) k = _shell.String( (string)key );
				else if ( key is Var ) k = (Var)key;
				else return v;

				int ptr = -1;
				if ( Skin.TCMInvokeShell( _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_INDEX, _shell._record._record, new int[] { _pointer, k._pointer }, 1, type, ref ptr ) == (int)Skin.chameleon_result_t.CHAMELEON_RESULT_OK )
				switch ( (Skin.chameleon_type_t)type )
				{
					case Skin.chameleon_type_t.CHAMELEON_TYPE_BOOLEAN:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_INTEGER:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_LONG:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_DOUBLE:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_STRING:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_RECORD:
						v = new Var( _shell, ptr, _shell._flags );
						break;
					case Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT:
						v = new ObjectVar( _shell, ptr, _shell._flags | (int)Skin.chameleon_flags_t.OBJECT_FLAG_FREE_SHELL );
						break;
					default: break;
				}

				// Only a temporary key is disposed. A Var passed in stays owned by the caller.
				if ( k != key ) k.Dispose();
				return v;
			}

			/// <summary>
			/// Reads indices 0, 1, 2 and so on until Index returns a null Var, so the first failing
			/// index ends the list; three elements give indices 0 to 2 and a stop at 3. Each
			/// element is disposed after conversion, so the converter must copy what it needs
			/// rather than keep the Var.
			/// </summary>
			public List<ElemType> ConvertAll<ElemType>( Converter<Var, ElemType> converter )
			{
				List<ElemType> list = new List<ElemType>();
				int type = ToIndex( typeof( ElemType ) );
				int i = 0;
				for ( ; ; )
				{
				using ( Var elem = Index( type, i ) )
				{
					if ( elem.IsNull() ) break;
					list.Add( converter( elem ) );
				}
				i++; }
				return list;
			}

			public List<ElemType> ToList<ElemType>() where ElemType : Plugin, new()
			{
				List<ElemType> list = new List<ElemType>();
				int i = 0;
				for ( ; ; )
				{
				using ( Var elem = Index( (int)Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT, i ) )
				{
					if ( elem.IsNull() ) break;
					// The element is disposed at the end of the using block, so the plugin keeps a
					// moved copy instead.
					ElemType plugin = new ElemType(); plugin._plugin = elem.Move();
					list.Add( plugin );
				}
				i++; }
				return list;
			}

			/// <summary>
			/// Calls keySet on this map and walks the result by index, as ConvertAll does. Each key
			/// Var is passed to Index as an object so Index leaves it undisposed, and keys whose
			/// value is null are skipped. Converted keys must be distinct, or Dictionary.Add
			/// throws.
			/// </summary>
			public Dictionary<KeyType, ValType> ConvertAll<KeyType, ValType>( Converter<Var, KeyType> keyConv, Converter<Var, ValType> valConv )
			{
				Dictionary<KeyType, ValType> dict = new Dictionary<KeyType, ValType>();
				Var keyIter = Method( "keySet" ).Call();
				int type = ToIndex( typeof( ValType ) );
				int i = 0;
				for ( ; ; )
				{
				using ( Var key = keyIter.Index( (int)Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT, i ) )
				{
					if ( key.IsNull() ) break;
				using ( Var val = Index( type, (object)key ) )
				{
					if ( !val.IsNull() ) dict.Add( keyConv( key ), valConv( val ) );
				} }
				i++; }
				return dict;
			}

			/// <summary>
			/// Looks up each given key in order. The first key with a null value ends the loop, so
			/// later keys are never read.
			/// </summary>
			public Dictionary<KeyType, ValType> ConvertAll<KeyType, ValType>( List<KeyType> keys, Converter<Var, ValType> converter )
			{
				Dictionary<KeyType, ValType> dict = new Dictionary<KeyType, ValType>();
				int type = ToIndex( typeof( ValType ) );
				foreach ( KeyType key in keys )
				{
					using ( Var val = Index( type, key ) )
					{
						if ( val.IsNull() ) break;
						dict.Add( key, converter( val ) );
					}
				}
				return dict;
			}

			/// <summary>
			/// Each conversion reads the field with the matching record getter. A Var without a
			/// Shell gives false, 0, 0L, 0d or null.
			/// </summary>
			public static implicit operator bool(Var var) { return ( ( var._shell != null ) ? var._shell._record.GetBool(var._pointer) : false ); }
			public static implicit operator int(Var var) { return ( ( var._shell != null ) ? var._shell._record.GetInt32(var._pointer) : 0 ); }
			public static implicit operator long(Var var) { return ( ( var._shell != null ) ? var._shell._record.GetInt64(var._pointer) : 0L ); }
			public static implicit operator double(Var var) { return ( ( var._shell != null ) ? var._shell._record.GetDouble(var._pointer) : 0d ); }
			public static implicit operator string(Var var) { return ( ( var._shell != null ) ? var._shell._record.GetString(var._pointer) : null ); }
			public static implicit operator Record(Var var) { return ( ( var._shell != null ) ? new Record( var._shell._record.GetRecord(var._pointer) ) : null ); }
			/// <summary>
			/// Reads the raw field and makes a Resource only for long or object values. Any other
			/// type gives null.
			/// </summary>
			public static implicit operator Resource(Var var)
			{
				if ( var._shell == null ) return null;
				int type = -1;
				Skin.TCMValue value = Skin.NULL;
				Skin.TCMGetField( var._shell._record._record, null, var._pointer, ref type, ref value );
				switch ( (Skin.chameleon_type_t)type )
				{
					case Skin.chameleon_type_t.CHAMELEON_TYPE_LONG:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT:
						return new Resource( Skin.TCMCreateResource( type, ref value, 0 ) );
					default: return null;
				}
			}
			public static implicit operator IntPtr(Var var) { return ( ( var._shell != null && var._shell._record != null ) ? var._shell._record.GetPointer(var._pointer) : IntPtr.Zero ); }
			/// <summary>
			/// Calls getTime and adds the result as milliseconds to 1970-01-01 00:00; for example,
			/// 86400000 gives 1970-01-02. A null Var gives that epoch itself, and the result's Kind
			/// is Unspecified.
			/// </summary>
			public static explicit operator DateTime(Var var)
			{
				DateTime date = new DateTime( 1970, 1, 1, 0, 0, 0 );
				if ( !var.IsNull() ) date = date.AddMilliseconds( (long)( var.Method( "getTime" ).Call<long>() ) );
				return date;
			}
		}

		/// <summary>
		/// Var for an object value that can load fields and methods. Its Dispose first clears the
		/// object through TCMClearShell while the record handle is non-zero, and then frees the
		/// field.
		/// </summary>
		public class ObjectVar : Var
		{
			public   ObjectVar( Shell shell, int pointer, int flags ) : base( shell, pointer, flags ) { }
			public override void Dispose()
			{ if ( _shell._record._record != IntPtr.Zero ) Skin.TCMClearShell( _flags, _shell._record._record, _pointer ); base.Dispose(); }

			/// <summary>
			/// Overridden so the moved copy stays an ObjectVar and can still load fields and
			/// methods.
			/// </summary>
			public override Var Move() { return ( ( _shell != null ) ? new ObjectVar( new Shell( _shell ), _shell._record.DuplicateField( _pointer ), _flags ) : _null ); }

			/// <summary>
			/// Loads the named field with arguments [object, name] and a count of 0. The call may
			/// change type from its object default, and the FieldVar keeps that value as its Type.
			/// The temporary name Var is freed right after the load.
			/// </summary>
			public override Var Field( string field )
			{ int type = (int)Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT; int ptr = -1;
				using ( Var fieldVar = _shell.String(field) )
				{ Skin.TCMLoadShell( _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_GET_FIELD, _shell._record._record, new int[] { _pointer, fieldVar._pointer }, 0, ref type, ref ptr ); }
				return new FieldVar( this, ptr, _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_GET_FIELD, type ); }

			/// <summary>
			/// Same pattern as Field but with GET_METHOD. The resulting MethodVar keeps this object
			/// as its target for later calls.
			/// </summary>
			public override Var Method( string method )
			{ int type = (int)Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT; int ptr = -1;
				using ( Var methodVar = _shell.String(method) )
				{ Skin.TCMLoadShell( _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_GET_METHOD, _shell._record._record, new int[] { _pointer, methodVar._pointer }, 0, ref type, ref ptr ); }
				return new MethodVar( this, ptr, _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_GET_METHOD, type ); }
		}

		/// <summary>
		/// Loaded field bound to the object it came from. Reading it needs both indices, so _target
		/// must stay alive while the field is in use.
		/// </summary>
		public class FieldVar : Var
		{
			internal ObjectVar _target;
			internal int _type;

			public   FieldVar( ObjectVar target, int pointer, int flags, int type ) : base( target._shell, pointer, flags ) { _target = target; _type = type; }

			/// <summary>
			/// Moves the target as well, and the base constructor takes the moved target's Shell,
			/// so the field and its target end up in the same new Shell.
			/// </summary>
			public override Var Move() { return ( ( _shell != null ) ? new FieldVar( (ObjectVar)_target.Move(), _shell._record.DuplicateField( _pointer ), _flags, _type ) : _null ); }

			public override int Type { get{ return _type; } }

			/// <summary>
			/// The requested type decides how the result is wrapped, as in MethodVar.Call.
			/// </summary>
			protected override Var Get( int type )
			{ int ptr = -1;
				if ( Skin.TCMInvokeShell( _flags, _shell._record._record, new int[] { _target._pointer, _pointer }, 0, type, ref ptr ) == (int)Skin.chameleon_result_t.CHAMELEON_RESULT_OK )
				switch ( (Skin.chameleon_type_t)type )
				{
					case Skin.chameleon_type_t.CHAMELEON_TYPE_BOOLEAN:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_INTEGER:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_LONG:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_DOUBLE:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_STRING:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_RECORD:
						return new Var( _shell, ptr, _shell._flags );
					case Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT:
						return new ObjectVar( _shell, ptr, _shell._flags | (int)Skin.chameleon_flags_t.OBJECT_FLAG_FREE_SHELL );
					default: break;
				}
				return NullVar;
			}
		}

		/// <summary>
		/// Loaded method bound to its target object. Call passes both indices ahead of the
		/// arguments.
		/// </summary>
		public class MethodVar : Var
		{
			internal ObjectVar _target;
			internal int _type;

			public   MethodVar( ObjectVar target, int pointer, int flags, int type ) : base( target._shell, pointer, flags ) { _target = target; _type = type; }

			public override Var Move() { return ( ( _shell != null ) ? new MethodVar( (ObjectVar)_target.Move(), _shell._record.DuplicateField( _pointer ), _flags, _type ) : _null ); }

			public override int Type { get{ return _type; } }

			/// <summary>
			/// Argument slots follow [target, method]. For example, Call(5, "x") builds four slots,
			/// the last two being new record fields, with a count of 2. Null and unsupported
			/// argument types become -1, and Var arguments pass their own index.
			/// </summary>
			protected override Var Call( int type, object[] args )
			{
				int ptr = -1;
				int[] arr = new int[args.Length + 2]; arr[0] = _target._pointer; arr[1] = _pointer;
				for ( int i = 0; i < args.Length; i++ ) {
				if      ( args[i] == null      ) arr[i + 2] = -1;
				else if ( args[i] is Boolean   ) arr[i + 2] = _shell._record.AddBool( (Boolean)args[i] );
				else if ( args[i] is Int32     ) arr[i + 2] = _shell._record.AddInt32( (Int32)args[i] );
				else if ( args[i] is Int64     ) arr[i + 2] = _shell._record.AddInt64( (Int64)args[i] );
				else if ( args[i] is Double    ) arr[i + 2] = _shell._record.AddDouble( (Double)args[i] );
				else if ( args[i] is IntPtr    ) arr[i + 2] = _shell._record.AddPointer( (IntPtr)args[i] );
				else if ( args[i] is String    ) arr[i + 2] = _shell._record.AddString( (String)args[i] );
				else if ( args[i] is Var ) arr[i + 2] = ((Var)args[i])._pointer;
				else arr[i + 2] = -1; }
				Skin.TCMInvokeShell( _flags, _shell._record._record, arr, args.Length, type, ref ptr );
				// Frees only the fields added above. Var arguments and -1 slots are left alone, so
				// the caller keeps its Vars.
				for ( int i = 0; i < args.Length; i++ ) if ( args[i] != null && !(args[i] is Var) && arr[i + 2] >= 0 ) _shell._record.RemoveAt( arr[i + 2] );
				// Unlike Index and FieldVar.Get, success here is judged by a non-negative result
				// index, not by the returned result code.
				if ( ptr >= 0 ) switch ( (Skin.chameleon_type_t)type )
				{
					case Skin.chameleon_type_t.CHAMELEON_TYPE_BOOLEAN:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_INTEGER:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_LONG:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_DOUBLE:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_STRING:
					case Skin.chameleon_type_t.CHAMELEON_TYPE_RECORD:
						return new Var( _shell, ptr, _shell._flags );
					case Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT:
						return new ObjectVar( _shell, ptr, _shell._flags | (int)Skin.chameleon_flags_t.OBJECT_FLAG_FREE_SHELL );
					default: break;
				}
				return NullVar;
			}
		}

		/// <summary>
		/// Var produced by the Callback methods, always carrying GET_CALLBACK in its flags.
		/// </summary>
		public class CallbackVar : Var
		{
			public CallbackVar( Shell shell, int pointer, int flags ) : base( shell, pointer, flags ) { }
		}

		
		/// <summary>
		/// Each creates a new record field and a Var registered with this Shell, which frees it on
		/// Dispose if the caller has not.
		/// </summary>
		public Var Integer( int i )   { return new Var( this, _record.AddInt32( i ), _flags ); }
		public Var Long( long l )     { return new Var( this, _record.AddInt64( l ), _flags ); }
		public Var String( string s ) { return new Var( this, _record.AddString( s ), _flags ); }

		/// <summary>
		/// Disposes the old Var, then reuses its Shell, which Dispose leaves set, to hold the
		/// pointer as a new ObjectVar in the same ref slot.
		/// </summary>
		public static void Replace( ref Var target, IntPtr value )
		{ target.Dispose(); target = new ObjectVar( target._shell, target._shell._record.AddPointer( value ), target._shell._flags | (int)Skin.chameleon_flags_t.OBJECT_FLAG_FREE_SHELL ); }



		/// <summary>
		/// Loads a class by name. The returned ObjectVar carries GET_CLASS in its flags rather than
		/// OBJECT_FLAG_FREE_SHELL.
		/// </summary>
		public ObjectVar Class( string name )
		{ int type = (int)Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT; int ptr = -1;
			using ( Var nameVar = String(name) ) 
			{ Skin.TCMLoadShell( _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_GET_CLASS, _record._record, new int[] { nameVar._pointer }, 0, ref type, ref ptr );}
			return new ObjectVar( this, ptr, _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_GET_CLASS ); }

		/// <summary>
		/// Calls values on the enum class and takes element ordinal. If that element cannot be
		/// read, Index returns the shared null Var, which is not an ObjectVar, so the cast throws.
		/// </summary>
		public ObjectVar Enum( int ordinal, Var enumClass )
		{ return (ObjectVar)enumClass.Method( "values" ).Call().Index( (int)Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT, ordinal ); }

		/// <summary>
		/// Calls the member loaded under an empty name on java.lang.Integer, passing the value as
		/// an int argument.
		/// </summary>
		public ObjectVar Wrap( int value )
		{ return (ObjectVar)Class( "java.lang.Integer" ).Method( "" ).Call( value ); }

		public ObjectVar Wrap( long value )
		{ return (ObjectVar)Class( "java.lang.Long" ).Method( "" ).Call( value ); }

		/// <summary>
		/// Builds a primitive array through java.lang.reflect.Array.newInstance using the TYPE
		/// field of the boxed class; for example, Array&lt;byte&gt;(16) passes Byte.TYPE and 16.
		/// Only byte and int are mapped, so any other ElemType leaves type null and the Field call
		/// throws NullReferenceException.
		/// </summary>
		public ObjectVar Array<ElemType>( int size )
		{
			Var type = null;
			if      ( typeof( ElemType ) ==  typeof( byte ) ) type = Class( "java.lang.Byte" );
			else if ( typeof( ElemType ) ==  typeof( int ) )  type = Class( "java.lang.Integer" );
			return (ObjectVar)Class( "java.lang.reflect.Array" ).Method( "newInstance" ).Call( type.Field( "TYPE" ).Get(), size );
		}

		/// <summary>
		/// Returns null for a null list, and also when the created object is not an ObjectVar.
		/// Elements go through converter when one is given. Otherwise each element is passed raw
		/// and converted as MethodVar.Call does, so types it does not handle arrive as -1.
		/// </summary>
		public ObjectVar List<ElemType>( List<ElemType> list, Converter<ElemType, Var> converter )
		{
			if ( list == null ) return null;
			ObjectVar v = null;
			Var add = null;
			if ( ( v = Class( "java.util.ArrayList" ).Method( "" ).Call() as ObjectVar ) != null && ( add = v.Method( "add" ) ) != null )
			for ( int i = 0; i < list.Count; i++ ) { if ( converter != null ) add.Call( converter( list[i] ) ); else add.Call( list[i] ); }
			return v;
		}

		/// <summary>
		/// Same as List but fills a java.util.HashSet, so duplicate elements collapse on the Java
		/// side.
		/// </summary>
		public ObjectVar Set<ElemType>( List<ElemType> list, Converter<ElemType, Var> converter )
		{
			if ( list == null ) return null;
			ObjectVar v = null;
			Var add = null;
			if ( ( v = Class( "java.util.HashSet" ).Method( "" ).Call() as ObjectVar ) != null && ( add = v.Method( "add" ) ) != null )
			for ( int i = 0; i < list.Count; i++ ) { if ( converter != null ) add.Call( converter( list[i] ) ); else add.Call( list[i] ); }
			return v;
		}

		/// <summary>
		/// Calls both converters for every pair, with no null check, and passes the results to put
		/// on a new java.util.HashMap.
		/// </summary>
		public ObjectVar Dictionary<KeyType, ValueType>( Dictionary<KeyType, ValueType> dict, Converter<KeyType, Var> keyConverter, Converter<ValueType, Var> valueConverter )
		{
			if ( dict == null ) return null;
			ObjectVar v = null;
			Var put = null;
			if ( ( v = Class( "java.util.HashMap" ).Method( "" ).Call() as ObjectVar ) != null && ( put = v.Method( "put" ) ) != null )
			foreach ( KeyValuePair<KeyType, ValueType> pair in dict ) { put.Call( keyConverter( pair.Key ), valueConverter( pair.Value ) ); }
			return v;
		}


		/// <summary>
		/// Each overload maps its type arguments to type codes with ToIndex; for example,
		/// Callback&lt;int, string&gt;(7) calls Callback(7, INTEGER, STRING).
		/// </summary>
		public CallbackVar Callback<ArgType>( int id )
		{ return Callback( id, ToIndex( typeof( ArgType ) ) ); }
		public CallbackVar Callback<ArgType0, ArgType1>( int id )
		{ return Callback( id, ToIndex( typeof( ArgType0 ) ), ToIndex( typeof( ArgType1 ) ) ); }
		public CallbackVar Callback<ArgType0, ArgType1, ArgType2>( int id )
		{ return Callback( id, ToIndex( typeof( ArgType0 ) ), ToIndex( typeof( ArgType1 ) ), ToIndex( typeof( ArgType2 ) ) ); }
		public CallbackVar Callback<ArgType0, ArgType1, ArgType2, ArgType3>( int id )
		{ return Callback( id, ToIndex( typeof( ArgType0 ) ), ToIndex( typeof( ArgType1 ) ), ToIndex( typeof( ArgType2 ) ), ToIndex( typeof( ArgType3 ) ) ); }

		/// <summary>
		/// Id 0 makes a callback over a null pointer field without any load. Otherwise the type
		/// codes are written into a temporary record at indices 0 to n-1. That record is stored
		/// into this Shell's record at the slot named by index, and the load receives [id, index].
		/// </summary>
		public CallbackVar Callback( int id, params int[] types )
		{
			if ( id == 0 ) return new CallbackVar( this, _record.AddPointer( IntPtr.Zero ), _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_GET_CALLBACK );
			int type = (int)Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT; int ptr = -1;
			using ( Var idVar = Integer( id ) )
			{
				Skin.TCMValue v = Skin.NULL;
				IntPtr listPtr = Skin.TCMCreateRecord( 0, ref v, 0 );
				int index = -6;
				for ( int i = 0; i < types.Length; i++ ) { v.i = types[i]; Skin.TCMSetField( listPtr, null, ref i, (int)Skin.chameleon_type_t.CHAMELEON_TYPE_INTEGER, ref v ); }
				// index is passed by reference here, and the same variable then serves as the
				// second load argument.
				v.p = listPtr; Skin.TCMSetField( _record._record, null, ref index, (int)Skin.chameleon_type_t.CHAMELEON_TYPE_RECORD, ref v );
				Skin.TCMLoadShell( _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_GET_CALLBACK, _record._record, new int[] { idVar._pointer, index }, 1, ref type, ref ptr );
				// The temporary list record is deleted once the load has returned.
				Skin.TCMDeleteRecord( listPtr );
			}
			return new CallbackVar( this, ptr, _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_GET_CALLBACK );
		}

		/// <summary>
		/// Same as above, except that the callback class Var is passed directly in place of a type
		/// list.
		/// </summary>
		public CallbackVar Callback( int id, Var callbackClass )
		{
			if ( id == 0 ) return new CallbackVar( this, _record.AddPointer( IntPtr.Zero ), _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_GET_CALLBACK );
			int type = (int)Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT; int ptr = -1;
			using ( Var idVar = Integer( id ) )
			{
				Skin.TCMLoadShell( _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_GET_CALLBACK, _record._record, new int[] { idVar._pointer, callbackClass._pointer }, 1, ref type, ref ptr );
			}
			return new CallbackVar( this, ptr, _flags | (int)Skin.chameleon_flags_t.FUNCTION_FLAG_GET_CALLBACK );
		}

		/// <summary>
		/// Maps a CLR type to the type code used by Get, Call and Index. The value types match only
		/// themselves and subclasses of Record map to RECORD. Everything else, Var included, maps
		/// to OBJECT.
		/// </summary>
		private static int ToIndex( Type type )
		{
			if      ( typeof(Boolean).IsAssignableFrom( type ) ) return (int)Skin.chameleon_type_t.CHAMELEON_TYPE_BOOLEAN;
			else if ( typeof(Int32).IsAssignableFrom( type ) )   return (int)Skin.chameleon_type_t.CHAMELEON_TYPE_INTEGER;
			else if ( typeof(Int64).IsAssignableFrom( type ) )   return (int)Skin.chameleon_type_t.CHAMELEON_TYPE_LONG;
			else if ( typeof(Double).IsAssignableFrom( type ) )  return (int)Skin.chameleon_type_t.CHAMELEON_TYPE_DOUBLE;
			else if ( typeof(String).IsAssignableFrom( type ) )  return (int)Skin.chameleon_type_t.CHAMELEON_TYPE_STRING;
			else if ( typeof(Record).IsAssignableFrom( type ) )  return (int)Skin.chameleon_type_t.CHAMELEON_TYPE_RECORD;
			else return (int)Skin.chameleon_type_t.CHAMELEON_TYPE_OBJECT;
		}
		#endregion Shell.Var, Shell.ObjectVar, Shell.MethodVar


        #region Shell
		/// <summary>
		/// Every Var constructed with this Shell, in creation order. Dispose walks this list to
		/// free them.
		/// </summary>
		private List<Var> _vars = new List<Var>();
        /// <summary>
        /// Passed into every Skin call made through this Shell. The static entry points set it to 1
        /// for ObjC and 2 for Java.
        /// </summary>
        internal int      _flags;
        internal Record   _record;

        public Shell()                  { _flags = 0; _record = new Record(); }
        public Shell( int flags )       { _flags = flags; _record = new Record(); }
        /// <summary>
        /// The Shell adopts record and disposes it in Dispose. A record passed to the record-based
        /// entry points is therefore disposed when the delegate returns.
        /// </summary>
        public Shell( int flags, Record record ) { _flags = flags; _record = record; }
		/// <summary>
		/// Used by Move to give a moved value a Shell of its own with the same flags.
		/// </summary>
		private Shell( Shell copy )     { _flags = copy._flags; _record = new Record( copy._record ); }

		private const string ENABLE_OBJC = "UNITY_IPHONE";
		/// <summary>
		/// Calls are removed, arguments included, unless UNITY_IPHONE is defined where the call is
		/// compiled. The Shell and everything created in it are disposed when the delegate returns.
		/// </summary>
		[Conditional( ENABLE_OBJC )]
		public static void ObjC ( Expression   e ) { using ( Shell sh = new Shell(1) ) { e(sh); } }

		[Conditional( ENABLE_OBJC )]
		public static void ObjC ( Namespace.Expression   e ) { using ( Shell sh = new Shell(1) ) { e(sh); } }


		/// <summary>
		/// The result is moved into a new Shell before the temporary one is disposed. When the call
		/// is compiled out, result keeps its prior value.
		/// </summary>
		[Conditional( ENABLE_OBJC )]
		public static void ObjC ( Expression0 e, ref Var result ) { using ( Shell sh = new Shell(1) ) { result = e(sh).Move(); } }


		[Conditional( ENABLE_OBJC )]
		public static void ObjC ( Namespace.Expression e, ref Var result ) { using ( Shell sh = new Shell(1) ) { result = e(sh).Move(); } }


		/// <summary>
		/// Wraps fields 0 to n-1 of record with Var.From; Expression2, for example, gets fields 0
		/// and 1. The record is disposed together with the Shell.
		/// </summary>
		[Conditional( ENABLE_OBJC ) ]
		public static void ObjC ( Record record, Expression1 e ) { using ( Shell sh = new Shell(1, record) ) { e(Var.From(sh, 0)); } }


		[Conditional( ENABLE_OBJC ) ]
		public static void ObjC ( Record record, Expression2 e ) { using ( Shell sh = new Shell(1, record) ) { e(Var.From(sh, 0), Var.From(sh, 1)); } }


		[Conditional( ENABLE_OBJC ) ]
		public static void ObjC ( Record record, Expression3 e ) { using ( Shell sh = new Shell(1, record) ) { e(Var.From(sh, 0), Var.From(sh, 1), Var.From(sh, 2)); } }


		[Conditional( ENABLE_OBJC ) ]
		public static void ObjC ( Record record, Expression4 e ) { using ( Shell sh = new Shell(1, record) ) { e(Var.From(sh, 0), Var.From(sh, 1), Var.From(sh, 2), Var.From(sh, 3)); } }


		private const string ENABLE_JAVA = "UNITY_ANDROID";
		/// <summary>
		/// Same entry points as ObjC, built only with UNITY_ANDROID and run with flags 2.
		/// </summary>
		[Conditional( ENABLE_JAVA )]
		public static void Java ( Expression   e ) { using ( Shell sh = new Shell(2) ) { e(sh); } }

		[Conditional( ENABLE_JAVA )]
		public static void Java ( Namespace.Expression   e ) { using ( Shell sh = new Shell(2) ) { e(sh); } }


		[Conditional( ENABLE_JAVA )]
		public static void Java ( Expression0 e, ref Var result ) { using ( Shell sh = new Shell(2) ) { result = e(sh).Move(); } }


		[Conditional( ENABLE_JAVA )]
		public static void Java ( Namespace.Expression e, ref Var result ) { using ( Shell sh = new Shell(2) ) { result = e(sh).Move(); } }


		[Conditional( ENABLE_JAVA )]
		public static void Java ( Record record, Expression1 e ) { using ( Shell sh = new Shell(2, record) ) { e(Var.From(sh, 0)); } }


		[Conditional( ENABLE_JAVA )]
		public static void Java ( Record record, Expression2 e ) { using ( Shell sh = new Shell(2, record) ) { e(Var.From(sh, 0), Var.From(sh, 1)); } }


		[Conditional( ENABLE_JAVA )]
		public static void Java ( Record record, Expression3 e ) { using ( Shell sh = new Shell(2, record) ) { e(Var.From(sh, 0), Var.From(sh, 1), Var.From(sh, 2)); } }


		[Conditional( ENABLE_JAVA )]
		public static void Java ( Record record, Expression4 e ) { using ( Shell sh = new Shell(2, record) ) { e(Var.From(sh, 0), Var.From(sh, 1), Var.From(sh, 2), Var.From(sh, 3)); } }


		~Shell()
		{
			Dispose();
		}

		public void Dispose()
		{
			// Iterates over a copy because each Var.Dispose removes itself from _vars, which would
			// break enumeration of the live list. Vars are freed before the record so that their
			// RemoveAt still has a live record.
			foreach ( Var var in new List<Var>( _vars ) )
				var.Dispose();
			_vars.Clear();
			_record.Dispose();
		}

		/// <summary>
		/// Shared instance, so every failed lookup returns the same Var.
		/// </summary>
		public static Var NullVar { get { return Var._null; } }
        #endregion Shell
	}
} // namespace Toast.Chameleon
