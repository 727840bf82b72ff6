// Stand-in for NanUI's BrowserCore and JSObject/JSFunction (namespace Chromium.WebBrowser): the
// browser behind a Formium and the functions a form registers for its page. With no renderer the
// page's call is made through JSObject.Call.
using System;
using System.Collections.Generic;
using Chromium.Remote;
using Chromium.Remote.Event;

namespace Chromium.WebBrowser
{
    public class BrowserCore
    {
        public BrowserCore(Action load)
        {
            Browser = new CfxBrowser(load);
        }

        public CfxLoadHandler LoadHandler { get; } = new CfxLoadHandler();

        public CfxKeyboardHandler KeyboardHandler { get; } = new CfxKeyboardHandler();

        public CfxDisplayHandler DisplayHandler { get; } = new CfxDisplayHandler();

        public CfxBrowserHost BrowserHost { get; } = new CfxBrowserHost();

        public CfxBrowser Browser { get; }

        /// <summary>True once the developer tools were asked for; with no renderer there are none to show.</summary>
        public bool DevToolsShown { get; private set; }

        public void ShowDevTools(IntPtr? parent = null)
        {
            DevToolsShown = true;
        }
    }

    public class JSObject
    {
        private readonly Dictionary<string, JSFunction> functions = new Dictionary<string, JSFunction>();

        public JSFunction AddFunction(string name)
        {
            var function = new JSFunction();
            functions[name] = function;
            return function;
        }

        /// <summary>
        /// Calls a registered function as the page would, on the caller's thread, and returns the
        /// value its handler set with SetReturnValue (undefined if it set none).
        /// </summary>
        public CfrV8Value Call(string name, params CfrV8Value[] arguments)
        {
            var e = new CfrV8HandlerExecuteEventArgs(arguments);
            functions[name].RaiseExecute(e);
            return e.ReturnValue;
        }
    }

    public class JSFunction
    {
        public event CfrV8HandlerExecuteEventHandler Execute;

        internal void RaiseExecute(CfrV8HandlerExecuteEventArgs e)
        {
            Execute?.Invoke(this, e);
        }
    }
}
