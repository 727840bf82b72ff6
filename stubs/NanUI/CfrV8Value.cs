// Stand-in for ChromiumFX's remote V8 values (Chromium.Remote.CfrV8Value and its helpers): a page
// value held in .NET. It is undefined, null, bool, int, uint, double, string, array, object or
// function; a function wraps a .NET callback that ExecuteFunction calls.
using System;
using System.Collections.Generic;

namespace Chromium
{
    public enum CfxV8PropertyAttribute
    {
        None = 0,
        ReadOnly = 1,
        CefV8PropertyAttributeReadonly = ReadOnly
    }
}

namespace Chromium.Remote
{
    public class CfrV8Value
    {
        private enum Kind { Undefined, Null, Bool, Int, Uint, Double, String, Array, Object, Function }

        private readonly Kind kind;
        private readonly object value;
        private readonly Action<CfrV8Value[]> callback;
        private readonly List<CfrV8Value> items = new List<CfrV8Value>();
        private readonly Dictionary<string, CfrV8Value> properties = new Dictionary<string, CfrV8Value>();

        private CfrV8Value(Kind kind, object value = null, Action<CfrV8Value[]> callback = null)
        {
            this.kind = kind;
            this.value = value;
            this.callback = callback;
        }

        public static CfrV8Value CreateUndefined() => new CfrV8Value(Kind.Undefined);

        public static CfrV8Value CreateNull() => new CfrV8Value(Kind.Null);

        public static CfrV8Value CreateBool(bool value) => new CfrV8Value(Kind.Bool, value);

        public static CfrV8Value CreateInt(int value) => new CfrV8Value(Kind.Int, value);

        public static CfrV8Value CreateUint(uint value) => new CfrV8Value(Kind.Uint, value);

        public static CfrV8Value CreateDouble(double value) => new CfrV8Value(Kind.Double, value);

        public static CfrV8Value CreateString(string value) => new CfrV8Value(Kind.String, value ?? "");

        public static CfrV8Value CreateArray(int length)
        {
            var array = new CfrV8Value(Kind.Array);
            array.SetValue(length - 1, CreateUndefined());
            return array;
        }

        public static CfrV8Value CreateObject(CfrV8Accessor accessor) => new CfrV8Value(Kind.Object);

        /// <summary>A page function; ExecuteFunction hands its arguments to the callback.</summary>
        public static CfrV8Value CreateFunction(string name, Action<CfrV8Value[]> callback) => new CfrV8Value(Kind.Function, name, callback);

        public static implicit operator CfrV8Value(bool value) => CreateBool(value);

        public static implicit operator CfrV8Value(int value) => CreateInt(value);

        public static implicit operator CfrV8Value(uint value) => CreateUint(value);

        public static implicit operator CfrV8Value(double value) => CreateDouble(value);

        public static implicit operator CfrV8Value(string value) => CreateString(value);

        public bool IsUndefined => kind == Kind.Undefined;

        public bool IsNull => kind == Kind.Null;

        public bool IsBool => kind == Kind.Bool;

        public bool IsInt => kind == Kind.Int;

        public bool IsUint => kind == Kind.Int || kind == Kind.Uint;

        public bool IsDouble => IsUint || kind == Kind.Double;

        public bool IsString => kind == Kind.String;

        public bool IsArray => kind == Kind.Array;

        public bool IsObject => kind == Kind.Object || IsArray || IsFunction;

        public bool IsFunction => kind == Kind.Function;

        public bool BoolValue => IsBool && (bool)value;

        public int IntValue => IsDouble ? Convert.ToInt32(value) : 0;

        public uint UintValue => IsDouble ? Convert.ToUInt32(value) : 0;

        public double DoubleValue => IsDouble ? Convert.ToDouble(value) : 0;

        public string StringValue => IsString ? (string)value : "";

        public int ArrayLength => items.Count;

        public bool HasValue(string key) => properties.ContainsKey(key);

        public CfrV8Value GetValue(string key) => properties.TryGetValue(key, out var item) ? item : CreateUndefined();

        public CfrV8Value GetValue(int index) => index >= 0 && index < items.Count ? items[index] : CreateUndefined();

        /// <summary>Sets an array element; the array grows to hold it, as in the page.</summary>
        public bool SetValue(int index, CfrV8Value item)
        {
            if (!IsArray || index < 0)
            {
                return false;
            }
            while (items.Count <= index)
            {
                items.Add(CreateUndefined());
            }
            items[index] = item;
            return true;
        }

        public bool SetValue(string key, CfrV8Value item, CfxV8PropertyAttribute attribute)
        {
            if (!IsObject)
            {
                return false;
            }
            properties[key] = item;
            return true;
        }

        public CfrV8Value ExecuteFunction(CfrV8Value thisObject, CfrV8Value[] arguments)
        {
            if (!IsFunction)
            {
                return null;
            }
            // The callback cannot return a value, so this always gives undefined, whereas a
            // ChromiumFX function call gives back what the page function returned.
            callback(arguments);
            return CreateUndefined();
        }

        public CfrV8Value ExecuteFunction(CfrV8Value thisObject, CfrV8Value argument) => ExecuteFunction(thisObject, new[] { argument });

        public CfxRemoteCallContext CreateRemoteCallContext() => new CfxRemoteCallContext();
    }

    public class CfrV8Accessor
    {
    }

    /// <summary>The page's values live in this process, so there is no remote process to enter.</summary>
    public class CfxRemoteCallContext : IDisposable
    {
        public void Enter()
        {
        }

        public void Exit()
        {
        }

        public void Dispose()
        {
        }
    }
}
