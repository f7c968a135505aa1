/*
 * Enables visual styles and sets the UI culture to `zh-CN`, then loads the browser runtime with
 * logging disabled. If the runtime loads, it registers the embedded and folder resource sources
 * and runs `Form1`.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NetDimension.NanUI;

namespace BorderlessFormStyleDemoApp
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
            
            // When `Load` returns false, `Main` returns without showing any window.
            if (Bootstrap.Load(settings => { settings.LogSeverity = Chromium.CfxLogSeverity.Disable; }, null))
            {
                Bootstrap.RegisterAssemblyResources(Assembly.GetExecutingAssembly(), "assets", "res.app.local");
                Bootstrap.RegisterFolderResources(
                    Application.StartupPath, "assets.app.local");

                Application.Run(new Form1());
            }

        }
    }
}
