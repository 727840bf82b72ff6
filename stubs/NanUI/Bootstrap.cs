// Stand-in for NanUI's Bootstrap (loads the Chromium runtime) with the settings and command line
// it hands to the host's callbacks. No runtime is loaded: Load builds the settings and the command
// line, runs BeforeCefInitialize and BeforeCefCommandLineProcessing on them, keeps them and succeeds.
using System;
using System.Collections.Generic;
using System.Reflection;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser.Event;

namespace NetDimension.NanUI
{
    public enum PlatformArch
    {
        X32,
        X64
    }

    public static class Bootstrap
    {
        public static Action<OnBeforeCfxInitializeEventArgs> BeforeCefInitialize { get; set; }

        public static Action<CfxOnBeforeCommandLineProcessingEventArgs> BeforeCefCommandLineProcessing { get; set; }

        public static CfxSettings Settings { get; private set; }

        public static CfxCommandLine CommandLine { get; private set; }

        public static bool Load(ref string errorMsg, PlatformArch arch, string cefPath, string resourcesPath, string localesPath, string cachePath)
        {
            Settings = new CfxSettings();
            BeforeCefInitialize?.Invoke(new OnBeforeCfxInitializeEventArgs(Settings));
            CommandLine = new CfxCommandLine();
            BeforeCefCommandLineProcessing?.Invoke(new CfxOnBeforeCommandLineProcessingEventArgs(CommandLine));
            return true;
        }

        /// <summary>Pages are not rendered, so nothing asks for the assembly's resources.</summary>
        public static void RegisterAssemblyResources(Assembly assembly, string domain)
        {
        }
    }
}

namespace Chromium
{
    public enum CfxLogSeverity
    {
        Default = 0,
        Disable = 99
    }

    public class CfxSettings
    {
        public string AcceptLanguageList { get; set; }

        public CfxLogSeverity LogSeverity { get; set; }
    }

    public class CfxCommandLine
    {
        /// <summary>The switches appended so far, by name (null for a switch without a value).</summary>
        public Dictionary<string, string> Switches { get; } = new Dictionary<string, string>();

        public void AppendSwitch(string name)
        {
            Switches[name] = null;
        }

        public void AppendSwitchWithValue(string name, string value)
        {
            Switches[name] = value;
        }
    }
}

namespace Chromium.Event
{
    public class CfxOnBeforeCommandLineProcessingEventArgs : EventArgs
    {
        internal CfxOnBeforeCommandLineProcessingEventArgs(CfxCommandLine commandLine)
        {
            CommandLine = commandLine;
        }

        public CfxCommandLine CommandLine { get; }
    }
}

namespace Chromium.WebBrowser.Event
{
    public class OnBeforeCfxInitializeEventArgs : EventArgs
    {
        internal OnBeforeCfxInitializeEventArgs(CfxSettings settings)
        {
            Settings = settings;
        }

        public CfxSettings Settings { get; }
    }
}
