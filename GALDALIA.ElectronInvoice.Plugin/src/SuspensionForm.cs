/*
 * Shows a small borderless floating window with per-pixel alpha, keeps it attached to another
 * application's window (found through FloatWindowInit), plays frame animations on it and reacts to
 * clicks. GetInstance hands out a single shared instance. ShowOwner looks up the setting for the
 * host's disk type, finds the target window and shows the form owned by it; the first Load then
 * starts a background loop that polls the target's rectangle every 10 ms and shifts the form by
 * the same amount. Every frame is drawn by SetBits through UpdateLayeredWindow, and the animation
 * threads send each frame to the UI thread with Invoke. The static flags onHover and isMoveing
 * coordinate the looping twinkle animation with the move animation. A click posts a tracking event
 * and then, depending on the configured SuspensionEvent, opens a product page, a video guide
 * window or a message form.
 */
using GALDALIA.ElectronInvoice.Plugin.Models;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.CefModel;
using GALDALIA.Plugin.Entity.BuriedPoint;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GALDALIA.ElectronInvoice.Plugin.Properties;
using System.Runtime.InteropServices;
using GALDALIA.Basic.Util.Helper;
using GALDALIA.Plugin.Entity.ENVCheck;
using GALDALIA.Plugin.Core.Interface;

namespace GALDALIA.ElectronInvoice.Plugin
{
    public class SuspensionForm : Form
    {
        /// <summary>
        /// Holds the host as dynamic so that members outside IPluginHost, such as ENVCheckerUtil
        /// and BuriedPoint, can be reached late-bound; the Host property casts it back.
        /// </summary>
        protected dynamic pluginDynamic;
        /// <summary>
        /// The shared instance. GetInstance replaces it once it is disposed, and most methods here
        /// act through it rather than through this.
        /// </summary>
        private static SuspensionForm instance;
        private bool isLoaded;
        /// <summary>
        /// Position baseline of the followed window: X stores its Top and Y its Left, and
        /// IniPosition reads them in that same crossed order.
        /// </summary>
        private Point parentPosition;
        private System.ComponentModel.IContainer components = null;
        private Panel pnlContain;
        private static readonly object instanceLock = new object();

        public IPluginHost Host
        {
            get => (IPluginHost)pluginDynamic; set => pluginDynamic = value;
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock in the common case, and the inner
        /// test stops two threads that both saw null from each building a form. A disposed instance
        /// counts as missing, so calling again after the form is closed yields a new one.
        /// </summary>
        public static SuspensionForm GetInstance(IPluginHost host)
        {
            if (instance is null || instance.IsDisposed)
            {
                lock (instanceLock)
                {
                    if (instance is null || instance.IsDisposed)
                    {
                        instance = new SuspensionForm(host);
                    }
                }
            }
            return instance;

        }

        /// <summary>
        /// 视频指引窗体ID
        /// </summary>
        static string videoGuide = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Static, so every instance shares it. It is true while the pointer is over the panel; it
        /// pauses twinkle frames and keeps MoveAnimation cycling its first frames.
        /// </summary>
        static bool onHover = false;
        /// <summary>
        /// True while a MoveAnimation run owns the move sequence; Twinkle checks it too, so twinkle
        /// frames do not overwrite move frames.
        /// </summary>
        static bool isMoveing = false;
        /// <summary>
        /// Guards ResetMoveAnimation the way isMoveing guards MoveAnimation. Both also take
        /// moveObj, so a move run and a reset run never play at the same time.
        /// </summary>
        static bool isMoveReset = false;
        static readonly object moveObj = new object();
        /// <summary>
        /// Current direction of the twinkle frame index, either +1 or -1.
        /// </summary>
        int twinkleStep = 1;
        private SuspensionForm(IPluginHost host)
        {
            this.Host = host;
            InitializeComponent();
        }

        /// <summary>
        /// 当前浮框的配置
        /// </summary>
        public SuspensionWinSetting WinSetting { get; set; }

        /// <summary>
        /// 浮框加载     
        /// </summary>
        private void SuspensionForm_Load(object sender, EventArgs e)
        {
            if (isLoaded) return;//只绘制一次。
            isLoaded = true;
            var rect = FloatWindowInit.FloatRectangle;
            instance.Left = rect.X;
            instance.Top = rect.Y;
            instance.Width = rect.Width;
            instance.Height = rect.Height;
            
            // These lines override the size just copied from FloatRectangle, so only its X and Y
            // take effect and the form is always 252×139.
            instance.Width = 252;
            instance.Height = 139;

            // WindowFollow returns only once the form is disposed, so it must run off the UI
            // thread.
            Task.Factory.StartNew(() =>
            {                           //开线程触发时间，只有当前窗体发生更行才更新。
                WindowFollow();
            });
            // Twinkle starts at once. The first move animation waits 5 s on a pool thread, and
            // twinkle frames pause while it plays.
            TwinkleAnimtion();
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(5000);
                MoveAnimation();
            });
        }



