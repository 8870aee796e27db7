/*
 * Shows a borderless, taskbar-hidden layered window that paints a configured image beside the host
 * invoicing program's window, keeps following that window, and turns clicks into URL actions.
 * GetInstance hands out one shared form, and ShowOwner shows it owned by the host window whose
 * handle FloatWindowInit finds. On Load the form sizes itself from MainForm.WinSetting.ExpandInfo,
 * draws its bitmap through UpdateLayeredWindow, starts a pool-thread loop that repositions it
 * about every 10 ms, and posts an ENTRANCE_DISPLAY buried point. A click maps its height in the
 * stacked image list to one entry and either routes that entry's URL inside the host or hands it
 * to BrowerUtil. The host rectangle and handle are static state in FloatWindowInit, and the
 * settings are static state in MainForm.
 */
using GALDALIA.ElectronInvoice.Plugin.Models;
using GALDALIA.Plugin.Core.Interface;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.BuriedPoint;
using GALDALIA.Plugin.Entity.CefModel;
using GALDALIA.Basic.Util.Helper;
using GALDALIA.Basic.Util.Utils;

namespace GALDALIA.ElectronInvoice.Plugin
{
    public class Frm_expand : Form
    {
        /// <summary>
        /// Holds the host as dynamic, so members such as ENVCheckerUtil and BuriedPoint can be
        /// reached late-bound and cast to their interfaces; Host reads and writes this same field.
        /// </summary>
        protected dynamic pluginDynamic;
        /// <summary>
        /// The one shared form; GetInstance replaces it once it is disposed, and several methods
        /// work through it rather than through this.
        /// </summary>
        private static Frm_expand instance;
        /// <summary>
        /// Makes the Load work run once per instance, so a second Load does not start another
        /// follow loop or post another display event.
        /// </summary>
        private bool isLoaded;
        private static readonly object instanceLock = new object();
        private Point parentPosition;

        private IContainer components = null;
        private Panel expand_pnl;

        /// <summary>
        /// 宿主
        /// </summary>
        public IPluginHost Host
        {
            get
            {
                return pluginDynamic;
            }
            set
            {
                pluginDynamic = value;
            }
        }

        /// <summary>
        /// Private, so forms are only made through GetInstance.
        /// </summary>
        private Frm_expand(IPluginHost host)
        {
            Host = host;
            InitializeComponent();
        }

        /// <summary>
        /// The second check inside the lock stops two threads that both saw null from each building
        /// a form. A live instance is returned as is, and the host passed in is then ignored.
        /// </summary>
        public static Frm_expand GetInstance(IPluginHost host)
        {
            if (instance == null || instance.IsDisposed)
            {
                lock (instanceLock)
                {
                    if (instance == null || instance.IsDisposed)
                    {
                        instance = new Frm_expand(host);
                    }
                }
            }
            return instance;
        }

        #region 设置窗体样式1

        /// <summary>
        /// Set only after the window handle exists; SetBits returns early while it is false,
        /// because UpdateLayeredWindow needs Handle.
        /// </summary>
        private bool haveHandle = false;

        private void InitializeStyles()
        {
            SetStyle(
              ControlStyles.UserPaint |
              ControlStyles.ResizeRedraw |
              ControlStyles.SupportsTransparentBackColor |
              ControlStyles.AllPaintingInWmPaint |
              ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.Selectable, false);
            UpdateStyles();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // Styles are applied each time a handle is created, and haveHandle is set only after
            // the base handler has run.
            InitializeStyles();
            base.OnHandleCreated(e);
            haveHandle = true;
        }

        /// <summary>
        /// WS_EX_LAYERED makes the form a layered window, whose picture comes from
        /// UpdateLayeredWindow with per-pixel alpha rather than from normal painting.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                const int WS_EX_LAYERED = 0x80000;

                var cp = base.CreateParams;
                cp.ExStyle |= WS_EX_LAYERED;
                cp.Style |= 0x20000; //WS_SYSMENU

