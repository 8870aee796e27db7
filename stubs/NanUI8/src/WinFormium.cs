// Stand-in for NanUI 0.8's start-up API (NetDimension.NanUI8.WinFormium and its builders): records the settings it is given and runs the main window's message loop.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xilium.CefGlue;

namespace NetDimension.NanUI8
{
    public static class WinFormium
    {
        /// <summary>The runtime built last, for reading the settings it was given.</summary>
        public static WinFormiumRuntime Runtime { get; private set; }

        public static WinFormiumRuntime CreateRuntimeBuilder(Action<RuntimeEnvironment> env, Action<AppBuilder> app)
        {
            Runtime = new WinFormiumRuntime(env, app);
            return Runtime;
        }
    }

    public class WinFormiumRuntime
    {
        public readonly RuntimeEnvironment Environment = new RuntimeEnvironment();
        public readonly AppBuilder App = new AppBuilder();
        private readonly Action<RuntimeEnvironment> env;
        private readonly Action<AppBuilder> app;

        internal WinFormiumRuntime(Action<RuntimeEnvironment> env, Action<AppBuilder> app)
        {
            this.env = env;
            this.app = app;
        }

        public WinFormiumRuntime Build()
        {
            env(Environment);
            app(App);
            return this;
        }

        /// <summary>Runs the message loop with the main window until it closes.</summary>
        public void Run()
        {
            Application.Run(App.MainWindow(App).HostWindowInternal);
        }
    }

    public class RuntimeEnvironment
    {
        public readonly CefSettings Settings = new CefSettings();
        public readonly SubprocessOptions Subprocess = new SubprocessOptions();

        public void CustomCefCommandLineArguments(Action<object> action)
        {
            action(null);
        }

        public void CustomDefaultBrowserSettings(Action<object> action)
        {
            action(null);
        }

        public void CustomCefSettings(Action<CefSettings> action)
        {
            action(Settings);
        }

        public void UseExternalSubprocess(Action<SubprocessOptions> action)
        {
            action(Subprocess);
        }
    }

    public class SubprocessOptions
    {
        public string Path { get; private set; }

        public void UseCustomSubprocessPath(string path)
        {
            Path = path;
        }
    }

    public class AppBuilder
    {
        /// <summary>Local file resources as "scheme://domain" → folder.</summary>
        public readonly Dictionary<string, string> LocalFileResources = new Dictionary<string, string>();
        internal Func<AppBuilder, Formium> MainWindow;

        public void UseMainWindow(Func<AppBuilder, Formium> factory)
        {
            MainWindow = factory;
        }
    }
}
