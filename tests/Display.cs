using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Tests
{
    static class Display
    {
        /// <summary>
        /// libgdiplus opens and closes the X display when it starts, and the Xvfb here now and then
        /// resets a client that connects right after that, as the first window would: start it
        /// before any test and let the server settle.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Settle()
        {
            new Bitmap(1, 1).Dispose();
            Thread.Sleep(200);
            // Mono's WinForms posts every await's continuation to the thread that made the process's first control:
            // let that be the UI thread.
            RuntimeHelpers.RunClassConstructor(typeof(Desktop.Ui).TypeHandle);
        }
    }
}