                return cp;
            }
        }

        #endregion

        #region 设置窗体样式2

        /// <summary>
        /// Selects a GDI copy of the bitmap into a memory DC and hands it to UpdateLayeredWindow at
        /// the form's current Left and Top, using the bitmap's own width and height as the window
        /// size.
        /// </summary>
        public void SetBits(Bitmap bitmap)
        {
            if (!haveHandle)
            {
                return; //说明handle还没创建
            }

            // Only canonical formats with alpha pass; a 24-bit RGB bitmap, for example, throws.
            if (!Image.IsCanonicalPixelFormat(bitmap.PixelFormat) ||
                !Image.IsAlphaPixelFormat(bitmap.PixelFormat))
            {
                throw new ApplicationException("The picture must be 32bit picture with alpha channel.");
            }

            IntPtr oldBits = IntPtr.Zero;
            IntPtr screenDC = Win32.GetDC(IntPtr.Zero);
            IntPtr hBitmap = IntPtr.Zero;
            IntPtr memDc = Win32.CreateCompatibleDC(screenDC);

            try
            {
                Win32.Point topLoc = new Win32.Point(Left, Top);
                Win32.Size bitMapSize = new Win32.Size(bitmap.Width, bitmap.Height);
                Win32.BLENDFUNCTION blendFunc = new Win32.BLENDFUNCTION();
                Win32.Point srcLoc = new Win32.Point(0, 0);

                // The transparent background color keeps the alpha channel in the GDI bitmap,
                // which the caller must delete; the finally block does that.
                hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
                oldBits = Win32.SelectObject(memDc, hBitmap);

                // Source-over blending with AC_SRC_ALPHA and a constant alpha of 255 means only
                // the per-pixel alpha decides transparency.
                blendFunc.BlendOp = Win32.AC_SRC_OVER;
                blendFunc.SourceConstantAlpha = 255;//透明度参数
                blendFunc.AlphaFormat = Win32.AC_SRC_ALPHA;
                blendFunc.BlendFlags = 0;

                Win32.UpdateLayeredWindow(Handle, screenDC, ref topLoc, ref bitMapSize, memDc, ref srcLoc,
                    0, ref blendFunc, Win32.ULW_ALPHA);
            }
            finally
            {
                // The DC's original object is put back before hBitmap is deleted, so the bitmap is
                // no longer selected when it goes. The screen DC is released and the memory DC
                // deleted even when an exception is thrown.
                if (hBitmap != IntPtr.Zero)
                {
                    Win32.SelectObject(memDc, oldBits);
                    Win32.DeleteObject(hBitmap);
                }

                Win32.ReleaseDC(IntPtr.Zero, screenDC);
                Win32.DeleteDC(memDc);
            }
        }

        /// <summary>
        /// Finds the relative-window setting for the host's disk type and returns silently if there
        /// is none. It then computes the host rectangle through FloatWindowInit and, on the host
        /// main form's thread, shows this form owned by the host window.
        /// </summary>
        public void ShowOwner()
        {
            try
            {
                SuspensionRelativeWindow suspensionRelativeWindow = MainForm.WinSetting?.RelativeWindows.FirstOrDefault(e => e.DiskType == Host.TaxDiskInfo.DiskType);

                if (suspensionRelativeWindow == null)
                {
                    return;
                }

                // Null when the checker or its list is null, or when no entry matches the disk
                // type; it is passed on as is.
                var kpSoftInfo = ((IEnvironmentChecker)pluginDynamic.ENVCheckerUtil)?.GetKpSoftwareInfo().SkKpSoftwareListInfo?.FirstOrDefault(e => e.DiskType == Host.TaxDiskInfo.DiskType);

                FloatWindowInit floatWindow = new FloatWindowInit();

                floatWindow.InitRectangleBySetting(suspensionRelativeWindow, kpSoftInfo);

                Host.MainForm.Invoke(new Action(() =>
                {
                    // Hiding first means the Show below always starts from a hidden form with the
                    // new owner.
                    if (instance.Visible)
                    {
                        instance.Hide();
                    }

                    // The form is shown only when a host window handle is known; otherwise it
                    // stays hidden.
                    if (FloatWindowInit.KpIntPtr != IntPtr.Zero)
                    {
                        instance.Show(new KpParentForm(FloatWindowInit.KpIntPtr));
                        Win32Helper.Win_ShowWindow(FloatWindowInit.KpIntPtr);
                    }
                }));
                
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("显示浮框异常：", ex);
            }
        }
        #endregion

        private void Frm_expand_Load(object sender, EventArgs e)
        {
            if (isLoaded)
            {
                return;
            }

            isLoaded = true;

            // The form size comes from settings, while SetBits later sizes the layered window to
            // the bitmap.
            instance.Height = MainForm.WinSetting.ExpandInfo.ImageHeight;
            instance.Width = MainForm.WinSetting.ExpandInfo.ImageWidth;

            #region 设置折叠浮框的位置
            SetWindowLocation();

            // The configured image wins; without one, the "rafflepage" resource is drawn.
            if (MainForm.expandImage != null)
            {
                this.Invoke(new Action(() =>
                {
                    Twinkle((Bitmap)MainForm.expandImage);
                }));
            }
            else
            {
                var image = GALDALIA.ElectronInvoice.Plugin.Properties.Resources.ResourceManager.GetObject("rafflepage");
                Bitmap img = (Bitmap)image;
                this.Invoke(new Action(() =>
                {
                    Twinkle(img);
                }));
            }
            #endregion

            #region 窗体跟随
            // This task loops until the form is disposed, so it never finishes while the form
            // lives.
            Task.Factory.StartNew(() =>
            {
                WindowFollow();
            });
            #endregion

            #region 上报埋点
            Task.Factory.StartNew(() =>
            {
                ((IBuriedPoint)pluginDynamic.BuriedPoint)?.PostBuriedPointInfo(ClickEventEnum.ENTRANCE_DISPLAY, MainForm.WinSetting?.SuspensionEvent, "");
            });
            #endregion
        }

        private void WindowFollow()
        {
            try
            {
                parentPosition.X = FloatWindowInit.ParentRectangle.Top;
                parentPosition.Y = FloatWindowInit.ParentRectangle.Left;

                // Polls the host window about every 10 ms on a pool thread until this form is
                // disposed; an exception also stops it.
                while (!IsDisposed)
                {
                    FloatWindowInit.GetKpSoftRectangle();

                    // On the pool thread InvokeRequired is true, so IniPosition runs through
                    // Invoke and blocks until it is done, which paces each pass of the loop.
                    if (instance.InvokeRequired)
                    {
                        instance.Invoke(new Action(() =>
                        {
                            IniPosition();
                        }));
                    }
                    else
                    {
                        IniPosition();
                    }

                    System.Threading.Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                Host.Logger.Error("窗体跟随", ex);
            }
        }

        /// <summary>
        /// DoEvents pumps pending messages so each move is handled while the follow loop keeps
        /// calling.
        /// </summary>
        private void IniPosition()
        {
            SetWindowLocation();
            Application.DoEvents();
        }

        /// <summary>
        /// Hides the form when FloatWindowInit reports no host UI. Otherwise it places the form 12
        /// px right of the host's right edge and 60 px below its top: a host at X=100, width 800,
        /// top 50 gives Left=912, Top=110. All exceptions are swallowed.
        /// </summary>
        public void SetWindowLocation()
        {
            try
            {
                var rect = FloatWindowInit.ParentRectangle;

                if (!FloatWindowInit.KPUIExsit)
                {
                    instance.Invoke(new Action(() =>
                    {
                        instance.Hide();
                    }));
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        instance.Left = rect.X + rect.Width + 12;
                        instance.Top = rect.Top + 60;
                    }));
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// The panel background and the layered window both get the same bitmap; what is on screen
        /// is what SetBits supplied.
        /// </summary>
        private void Twinkle(Bitmap img)
        {
            expand_pnl.BackgroundImage = img;
            SetBits(img);
            Application.DoEvents();
        }

        private void expand_pnl_Click(object sender, EventArgs e)
        {
            // The click's screen Y minus the form and panel tops gives the height inside the
            // stacked images.
            int posy = MousePosition.Y - Location.Y - expand_pnl.Location.Y;
            SuspensionWinImageInfo info = GetSelectedImageInfo(posy);
            // The click is reported before the URL check, so clicks on entries without a URL are
            // reported too.
            Task.Factory.StartNew(() =>
            {
                ((IBuriedPoint)pluginDynamic.BuriedPoint)?.PostBuriedPointInfo(ClickEventEnum.ENTRANCE_DETAIL_CLICK, info.ContentUrl, "");
            });
            if (!string.IsNullOrEmpty(info.ContentUrl))
            {
                if (info.IsInnerUrl)
                {
                    ChangeContainerUrl(info.ContentUrl);
                }
                else
                {
                    OpenWebUrl(info.ContentUrl);
                }
            }

        }

        /// <summary>
        /// The images are stacked top to bottom in Index order, and heights are added up until the
        /// running total reaches currentHeight. With heights 60, 80, 40 and a currentHeight of 100,
        /// the totals are 60 (no) and then 140 (yes), so the second image is picked. Past the last
        /// image, with no list, or on an exception, a fresh SuspensionWinImageInfo is returned.
        /// </summary>
        private SuspensionWinImageInfo GetSelectedImageInfo(int currentHeight)
        {
            SuspensionWinImageInfo curInfo = new SuspensionWinImageInfo();
            try
            {
                int total = 0;

                if (MainForm.WinSetting.ExpandInfo.SuspensionWinImageList != null)
                {
                    var list = MainForm.WinSetting.ExpandInfo.SuspensionWinImageList.OrderBy(w => w.Index).ToList();
                    for (int i = 0; i < list.Count; i++)
                    {
                        total += list[i].ImageHeight;
                        if (currentHeight <= total)
                        {
                            curInfo = list[i];
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Host?.Logger.Error($"获取当前所选图片位置时发生异常：" + ex.ToString());
            }
            return curInfo;
        }

        /// <summary>
        /// What happens depends on SuspensionEvent. ShowWin passes the URL to AppForm. ShowGuide
        /// ignores the URL and opens the configured video URL in a CEF sub-window. ShowPage and any
        /// other value do nothing.
        /// </summary>
        private void ChangeContainerUrl(string url)
        {
            this.Focus();
            var eventType = MainForm.WinSetting.SuspensionEvent;

            switch (eventType)
            {
                case SuspensionEventType.ShowWin:

                    PluginGlobalVar.AppForm.ShowWin(url);
                    break;
                case SuspensionEventType.ShowGuide:
                    #region 展示引导界面
                    Rectangle defaultRectangle = new Rectangle(0, 0, 1000, 800);
                    Rectangle screenRectangle = Screen.PrimaryScreen.WorkingArea;

                    // This centers a 1000x800 box in the working area: 1920x1040 gives X=460,
                    // Y=120, and a side shorter than the box is clamped to 0.
                    int defaultX = (screenRectangle.Width - defaultRectangle.Width) / 2;

                    if (defaultX <= 0)
                        defaultX = 0;

                    int defaultY = (screenRectangle.Height - defaultRectangle.Height) / 2;
                    if (defaultY <= 0)
                        defaultY = 0;

                    defaultRectangle.X = defaultX;
                    defaultRectangle.Y = defaultY;

                    // Refreshes KpIntPtr before it is used as the sub-window's ShowMaster and then
                    // hidden.
                    FloatWindowInit.GetKpSoftRectangle();

                    SubCefWindowInfo subCefWindow = new SubCefWindowInfo();
                    string videoUrl = Host.CefUrlConfigInfo.VideoUrl;

                    subCefWindow.WinIcon = Icon;
                    subCefWindow.Title = "全电指引";
                    subCefWindow.Url = videoUrl;
                    subCefWindow.NormalWinBounds = defaultRectangle;
                    subCefWindow.WinId = MainForm.videoGuide;
                    subCefWindow.ShowMaster = FloatWindowInit.KpIntPtr;
                    subCefWindow.IsVisible = true;

                    Host.CefWindow?.OpenSubWindow(subCefWindow);

                    Win32Helper.Win_HideWindow(FloatWindowInit.KpIntPtr);
                    MainForm.resouceIsLoad = false;
                    break;

                    #endregion 展示引导界面
                case SuspensionEventType.ShowPage:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 打开网页链接
        /// </summary>
        /// <param name="url"></param>
        private void OpenWebUrl(string url)
        {
            try
            {
                BrowerUtil.OpenBrowerUrl(url);
            }
            catch (Exception ex)
            {
                Host.Logger?.Error($"打开页面时发生异常：" + ex.ToString());
            }
        }

        /// <summary>
        /// Only components is disposed here. After this IsDisposed turns true, which ends the
        /// WindowFollow loop and makes GetInstance build a new form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The panel fills a 240x179 client area and takes the clicks. The form starts at X=-5000,
        /// off screen, until SetWindowLocation moves it, with no border, icon or taskbar button.
        /// </summary>
        private void InitializeComponent()
        {
            this.expand_pnl = new Panel();
            this.SuspendLayout();
            // 
            // expand_pnl
            // 
            this.expand_pnl.BackgroundImageLayout = ImageLayout.Stretch;
            this.expand_pnl.Dock = DockStyle.Fill;
            this.expand_pnl.Location = new Point(0, 0);
            this.expand_pnl.Margin = new Padding(0);
            this.expand_pnl.Name = "expand_pnl";
            this.expand_pnl.Size = new Size(240, 179);
            this.expand_pnl.TabIndex = 0;
            this.expand_pnl.Click += new EventHandler(this.expand_pnl_Click);
            // 
            // Frm_expand
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.ClientSize = new Size(240, 179);
            this.Controls.Add(this.expand_pnl);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Location = new Point(-5000, 0);
            this.Name = "Frm_expand";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Frm_expand";
            this.Load += new EventHandler(this.Frm_expand_Load);
            this.ResumeLayout(false);
        }
    }
}