        #region 位置跟随
        /// <summary>
        /// 跟踪父窗体位置
        /// </summary>
        void WindowFollow()
        {
            try
            {
                // Records the starting position before the loop, so the first IniPosition call
                // reacts only to real movement.
                parentPosition.X = FloatWindowInit.ParentRectangle.Top;
                parentPosition.Y = FloatWindowInit.ParentRectangle.Left;
                // Polls every 10 ms until the form is disposed. An exception is logged and also
                // stops the following.
                do
                {
                    FloatWindowInit.GetKpSoftRectangle();              //获取开票软件的信息，主要是判断窗体最大化         
                    // The loop runs on a pool thread, so InvokeRequired is normally true and
                    // IniPosition runs on the UI thread.
                    if (instance.InvokeRequired)
                    {                                                   //跨线程设置UI
                        instance.Invoke(new Action(() =>
                        {
                            IniPosition();
                        }));
                    }
                    else
                    {
                        IniPosition();
                    }
                    Thread.Sleep(10);
                }
                while (!IsDisposed);
            }
            catch (Exception e)
            {
                Host.Logger.Error("窗体跟随", e);
            }
        }



        /// <summary>
        /// 每次根据窗体位置的变化来调整悬浮窗的位置
        /// </summary>
        void IniPosition()
        {
            var rect = FloatWindowInit.ParentRectangle;
            // The method keeps going after hiding the form, so the offset check below still runs.
            if (!FloatWindowInit.KPUIExsit)
            {//如果控件不存在，则直接隐藏窗口
                instance.Invoke(new Action(() =>
                {
                    instance.Hide();                                        //跟随的孔盘窗体关闭时隐藏。
                }));
            }
            // Example: the parent moves from Top 100, Left 200 to Top 110, Left 250. Then offsetX
            // = 10 and offsetY = 50, so the form's Left grows by 50 and its Top by 10.
            int offsetX = rect.Top - parentPosition.X;
            int offsetY = rect.Left - parentPosition.Y;

            // Nothing to do when the parent has not moved; the baseline stays as it is.
            if (offsetX == 0 && offsetY == 0) return;
            instance.Left += offsetY;
            instance.Top += offsetX;
            
            Application.DoEvents();
            // The baseline is updated only after the move, so each later delta is measured from
            // the position just applied.
            parentPosition.X = rect.Top;
            parentPosition.Y = rect.Left;
        }



        #endregion

        #region 获取孔盘窗体类名、位置等信息

        /// <summary>
        /// 获取孔盘的位置信息
        /// </summary>
        public void ShowOwner()
        {
            try
            {
                //这些信息主要是目前先手动设置的
                var floatWinSetting = MainForm.WinSetting?.RelativeWindows.FirstOrDefault(e=>e.DiskType==this.Host.TaxDiskInfo.DiskType);
                
                // With no setting for the host's disk type, the form is never shown.
                if (floatWinSetting == null)
                {
                    Host.Logger?.Error("未获取到配置信息，结束浮框。");
                    return;
                }
                var envInfo = ((IEnvironmentChecker)pluginDynamic.ENVCheckerUtil)?.GetKpSoftwareInfo();
                var kpSoftwareInfo = envInfo.SkKpSoftwareListInfo?.FirstOrDefault(e => e.DiskType == Host.TaxDiskInfo.DiskType);
                FloatWindowInit floatWindowInit = new FloatWindowInit();
                // A false result or a zero KpIntPtr afterwards ends the method before anything is
                // shown.
                bool sucess = floatWindowInit.InitRectangleBySetting(floatWinSetting,kpSoftwareInfo);
                //设置孔盘的位置信息                     
                if (!sucess || FloatWindowInit.KpIntPtr == IntPtr.Zero)
                {
                    Host.Logger.Info($"rect:{sucess.ToString()} KpIntPtr:{FloatWindowInit.KpIntPtr.ToString()}");
                    Host.Logger?.Error("未获取到窗体信息，结束浮框。");
                    return;
                }
                // Showing runs on the host's main form thread. Hiding first lets Show be called
                // again with a new owner; the found window handle is passed as the owner through
                // KpParentForm.
                Host.MainForm.Invoke(new Action(() =>
                {
                    if (instance.Visible)
                    {
                        instance.Hide();
                    }
                    if (FloatWindowInit.KpIntPtr != IntPtr.Zero)
                    {
                        instance.Show(new KpParentForm(FloatWindowInit.KpIntPtr));
                        Win32Helper.Win_ShowWindow(FloatWindowInit.KpIntPtr);
                    }
                    else
                    {
                        instance.Show();
                    }
                }));
                // The tracking post runs on a pool thread so that it does not hold up the UI.
                Task.Factory.StartNew(() =>
                {
                    //埋点数据统计
                    ((IBuriedPoint)pluginDynamic.BuriedPoint)?.PostBuriedPointInfo(ClickEventEnum.SuspensionForm, MainForm.WinSetting?.SuspensionEvent, "");
                });
            }
            catch (Exception e)
            {
                Host.Logger?.Error("显示浮框异常：", e);
            }
        }
        #endregion



