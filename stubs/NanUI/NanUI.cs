// Stand-in for NetDimension.NanUI and the Chromium types it brings; no browser runs here.
// WinFormium requests its page over HTTP and ends the load when that request has ended; the page's calls
// come in on standard input, one a line (my.down("url")), and ExecuteJavascript writes its code to standard output.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;

namespace Chromium
{
    public enum CfxLogSeverity { Default, Disable }

    public class CfxSettings
    {
        public CfxLogSeverity LogSeverity { get; set; }
    }

    public class CfxFrame
    {
        public bool IsMain { get; set; }
    }

    public class CfxLoadHandler
    {
        public event EventHandler<CfxOnLoadEndEventArgs> OnLoadEnd;

        internal void RaiseLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            OnLoadEnd?.Invoke(sender, e);
        }
    }
}

namespace Chromium.Event
{
    public class CfxOnLoadEndEventArgs : EventArgs
    {
        public CfxOnLoadEndEventArgs(CfxFrame frame) { Frame = frame; }
        public CfxFrame Frame { get; }
    }
}

namespace Chromium.Remote
{
    public class CfrV8Value
    {
        public CfrV8Value(string stringValue) { StringValue = stringValue; }
        public string StringValue { get; }
    }
}

namespace Chromium.Remote.Event
{
    public class CfrV8HandlerExecuteEventArgs : EventArgs
    {
        public CfrV8HandlerExecuteEventArgs(CfrV8Value[] arguments) { Arguments = arguments; }
        public CfrV8Value[] Arguments { get; }
    }
}

namespace Chromium.WebBrowser
{
    public class JSObject
    {
        static readonly Regex CallPattern = new Regex(@"^\s*([\w.]+)\s*\((.*)\)\s*;?\s*$");
        static readonly Regex StringPattern = new Regex(@"""((?:[^""\\]|\\.)*)""|'((?:[^'\\]|\\.)*)'");
        readonly Dictionary<string, JSObject> members = new Dictionary<string, JSObject>();

        public JSObject AddObject(string name)
        {
            return members[name] = new JSObject();
        }

        public JSFunction AddFunction(string name)
        {
            var function = new JSFunction();
            members[name] = function;
            return function;
        }

        // Runs one call as the page writes it, such as my.down("http://..."), with its string arguments.
        internal void Call(string line)
        {
            var call = CallPattern.Match(line);
            if (!call.Success)
                throw new FormatException("SyntaxError: " + line);
            JSObject target = this;
            foreach (var name in call.Groups[1].Value.Split('.'))
                if (!target.members.TryGetValue(name, out target))
                    throw new MissingMemberException("ReferenceError: " + call.Groups[1].Value + " is not defined");
            var function = target as JSFunction;
            if (function == null)
                throw new InvalidOperationException("TypeError: " + call.Groups[1].Value + " is not a function");
            var arguments = new List<CfrV8Value>();
            // Only quoted strings among the arguments become values. Numbers, variables and other
            // expressions are dropped, where V8 would evaluate them.
            foreach (Match text in StringPattern.Matches(call.Groups[2].Value))
                arguments.Add(new CfrV8Value(Regex.Unescape(text.Groups[1].Success ? text.Groups[1].Value : text.Groups[2].Value)));
            function.RaiseExecute(new CfrV8HandlerExecuteEventArgs(arguments.ToArray()));
        }
    }

    public class JSFunction : JSObject
    {
        public event EventHandler<CfrV8HandlerExecuteEventArgs> Execute;

        internal void RaiseExecute(CfrV8HandlerExecuteEventArgs e)
        {
            Execute?.Invoke(this, e);
        }
    }
}

namespace NetDimension.NanUI
{
    public static class Bootstrap
    {
        public static string ApplicationDataDirectory { get; set; }

        /// <summary>
        /// Only runs the two callbacks on a fresh settings object and returns true. NanUI's Load
        /// starts the Chromium runtime with those settings and can report failure; here nothing
        /// starts and the log severity that is set is never read.
        /// </summary>
        public static bool Load(Action<CfxSettings> settingsBuilder, Action<CfxSettings> moreSettings)
        {
            var settings = new CfxSettings();
            settingsBuilder?.Invoke(settings);
            moreSettings?.Invoke(settings);
            return true;
        }

        /// <summary>
        /// Both register methods keep nothing, so no embedded or folder resource is served under
        /// the domain. NanUI maps such a domain to the assembly's resources or the folder's files.
        /// </summary>
        public static void RegisterAssemblyResources(Assembly assembly, string path, string domain)
        {
        }

        public static void RegisterFolderResources(string folder, string domain)
        {
        }
    }

    public class WinFormium : Form
    {
        readonly string url;

        public WinFormium(string url)
        {
            this.url = url;
            SplashPanel.Dock = DockStyle.Fill;
            Controls.Add(SplashPanel);
        }

        public Panel SplashPanel { get; } = new Panel();
        public Color SplashPanelColor { get { return SplashPanel.BackColor; } set { SplashPanel.BackColor = value; } }
        public ImageLayout SplashImageLayout { get { return SplashPanel.BackgroundImageLayout; } set { SplashPanel.BackgroundImageLayout = value; } }
        public JSObject GlobalObject { get; } = new JSObject();
        public CfxLoadHandler LoadHandler { get; } = new CfxLoadHandler();

        public void ExecuteJavascript(string code)
        {
            Console.WriteLine(code);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            new Thread(LoadPage) { IsBackground = true }.Start();
        }

        void LoadPage()
        {
            try
            {
                WebRequest.Create(url).GetResponse().Close();
            }
            catch (Exception)
            {
                // Not answered: the load ends all the same, as a browser's does with its error page.
            }
            BeginInvoke((Action)(() =>
            {
                SplashPanel.Hide();
                LoadHandler.RaiseLoadEnd(this, new CfxOnLoadEndEventArgs(new CfxFrame { IsMain = true }));
            }));
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var call = line;
                if (call.Trim().Length > 0)
                    BeginInvoke((Action)(() =>
                    {
                        try { GlobalObject.Call(call); }
                        catch (Exception err) { Console.Error.WriteLine(err.Message); }
                    }));
            }
        }
    }
}
