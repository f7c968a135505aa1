/*
 * Hosts a browser page at an app URL and exposes a JavaScript object `my` with three functions:
 * `openurl` opens web links externally, while `down` and `downxml` save a server file through a
 * save dialog. The `isloading` field is shared between threads: the constructor sets it, the
 * main-frame load-end handler clears it, and the splash worker started in `Form1_Load` redraws an
 * animated GIF while it stays true, then shows the form. The load-end handler also starts an
 * update check on a background worker. That check downloads a remote update list and compares its
 * version string with the local `updlist.xml`. If the two differ, it launches the updater and ends
 * the process.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using NetDimension.NanUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Remote;
using Chromium.Remote.Event;

namespace BorderlessFormStyleDemoApp
{

    public partial class Form1 : WinFormium
    {
        /// <summary>
        /// Written on the UI thread and polled by the splash worker in `Form1_Load`. That loop only
        /// stops after `LoadHandler_OnLoadEnd` sets this to false for the main frame.
        /// </summary>
        public Boolean isloading;
        /// <summary>
        /// Initializes a new instance of the <see cref="Form1" /> class.
        /// </summary>
        public Form1()
            : base(@"http://app.example?p=" + DateTime.Now.ToString("yyyyMMddHHmmss"))
        {

            // The base URL gets the current time as `yyyyMMddHHmmss` in its `p` query value, so
            // launches in different seconds request different URLs.
            InitializeComponent();
            // Set before any page load can finish, so the splash loop starts in the waiting state.
            isloading = true;

            // Hook the windows loaded event.

            var obj = this.GlobalObject.AddObject("my");
            // The load-end handler drives both the splash shutdown and the update check.
            LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            // `openurl` takes the first JavaScript argument as a URL.
            JSFunction openurl = obj.AddFunction("openurl");
            openurl.Execute += (object func, CfrV8HandlerExecuteEventArgs args) =>
            {
                string url = args.Arguments[0].StringValue;
                Uri uri;
                // Only absolute `http` or `https` URLs are passed to `Process.Start`. Anything
                // else, such as a relative path or a `file:` URI, is silently ignored.
                if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                    Process.Start(url);
            };
            // `down` downloads the URL in its first argument to a path the user picks, with an
            // `.xlsx` default name. If the dialog is cancelled, nothing is downloaded and the page
            // gets no callback.
            JSFunction down = obj.AddFunction("down");
            down.Execute += (object func, CfrV8HandlerExecuteEventArgs args) =>
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Title = "选择保存的路径";
                dialog.FileName = "销货清单模板.xlsx";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    //获取文件路径
                    string FilePath = dialog.FileName;
                    try
                    {
                        // `DownLoadFile` reports failure as a returned message rather than an
                        // exception.
                        var ret = 会员管理系统.Class.UpdateCls.DownLoadFile(args.Arguments[0].StringValue, FilePath);
                        if (ret != "ok")
                        {
                            // Turning the returned message into an exception lets one catch block
                            // report both returned errors and thrown ones to the page.
                            throw new Exception(ret);
                        }
                        // The page must define global `saysuccess` and `sayerror` functions for
                        // these callbacks to do anything.
                        this.ExecuteJavascript("saysuccess('下载成功！')");

                    }
                    catch (Exception err)//抛出异常
                    {

                        // `EscapeJs` keeps the message inside the single-quoted JavaScript
                        // literal. A quote in the message would otherwise end the string early.
                        this.ExecuteJavascript("sayerror('" + EscapeJs(err.Message) + "')");
                    }

                }
            };
            // Same flow as `down`, but the suggested file name ends in `.xml`.
            JSFunction downxml = obj.AddFunction("downxml");
            downxml.Execute += (object func, CfrV8HandlerExecuteEventArgs args) =>
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Title = "选择保存的路径";
                dialog.FileName = "开票清单.xml";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    //获取文件路径
                    string FilePath = dialog.FileName;
                    try
                    {
                        var ret = 会员管理系统.Class.UpdateCls.DownLoadFile(args.Arguments[0].StringValue, FilePath);
                        if (ret != "ok")
                        {
                            throw new Exception(ret);
                        }
                        this.ExecuteJavascript("saysuccess('下载成功！')");

                    }
                    catch (Exception err)//抛出异常
                    {

                        this.ExecuteJavascript("sayerror('" + EscapeJs(err.Message) + "')");
                    }

                }
            };

        }

        /// <summary>
        /// Null gives an empty string. Backslashes are doubled first so the escapes added
        /// afterwards are not doubled again. For example, `it's` becomes `it\'s`, and a line break
        /// becomes the two characters `\n`.
        /// </summary>
        private static string EscapeJs(string text)
        {
            if (text == null)
                return "";
            return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// LoadHandler_OnLoadEnd
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Chromium.Event.CfxOnLoadEndEventArgs" /> instance containing the event data.</param>
        private void LoadHandler_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            // Subframe loads are ignored, so the update check and the splash shutdown only follow
            // main-frame loads.
            if (e.Frame.IsMain)
            {//判断更新
                // The local version is the concatenated `Ver` attributes from `updlist.xml`.
                var Ver = 会员管理系统.Class.UpdateCls.getLocalXml("updlist.xml");
                // When offline, the update check is skipped, but `isloading` is still cleared
                // below.
                if (会员管理系统.Class.UpdateCls.IsConnectInternet())
                    getWorker(() =>
                    {
                        // `jcVer` starts its own worker, so this runs a worker that starts a
                        // second worker.
                        jcVer(Ver);
                    });
                isloading = false;
            }
        }
        private void jcVer(string verold)
        {
            BackgroundWorker m_BW = new BackgroundWorker();
            m_BW.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                // Saves the remote list into the current directory. Any non-`ok` result skips the
                // comparison.
                var ret = 会员管理系统.Class.UpdateCls.DownLoadFile("http://app.example/update/updlist.xml"
                   , Environment.CurrentDirectory + "\\NewUpdList.xml");
                if (ret == "ok")
                {
                    //比较版本
                    //更新版本
                    var ver = 会员管理系统.Class.UpdateCls.getLocalXml(Environment.CurrentDirectory + "\\newupdlist.xml");
                    // Any difference in the concatenated strings triggers an update, not only a
                    // newer version. For example, `1.01.2` compared with `1.01.3` counts as
                    // different.
                    if (verold != ver)
                    {
                        Process.Start(Environment.CurrentDirectory + "\\update.exe");
                        // The form must be closed on its UI thread, so `Invoke` is used from the
                        // worker. `Environment.Exit` then ends the process so the updater can run.
                        this.Invoke(new Action(this.Close));
                        Application.ExitThread();
                        Environment.Exit(0);
                    }
                }
                else
                {
                    //下载失败 忽略
                }
            };
            m_BW.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                // Exceptions raised in `DoWork`, such as an XML load failure, end here with no
                // action taken.
                if (e.Error != null)
                {
                }
            };
            m_BW.RunWorkerAsync();
        }
        /// <summary>
        /// Handles the Load event of the Form1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Form1_Load(object sender, EventArgs e)
        {
            //********加载界面 **************************
            Bootstrap.ApplicationDataDirectory = System.IO.Directory.GetCurrentDirectory() + "\\Cache";
            // Stretches the splash panel over the whole form so the GIF draws on it.
            SplashPanel.Size = new Size(Width, Height);
            BackgroundWorker m_BW = new BackgroundWorker();
            m_BW.DoWork += (object sender1, DoWorkEventArgs e1) =>
            {
                Image backImg = new Bitmap(System.IO.Path.Combine(Environment.CurrentDirectory, "login.gif"));
                Graphics g = SplashPanel.CreateGraphics();
                // Reads the GIF frame-delay property.
                const Int32 PropertyTagFrameDelay = 0x5100;
                System.Drawing.Imaging.PropertyItem propItem = backImg.GetPropertyItem(PropertyTagFrameDelay);
                byte[] delayValues = propItem.Value;
                System.Drawing.Imaging.FrameDimension dimension = new System.Drawing.Imaging.FrameDimension(backImg.FrameDimensionsList[0]);
                int count = backImg.GetFrameCount(System.Drawing.Imaging.FrameDimension.Time);
                int[] duration = new int[count + 1];
                int i;
                for (i = 0; i <= count - 1; i++)
                    duration[i] = BitConverter.ToInt32(delayValues,
                        i * 4 % delayValues.Length);
                // The flag is checked only after a full pass through the frames. Every frame is
                // held for a fixed 50 ms.
                while (isloading)
                {
                    for (i = 0; i <= backImg.GetFrameCount(dimension) - 1; i++)
                    {
                        backImg.SelectActiveFrame(dimension, i);
                        // Centers the frame in the client area. For example, a client width of
                        // 1284 and an image width of 200 give x = 542.
                        g.DrawImage(backImg, new Point((this.ClientSize.Width - backImg.Width) / 2, (this.ClientSize.Height - backImg.Height) / 2));
                        System.Threading.Thread.Sleep(50);
                    }
                }
                g.Dispose();
                backImg.Dispose();
                // `Show` has to run on the UI thread, so it is marshalled with `Invoke` once
                // loading ends.
                this.Invoke(new Action(this.Show));
            };
            m_BW.RunWorkerCompleted += (object sender1, RunWorkerCompletedEventArgs e1) =>
            {
                if (e1.Error != null)
                {
                }
            };
            m_BW.RunWorkerAsync();
        }

        /// <summary>
        /// The get worker
        /// </summary>
        /// <param name="action">The action.</param>
        private void getWorker(Action action)
        {
            // Runs `action` on a `BackgroundWorker` thread. Any exception it throws is discarded
            // in the completed handler.
            BackgroundWorker m_BW = new BackgroundWorker();
            m_BW.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                action();
            };
            m_BW.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                if (e.Error != null)
                {
                }
            };
            m_BW.RunWorkerAsync();
        }

    }

}
