// Stand-in for ChromiumFX's page context and task runner (Chromium.Remote.CfrV8Context, CfrTask,
// CfrTaskRunner) and the remote event types (Chromium.Remote.Event). A task posted to the page's
// runner runs at once on the posting thread.
using System;
using Chromium.Remote.Event;

namespace Chromium.Remote
{
    public class CfrV8Context
    {
        private static readonly CfrV8Context current = new CfrV8Context();

        public static CfrV8Context GetCurrentContext() => current;

        public CfrTaskRunner TaskRunner { get; } = new CfrTaskRunner();

        public bool Enter() => true;

        public bool Exit() => true;
    }

    public class CfrTaskRunner
    {
        public bool PostTask(CfrTask task)
        {
            // Runs the task at once on the posting thread, unlike ChromiumFX, which queues it to
            // run later on the runner's thread.
            task.RaiseExecute();
            return true;
        }
    }

    public class CfrTask
    {
        public event CfrTaskExecuteEventHandler Execute;

        internal void RaiseExecute()
        {
            Execute?.Invoke(this, new CfrEventArgs());
        }
    }
}

namespace Chromium.Remote.Event
{
    public delegate void CfrTaskExecuteEventHandler(object sender, CfrEventArgs e);
    public delegate void CfrV8HandlerExecuteEventHandler(object sender, CfrV8HandlerExecuteEventArgs e);

    public class CfrEventArgs : EventArgs
    {
    }

    public class CfrV8HandlerExecuteEventArgs : CfrEventArgs
    {
        internal CfrV8HandlerExecuteEventArgs(CfrV8Value[] arguments)
        {
            Arguments = arguments;
        }

        public CfrV8Value[] Arguments { get; }

        public CfrV8Value ReturnValue { get; private set; } = CfrV8Value.CreateUndefined();

        public void SetReturnValue(CfrV8Value value)
        {
            ReturnValue = value;
        }
    }
}
