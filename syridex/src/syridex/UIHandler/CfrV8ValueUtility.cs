/*
 * Helpers that build objects for the Chromium V8 bridge, either a result envelope with State, Data
 * and ErrorMessage or an empty object filled one key at a time. Every property they set is
 * read-only, so page script cannot reassign it.
 */
using Chromium;
using Chromium.Remote;

namespace syridex.UIHandler
{
    public static class CfrV8ValueUtility
    {
        // 生成一个标准的异步操作返回值结构
        // 形如: { State: *, Data: *, ErrorMessage: * }

        // Build a standard asynchronous operation return value structure
        // Form like: { State: *, Data: *, ErrorMessage: * }
        public static CfrV8Value BuildResult(int state, CfrV8Value data, string error)
        {
            var obj = CfrV8Value.CreateObject(new CfrV8Accessor());
            obj.SetValue("State", CfrV8Value.CreateInt(state), CfxV8PropertyAttribute.ReadOnly);
            obj.SetValue("Data", data, CfxV8PropertyAttribute.ReadOnly);
            obj.SetValue("ErrorMessage", CfrV8Value.CreateString(error), CfxV8PropertyAttribute.ReadOnly);
            return obj;
        }

        /// <summary>
        /// Extension method for adding keys one by one to an object created by BuildNewObject.
        /// </summary>
        public static void BuildObject(this CfrV8Value cfrObj, string key, CfrV8Value value)
        {
            cfrObj.SetValue(key, value, CfxV8PropertyAttribute.ReadOnly);
        }

        public static CfrV8Value BuildNewObject()
        {
            return CfrV8Value.CreateObject(new CfrV8Accessor());
        }
    }
}