        #region 区域点击事件

        #region 视频指引等操作

        /// <summary>
        /// The tracking post is started in the background before the switch, so it is sent whatever
        /// SuspensionEvent is set.
        /// </summary>
        private void pnlContain_Click(object sender, EventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                //埋点数据统计
                ((IBuriedPoint)pluginDynamic.BuriedPoint)?.PostBuriedPointInfo(ClickEventEnum.SuspensionFormContain, MainForm.WinSetting?.SuspensionEvent, "");
            });
            Focus();
            switch (MainForm.WinSetting.SuspensionEvent)
            {
                case SuspensionEventType.ShowWin:
                    var productUrl = Host.ProductCefUrlInfo.QdInvoiceUrl;
                    PluginGlobalVar.AppForm.ShowWin(productUrl, null);
                    break;
                case SuspensionEventType.ShowGuide:
                    //显示默认视频
                    var defaultRectangle = new Rectangle(0, 0, 1000, 800);
                    var screenRect = Screen.PrimaryScreen.WorkingArea;
                    var margX = (screenRect.Width - defaultRectangle.Width) / 2;
                    if (margX <= 0) margX = 0;
                    var margY = (screenRect.Height - defaultRectangle.Height) / 2;
                    if (margY <= 0) margY = 0;
                    defaultRectangle.X = margX;
                    defaultRectangle.Y = margY;
                    FloatWindowInit.GetKpSoftRectangle();
                    SubCefWindowInfo windowInfo = new SubCefWindowInfo();
                    var url = Host.CefUrlConfigInfo.VideoUrl;
                    windowInfo.WinIcon = this.Icon;
                    windowInfo.Title = "全电指引";
                    windowInfo.Url = url;
                    windowInfo.NormalWinBounds = defaultRectangle;
                    // The window id comes from MainForm.videoGuide, not from this class's own
                    // videoGuide field.
                    windowInfo.WinId = MainForm.videoGuide;
                    // The followed window is passed as ShowMaster, and right after opening the
                    // guide that window is hidden.
                    windowInfo.ShowMaster = FloatWindowInit.KpIntPtr;
                    windowInfo.IsVisible = true;
                    Host.CefWindow.OpenSubWindow(windowInfo);
                    Win32Helper.Win_HideWindow(FloatWindowInit.KpIntPtr);
                    break;
                case SuspensionEventType.ShowPage:
                    new Msg_frm(Host, string.Empty).Show();
                    break;
                default:
                    break;
            }

        }
        #endregion
        #region 动画效果
        /// <summary>
        /// Hovering starts a move run. If a run is already playing, the call returns at once and
        /// the running loop sees onHover.
        /// </summary>
        private void pnlContain_MouseHover(object sender, EventArgs e)
        {

            onHover = true;
            MoveAnimation();
        }
        private void pnlContain_MouseLeave(object sender, EventArgs e)
        {
            onHover = false;
        }


        /// <summary>
        /// Ping-pongs through frames bl1..bl13 every 100 ms: 1,2…13,12…1,2. twinkleStep is the step
        /// direction. Any exception silently ends the loop.
        /// </summary>
        public void TwinkleAnimtion()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    int index = 1;
                    int imgcount = 13;
                    do
                    {                        
                        var imgObj = Resources.ResourceManager.GetObject("bl" + index);
                        var img = (System.Drawing.Bitmap)imgObj;
                        if (img != null)
                        {
                            // Invoke blocks this thread until the frame is drawn, so the 100 ms
                            // sleep comes on top of the drawing time.
                            this.Invoke(new Action(() =>
                            {
                                Twinkle(img);
                            }));

                            if (index >= imgcount)
                            {
                                twinkleStep = -1;
                            }
                            else if (index <= 1)
                            {
                                twinkleStep = 1;
                            }
                            index += twinkleStep;
                            Thread.Sleep(100);
                        }
                    } while (true);
                }
                catch (Exception)
                {

                }

            });
        }
        private void Twinkle(Bitmap img)
        {
            // Skips the frame without stopping the loop, so twinkle resumes from whatever index it
            // has reached.
            if (onHover || isMoveing) return;            
            pnlContain.BackgroundImage = img;
            SetBits(img);
            Application.DoEvents();
        }
        
        /// <summary>
        /// Plays frames mv1 onward every 80 ms on a pool thread. While onHover is set, the index
        /// wraps from 13 back to 1, so only mv1 to mv12 repeat. Once hover ends, the index runs on
        /// to mv19, draws it and stops.
        /// </summary>
        public void MoveAnimation()
        {
            Task.Factory.StartNew(() =>
            {
                // Only the run that set the flag clears it; a refused call leaves it alone.
                bool running = false;
                try
                {
                    // The unlocked check returns early at little cost; the check inside the lock
                    // is the one that decides, as in GetInstance.
                    if (isMoveing) return;
                    lock (moveObj)
                    {
                        if (isMoveing) return;

                        isMoveing = true;
                        running = true;

                        int index = 1;
                        do
                        {
                            var imgObj = Resources.ResourceManager.GetObject("mv" + index);
                            var img = (System.Drawing.Bitmap)imgObj;
                            if (img != null)
                            {
                                this.Invoke(new Action(() =>
                                {
                                    MoveImg(img);
                                }));
                                // The break comes after drawing, so mv19 is the last frame shown.
                                if (index >= 19)
                                {
                                    break;
                                }
                                if (onHover)
                                {//鼠标保留在菜单上时，保持运动状态
                                    index++;
                                    if (index >= 13)
                                    {
                                        index = 1;
                                    }
                                }
                                else
                                {
                                    index++;
                                }
                                Thread.Sleep(80);
                            }
                        } while (true);
                    }
                }
                catch (Exception)
                {

                }
                finally
                {
                    if (running)
                    {
                        isMoveing = false;
                    }
                }

            });
        }

        /// <summary>
        /// Plays mv36 down to mv1 every 200 ms and draws mv1 last. Holding moveObj makes it wait
        /// for a MoveAnimation run, or makes that run wait for it.
        /// </summary>
        public void ResetMoveAnimation()
        {
            Task.Factory.StartNew(() =>
            {
                // Only the run that set the flag clears it; a refused call leaves it alone.
                bool running = false;
                try
                {
                    if (isMoveReset) return;
                    lock (moveObj)
                    {
                        if (isMoveReset) return;
                        isMoveReset = true;
                        running = true;
                        int index = 36;
                        do
                        {
                            var imgObj = Resources.ResourceManager.GetObject("mv" + index);
                            var img = (System.Drawing.Bitmap)imgObj;
                            if (img != null)
                            {
                                this.Invoke(new Action(() =>
                                {
                                    MoveImg(img);
                                }));
                                if (index <= 1)
                                {
                                    index = 1;
                                    break;
                                }
                                index--;
                                Thread.Sleep(200);
                            }
                        } while (true);
                    }
                }
                catch (Exception)
                {

                }
                finally
                {
                    if (running)
                    {
                        isMoveReset = false;
                    }
                }

            });
        }
        /// <summary>
        /// Draws a frame with no hover or move check, so the move sequences can show frames while
        /// twinkle is paused.
        /// </summary>
        public void MoveImg(Bitmap img)
        {
            pnlContain.BackgroundImage = img;
            SetBits(img);
            Application.DoEvents();
        }
        #endregion

        #endregion


        #region 浮框样式

        /// <summary>
        /// Called from OnHandleCreated before the base call. Turning Selectable off means the form
        /// cannot receive focus as a control.
        /// </summary>
        private void InitializeStyles()
        {
            this.SetStyle(ControlStyles.UserPaint |
          ControlStyles.ResizeRedraw |
          ControlStyles.SupportsTransparentBackColor |
          ControlStyles.AllPaintingInWmPaint |
          ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.Selectable, false);
            this.UpdateStyles();
        }
        /// <summary>
        /// Set once the window handle exists; until then SetBits does nothing, because
        /// UpdateLayeredWindow needs a real window.
        /// </summary>
        bool haveHandle;
        protected override void OnHandleCreated(EventArgs e)
        {
            InitializeStyles();
            base.OnHandleCreated(e);
            haveHandle = true;
        }
        protected override CreateParams CreateParams
        {
            get
            {
                // WS_EX_LAYERED is what lets SetBits draw the whole window with
                // UpdateLayeredWindow.
                CreateParams cp = base.CreateParams;

                cp.ExStyle |= 0x00080000;//WS_EX_LAYERED
                cp.Style |= 0x00020000;// WS_MINIMIZEBOX 
                return cp;
            }
        }
        /// <summary>
        /// Replaces the window's content with the bitmap using per-pixel alpha. An HBITMAP is
        /// selected into a memory DC compatible with the screen and handed to UpdateLayeredWindow
        /// at the form's current Left and Top, at the bitmap's own size.
        /// </summary>
        public void SetBits(Bitmap bitmap)
        {
            if (!haveHandle)
                return;
            // Only canonical 32-bit formats with alpha pass. Any other bitmap throws, and inside
            // the animation loops that exception ends the loop.
            if (!Image.IsCanonicalPixelFormat(bitmap.PixelFormat) ||
                !Image.IsAlphaPixelFormat(bitmap.PixelFormat))
                throw new ApplicationException("The picture must be 32bit picture with alpha channel.");
            IntPtr oldBits = IntPtr.Zero;
            IntPtr screenDC = Win32.GetDC(IntPtr.Zero);
            IntPtr hBitmap = IntPtr.Zero;
            IntPtr memDc = Win32.CreateCompatibleDC(screenDC);

            try
            {
                Win32.Point topLoc = new Win32.Point(this.Left, this.Top);
                Win32.Size bitMapSize = new Win32.Size(bitmap.Width, bitmap.Height);
                Win32.BLENDFUNCTION blendFunc = new Win32.BLENDFUNCTION();
                Win32.Point srcLoc = new Win32.Point(0, 0);
                hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
                oldBits = Win32.SelectObject(memDc, hBitmap);

                blendFunc.BlendOp = Win32.AC_SRC_OVER;
                // SourceConstantAlpha 255 together with AC_SRC_ALPHA means the bitmap's per-pixel
                // alpha alone sets the transparency.
                blendFunc.SourceConstantAlpha = 255;
                blendFunc.AlphaFormat = Win32.AC_SRC_ALPHA;
                blendFunc.BlendFlags = 0;
                Win32.UpdateLayeredWindow(this.Handle, screenDC, ref topLoc, ref bitMapSize, memDc, ref srcLoc, 0, ref blendFunc, Win32.ULW_ALPHA);
            }
            finally
            {
                // The old object is selected back before the bitmap is deleted, so the bitmap is
                // no longer selected into the DC. Both DCs are released even when the update
                // throws.
                if (hBitmap != IntPtr.Zero)
                {
                    Win32.SelectObject(memDc, oldBits);
                    Win32.DeleteObject(hBitmap);
                }
                Win32.ReleaseDC(IntPtr.Zero, screenDC);
                Win32.DeleteDC(memDc);
            }
        }
        #endregion



        #region 组件代码
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {

            this.pnlContain = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            //
            // pnlContain
            //
            this.pnlContain.BackColor = System.Drawing.Color.Transparent;
            this.pnlContain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlContain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContain.Location = new System.Drawing.Point(0, 0);
            this.pnlContain.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.pnlContain.Name = "pnlContain";
            this.pnlContain.Size = new System.Drawing.Size(129, 97);
            this.pnlContain.TabIndex = 1;
            this.pnlContain.MouseHover += new System.EventHandler(this.pnlContain_MouseHover);
            this.pnlContain.MouseLeave += new System.EventHandler(this.pnlContain_MouseLeave);
            this.pnlContain.Click+= new System.EventHandler(this.pnlContain_Click);

            //
            // SuspensionForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(129, 97);
            this.Controls.Add(this.pnlContain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SuspensionForm";
            this.ShowInTaskbar = false;
            this.Text = "SuspensionForm";
            this.Load += new System.EventHandler(this.SuspensionForm_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
