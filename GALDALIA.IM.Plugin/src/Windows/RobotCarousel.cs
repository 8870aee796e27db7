/*
 * Runs a single borderless 230 by 100 pop-up that rotates pages of activity information, one page
 * for each activity that has text or a picture, every 5 seconds. Callers get the form through
 * GetInstance, then call ShowOwner, ReLoadData, SwitchUIVisiable and SetWindowLocation, each of
 * which marshals its work onto the form's own thread. ReLoadData stores the list and the click
 * handler, and InitControles rebuilds the pages in pnlImage and the dots in pnlBottom, then
 * restarts the timer. The timer and the arrow buttons move the index through SetCarouselIndex.
 * Clicking a page posts a tracking event and raises SubProcessEvent with the activity as JSON.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GALDALIA.IM.Plugin.Common;
using GALDALIA.IM.Plugin.Model;
using GALDALIA.IM.Plugin.Windows.CarouselUserControl;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.IM;
using Newtonsoft.Json;

namespace GALDALIA.IM.Plugin.Windows
{
    /// <summary>
    /// Signature of SubProcessEvent; the click path passes a fixed method name and the clicked
    /// activity serialised to JSON as the message.
    /// </summary>
    public delegate void SubProcessEventHandel(string methodName, string message);

    /// <summary>
    /// Public members act on the static instance field rather than on this, so they only make sense
    /// on the form that GetInstance returned.
    /// </summary>
    public class RobotCarousel : Form
    {
        /// <summary>
        /// Held as dynamic so that ActivitieInfo_ClickEvent can read a BuriedPoint member from the
        /// host by runtime lookup; Host reads and writes the same object.
        /// </summary>
        protected dynamic pluginDynamic;
        public IPluginHost Host { get => pluginDynamic; set => pluginDynamic = value; }
        /// <summary>
        /// Private, so GetInstance is the only way to build the form.
        /// </summary>
        private RobotCarousel(IPluginHost host)
        {
            Host = host;
            InitializeComponent();
        }

        private static readonly object instanceLock = new object();
        private static RobotCarousel instance = null;

        /// <summary>
        /// 获取私信推送窗体实例
        /// </summary>
        /// <returns></returns>
        public static RobotCarousel GetInstance(IPluginHost host)
        {
            // Double-checked lock, so only one pop-up exists at a time. A new form is built only
            // when none exists or the old one was disposed, and the host passed on later calls is
            // ignored while the current form lives.
            if (instance == null || instance.IsDisposed)
            {
                lock (instanceLock)
                {
                    if (instance == null || instance.IsDisposed)
                    {
                        instance = new RobotCarousel(host);
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Set by the Load handler and never reset, so it stays true for the life of this form
        /// object.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// Static, so the hover state outlives a rebuilt form. The pages set it while the pointer
        /// is over them, and the timer skips rotation while it is true.
        /// </summary>
        private static bool isHover = false;

        /// <summary>
        /// 点击活动时通知主进程
        /// </summary>
        public event SubProcessEventHandel SubProcessEvent;
        private void RobotCarousel_Load(object sender, EventArgs e)
        {
            // Guards against running the load work twice.
            if (isLoaded)
            {
                return;
            }
            isLoaded = true;
        }

        /// <summary>
        /// 窗体定时器
        /// </summary>
        private System.Windows.Forms.Timer carouselTimer;

        /// <summary>
        /// Advances one page forward every tick unless the pointer is over a page; SetCarouselIndex
        /// wraps past the last page back to the first.
        /// </summary>
        private void CarouselTimer_Tick(object sender, EventArgs e)
        {
            if (isHover)
            {
                return;
            }
            SetCarouselIndex(1);
        }

        /// <summary>
        /// Calls InitWindowState directly on the calling thread, with no task and no marshalling.
        /// </summary>
        public void InitWindowStateAsync()
        {
            InitWindowState();
        }

        /// <summary>
        /// 窗体初始化组件状态
        /// </summary>
        private void InitWindowState()
        {
        }

        /// <summary>
        /// Invoke blocks until ShowWidow has finished on the form's thread. Any exception is logged
        /// through Host.Logger, and the logging is skipped when that logger is null.
        /// </summary>
        public void ShowOwner(Form parent)
        {
            try
            {
                if (instance.InvokeRequired)
                {
                    instance.Invoke(new MethodInvoker(() =>
                    {
                        ShowWidow(parent);
                    }));
                }
                else
                {
                    ShowWidow(parent);
                }
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("显示浮框异常：", ex);
            }
        }

        private void ShowWidow(Form parent)
        {
            // Showing and then hiding at once makes the window create its handle and take the
            // parent as owner without leaving it on screen; the Invoke calls elsewhere need that
            // handle.
            instance.Hide();
            if (parent != null)
            {
                instance.Show(parent);
            }
            else
            {
                instance.Show();
            }

            instance.Hide();
        }

        /// <summary>
        /// Written by ReLoadData and read by InitControles and SwitchVisiable to decide whether
        /// there is anything to show.
        /// </summary>
        public List<RespBusinessOpportunityActivitiesInfo> ActivitiesListInfo;

        public void ReLoadData(List<RespBusinessOpportunityActivitiesInfo> models, SubProcessEventHandel subProcessEventHandel)
        {
            // Runs on a worker thread and marshals the rebuild to the UI thread. The new handler
            // replaces any earlier one, and exceptions are swallowed.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The handler and the list are assigned before the rebuild, because the
                    // rebuild and the click handler read both.
                    SubProcessEvent = subProcessEventHandel;
                    ActivitiesListInfo = models;
                    if (instance.InvokeRequired)
                    {
                        instance.Invoke(new MethodInvoker(() =>
                        {
                            InitControles();
                        }));
                    }
                    else
                    {
                        InitControles();
                    }
                }
                catch (Exception)
                {
                }

            });

        }

        /// <summary>
        /// Starts a task only to test InvokeRequired and post the change, so the caller never waits
        /// on the UI thread.
        /// </summary>
        public void SwitchUIVisiable(bool visiable)
        {
            Task.Factory.StartNew(() =>
            {
                if (instance.InvokeRequired)
                {
                    // BeginInvoke does not wait, so the caller returns before the visibility
                    // changes.
                    instance.BeginInvoke(new MethodInvoker(() =>
                    {
                        SwitchVisiable(visiable);
                    }));
                }
                else
                {
                    SwitchVisiable(visiable);
                }
            });
        }

        /// <summary>
        /// Runs on the form's thread. Any exception is swallowed, so a failed change leaves the
        /// visibility as it was.
        /// </summary>
        private void SwitchVisiable(bool visiable)
        {
            try
            {
                // An empty or null list always hides the pop-up, whatever visibility was asked
                // for.
                if (ActivitiesListInfo == null || ActivitiesListInfo.Count() == 0)
                {
                    if (instance.Visible == true)
                    {
                        instance.Visible = false;
                    }

                    return;
                }

                this.Visible = visiable;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds every page and dot on the form's thread. Any exception is swallowed, which can
        /// leave the timer stopped and the rebuild half done.
        /// </summary>
        private void InitControles()
        {
            try
            {

                // With nothing to show, the pop-up hides and the timer and the existing pages are
                // left untouched.
                if (ActivitiesListInfo == null || ActivitiesListInfo.Count() == 0)
                {
                    if (instance.Visible == true)
                    {
                        instance.Visible = false;
                    }

                    return;
                }

                this.Visible = true;

                // The timer is created once and then reused. It fires every 5000 ms, which is 5
                // seconds.
                if (carouselTimer == null)
                {
                    carouselTimer = new System.Windows.Forms.Timer();
                    carouselTimer.Interval = 5000;
                }

                if (carouselTimer.Enabled)
                {
                    carouselTimer.Stop();
                }

                // Only an activity with text or a picture gets a page, and so a dot.
                var activities = ActivitiesListInfo.Where(a => !string.IsNullOrEmpty(a.MassContent) || !string.IsNullOrEmpty(a.PicAddress)).ToList();
                // Because the filter keeps only activities with text or a picture, each kept item
                // matches one of the three branches below, so CarouselControles and
                // CarouselIndicators always end up the same length.
                var count = activities.Count;

                // The pages and dots of the last load are released before new ones are made.
                foreach (var control in CarouselControles.Concat(CarouselIndicators ?? new PictureBox[0]))
                {
                    control.Dispose();
                }
                CarouselIndicators = new PictureBox[count];
                CarouselControles = new List<Control>();

                // Detaches whatever is left on the dot panel; the old dots were already disposed
                // by the loop above.
                pnlBottom.Controls.Clear();

                for (int index = 0; index < count; index++)
                {
                    var itemInfo = activities[index];
                    // The page layout follows which fields are filled: text and picture use
                    // UCCarouseTemp1, text only uses UCCarouseTemp2, picture only uses
                    // UCCarouseTemp3.
                    if (!string.IsNullOrEmpty(itemInfo.MassContent) && !string.IsNullOrEmpty(itemInfo.PicAddress))
                    {
                        UCCarouseTemp1 uCCarouseTemp = new UCCarouseTemp1(itemInfo, new ClickEventHandel(ActivitieInfo_ClickEvent), new MouseHoverEventHandel(UC_MouseHover))
                        {
                            Dock = DockStyle.Fill
                        };
                        CarouselControles.Add(uCCarouseTemp);
                    }
                    else if (!string.IsNullOrEmpty(itemInfo.MassContent) && string.IsNullOrEmpty(itemInfo.PicAddress))
                    {
                        UCCarouseTemp2 uCCarouseTemp = new UCCarouseTemp2(itemInfo, new ClickEventHandel(ActivitieInfo_ClickEvent), new MouseHoverEventHandel(UC_MouseHover))
                        {
                            Dock = DockStyle.Fill
                        };
                        CarouselControles.Add(uCCarouseTemp);
                    }
                    else if (string.IsNullOrEmpty(itemInfo.MassContent) && !string.IsNullOrEmpty(itemInfo.PicAddress))
                    {
                        UCCarouseTemp3 uCCarouseTemp = new UCCarouseTemp3(itemInfo, new ClickEventHandel(ActivitieInfo_ClickEvent), new MouseHoverEventHandel(UC_MouseHover))
                        {
                            Dock = DockStyle.Fill
                        };
                        CarouselControles.Add(uCCarouseTemp);
                    }

                    // Each dot is 10 by 6 px, and the 10 px spacing used below equals this width,
                    // so the dots touch with no gap.
                    CarouselIndicators[index] = new PictureBox() { Size = new Size(10, 6) };
                    // Dots are 10 px apart and centred as a group: with a 180 px panel and 3 items
                    // the offset is (180 - 30) / 2 = 75, so the dots sit at x = 75, 85 and 95, and
                    // y = (18 - 6) / 2 = 6.
                    int x = index * 10 + (pnlBottom.Width - count * 10) / 2;
                    int y = (pnlBottom.Height - 6) / 2;
                    CarouselIndicators[index].Location = new Point(x, y);

                    //面板编辑
                    CarouselIndicators[index].Margin = new Padding(0);
                    CarouselIndicators[index].Name = "picIndicators" + index;
                    CarouselIndicators[index].Padding = new Padding(4);
                    CarouselIndicators[index].SizeMode = PictureBoxSizeMode.CenterImage;
                    CarouselIndicators[index].Image = Properties.Resources.lb_banner_off;
                    CarouselIndicators[index].Click += RobotCarousel_Click;
                    pnlBottom.Controls.Add(CarouselIndicators[index]);
                    // Lets pending window messages, such as paints, run after each dot is added.
                    Application.DoEvents();
                }

                // The carousel always starts on the first page after a rebuild.
                CurrentIndex = 0;
                // Called without an argument, so it shows page 0 and lights the first dot.
                SetCurrentCarousel();


                // Removing the handler before adding it keeps exactly one Tick subscription
                // however often the list is reloaded; otherwise each reload would advance the
                // carousel one more step per tick.
                carouselTimer.Tick -= new System.EventHandler(this.CarouselTimer_Tick);
                carouselTimer.Tick += new System.EventHandler(this.CarouselTimer_Tick);
                carouselTimer.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only hides the form; the timer, pages and data stay as they are.
        /// </summary>
        public void CarouselHide()
        {
            instance.Hide();
        }

        /// <summary>
        /// 轮播图位置指示器
        /// </summary>
        private PictureBox[] CarouselIndicators;

        /// <summary>
        /// 轮播图控件集合
        /// </summary>
        private List<Control> CarouselControles = new List<Control>();

        private void RobotCarousel_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 当前轮播图位置
        /// </summary> 
        private int CurrentIndex { set; get; }

        /// <summary>
        /// Moves by the given step and wraps at both ends: with 3 pages, 2 + 1 becomes 0 and 0 - 1
        /// becomes 2.
        /// </summary>
        private void SetCarouselIndex(int step = 0)
        {
            CurrentIndex += step;
            var lastIndex = CarouselControles.Count() - 1;
            if (CurrentIndex < 0)
            {
                CurrentIndex = lastIndex;
            }

            if (CurrentIndex > lastIndex)
            {
                CurrentIndex = 0;
            }

            SetCurrentCarousel(CurrentIndex);
        }

        /// <summary>
        /// Clearing pnlImage only detaches the old page and does not dispose it, so the pages stay
        /// in CarouselControles and can be shown again later.
        /// </summary>
        private void SetCurrentCarousel(int currentIndex = 0)
        {
            try
            {
                var carouselControle = CarouselControles[currentIndex];
                carouselControle.Dock = DockStyle.Fill;

                pnlImage.Controls.Clear();
                pnlImage.Controls.Add(carouselControle);

                SetCarouselIndicators(currentIndex);
                Application.DoEvents();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lights exactly one dot: for index 1 of 3 the images are off, on, off. An index beyond
        /// the dots lights none.
        /// </summary>
        private void SetCarouselIndicators(int currentIndex)
        {
            for (var index = 0; index < CarouselIndicators.Length; index++)
            {
                if (index == currentIndex)
                {
                    CarouselIndicators[index].Image = Properties.Resources.lb_banner_on;
                }
                else
                {
                    CarouselIndicators[index].Image = Properties.Resources.lb_banner_off;
                }
            }
        }

        /// <summary>
        /// Passed to every page as its click handler. The tracking event is posted before the host
        /// is notified, and the model is serialised whole into the message.
        /// </summary>
        public void ActivitieInfo_ClickEvent(RespBusinessOpportunityActivitiesInfo model)
        {
            // A missing model or an empty ActivityId is logged and dropped, so neither the
            // tracking event nor the host notification is sent.
            if (model == null || string.IsNullOrEmpty(model.ActivityId))
            {
                Host.Logger.Info("ActivityId 为null 不可推送");
                return;
            }

            // The tax number comes from the tax disk first, then from the last invoicing software
            // record, and is empty if neither has one.
            string taxId = !string.IsNullOrEmpty(Host.TaxDiskInfo?.TaxNo) ? Host.TaxDiskInfo?.TaxNo :
                           !string.IsNullOrEmpty(Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo) ? Host.InvoiceSoftInfo?.LastSoftTaxInfo?.TaxNo : "";

            BuriedActivityInfo buried = new BuriedActivityInfo();
            buried.taxno = taxId;
            // Each click reports a list holding only the clicked activity's id.
            buried.activityIdList = new List<ActivityInfo>() {new ActivityInfo() { activityId = model.ActivityId } };


            ((IBuriedPoint)pluginDynamic.BuriedPoint)?.PostBuriedPointInfo(GALDALIA.Plugin.Entity.BuriedPoint.ClickEventEnum.活动通知悬浮卡片,  buried);

            //触发
            SubProcessEvent?.Invoke("notify_ActivitiesInfo", JsonConvert.SerializeObject(model));

            Host.Logger.Info("通知前端：" + model?.ActivityId);
        }

        /// <summary>
        /// Runs on the form's thread. It uses the current height, so a later change of size moves
        /// the bottom edge off the given point.
        /// </summary>
        private void SetLocation(Point parentLocation)
        {
            try
            {
                // The pop-up sits 50 px to the left of the given point, with its bottom edge on
                // it: a point of (500, 700) and a height of 100 give (450, 600).
                int x = parentLocation.X - 50;
                int y = parentLocation.Y - instance.Height;
                instance.Location = new Point(x, y);

                Application.DoEvents();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Invoke waits, so the form has moved by the time this returns.
        /// </summary>
        public void SetWindowLocation(Point parentLocation)
        {
            if (instance.InvokeRequired)
            {
                instance.Invoke(new MethodInvoker(() =>
                {
                    SetLocation(parentLocation);
                }));
            }
            else
            {
                SetLocation(parentLocation);
            }
        }

        /// <summary>
        /// The form's 1 px padding keeps the docked panels off the outer pixel, so this border
        /// stays visible.
        /// </summary>
        private void RobotCarousel_Paint(object sender, PaintEventArgs e)
        {
            //用本地颜色画线
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.WhiteSmoke, ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// Only hides the form. The timer and data stay in place, so SwitchUIVisiable(true) or a
        /// reload shows the same pages again.
        /// </summary>
        private void picClose_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// The close, left and right buttons each swap to a hover image here and back to the
        /// default image on leaving.
        /// </summary>
        private void picClose_MouseHover(object sender, EventArgs e)
        {
            picClose.Image = Properties.Resources.lb_close_black;
        }

        private void picClose_MouseLeave(object sender, EventArgs e)
        {
            picClose.Image = Properties.Resources.lb_close_gray;
        }

        /// <summary>
        /// Steps back one page; from page 0 it wraps to the last page.
        /// </summary>
        private void picLeft_Click(object sender, EventArgs e)
        {
            SetCarouselIndex(-1);
        }

        private void picRight_Click(object sender, EventArgs e)
        {
            SetCarouselIndex(1);
        }

        private void picRight_MouseHover(object sender, EventArgs e)
        {
            picRight.Image = Properties.Resources.lb_right_over;
        }

        private void picRight_MouseLeave(object sender, EventArgs e)
        {
            picRight.Image = Properties.Resources.lb_right_default;
        }

        private void picLeft_MouseHover(object sender, EventArgs e)
        {
            picLeft.Image = Properties.Resources.lb_left_over;
        }

        private void picLeft_MouseLeave(object sender, EventArgs e)
        {
            picLeft.Image = Properties.Resources.lb_left_default;
        }

        /// <summary>
        /// Passed to every page; the page reports true or false, and CarouselTimer_Tick reads the
        /// flag on each tick.
        /// </summary>
        private void UC_MouseHover(bool hover)
        {
            isHover = hover;
        }

        /// <summary>
        /// The timer is not placed in components, so it is disposed separately here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                carouselTimer?.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The left and right panels are 24 px wide, the top panel is 12 px and the bottom panel is
        /// 18 px, which leaves pnlImage 180 by 68 inside the 228 by 98 container; the dot layout in
        /// InitControles relies on pnlBottom being 180 by 18.
        /// </summary>
        private System.Windows.Forms.Panel pnlCarouselContainer;
        private System.Windows.Forms.PictureBox picClose;
        private System.Windows.Forms.Panel pnlLeft;
        private System.Windows.Forms.Panel pnlRight;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.PictureBox picLeft;
        private System.Windows.Forms.PictureBox picRight;
        private Panel pnlImage;

        #region Windows窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlCarouselContainer = new System.Windows.Forms.Panel();
            this.pnlImage = new System.Windows.Forms.Panel();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.picClose = new System.Windows.Forms.PictureBox();
            this.picRight = new System.Windows.Forms.PictureBox();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.picLeft = new System.Windows.Forms.PictureBox();
            this.pnlCarouselContainer.SuspendLayout();
            this.pnlRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picClose)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRight)).BeginInit();
            this.pnlLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLeft)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlCarouselContainer
            // 
            this.pnlCarouselContainer.BackColor = System.Drawing.Color.White;
            this.pnlCarouselContainer.Controls.Add(this.pnlImage);
            this.pnlCarouselContainer.Controls.Add(this.pnlBottom);
            this.pnlCarouselContainer.Controls.Add(this.pnlTop);
            this.pnlCarouselContainer.Controls.Add(this.pnlRight);
            this.pnlCarouselContainer.Controls.Add(this.pnlLeft);
            this.pnlCarouselContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlCarouselContainer.Location = new System.Drawing.Point(1, 1);
            this.pnlCarouselContainer.Margin = new System.Windows.Forms.Padding(0);
            this.pnlCarouselContainer.Name = "pnlCarouselContainer";
            this.pnlCarouselContainer.Size = new System.Drawing.Size(228, 98);
            this.pnlCarouselContainer.TabIndex = 0;
            // 
            // pnlImage
            // 
            this.pnlImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlImage.Location = new System.Drawing.Point(24, 12);
            this.pnlImage.Margin = new System.Windows.Forms.Padding(0);
            this.pnlImage.Name = "pnlImage";
            this.pnlImage.Size = new System.Drawing.Size(180, 68);
            this.pnlImage.TabIndex = 3;
            // 
            // pnlBottom
            // 
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(24, 80);
            this.pnlBottom.Margin = new System.Windows.Forms.Padding(0);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(180, 18);
            this.pnlBottom.TabIndex = 2;
            // 
            // pnlTop
            // 
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(24, 0);
            this.pnlTop.Margin = new System.Windows.Forms.Padding(0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(180, 12);
            this.pnlTop.TabIndex = 3;
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.Add(this.picClose);
            this.pnlRight.Controls.Add(this.picRight);
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlRight.Location = new System.Drawing.Point(204, 0);
            this.pnlRight.Margin = new System.Windows.Forms.Padding(0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(24, 98);
            this.pnlRight.TabIndex = 1;
            // 
            // picClose
            // 
            this.picClose.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picClose.Image = global::GALDALIA.IM.Plugin.Properties.Resources.lb_close_gray;
            this.picClose.Location = new System.Drawing.Point(4, 4);
            this.picClose.Margin = new System.Windows.Forms.Padding(0);
            this.picClose.Name = "picClose";
            this.picClose.Size = new System.Drawing.Size(16, 16);
            this.picClose.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picClose.TabIndex = 0;
            this.picClose.TabStop = false;
            this.picClose.Click += new System.EventHandler(this.picClose_Click);
            this.picClose.MouseHover += new System.EventHandler(this.picClose_MouseHover);
            this.picClose.MouseLeave += new System.EventHandler(this.picClose_MouseLeave);
            // 
            // picRight
            // 
            this.picRight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.picRight.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picRight.Image = global::GALDALIA.IM.Plugin.Properties.Resources.lb_right_default;
            this.picRight.Location = new System.Drawing.Point(4, 41);
            this.picRight.Margin = new System.Windows.Forms.Padding(0);
            this.picRight.Name = "picRight";
            this.picRight.Size = new System.Drawing.Size(16, 18);
            this.picRight.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picRight.TabIndex = 1;
            this.picRight.TabStop = false;
            this.picRight.Click += new System.EventHandler(this.picRight_Click);
            this.picRight.MouseHover += new System.EventHandler(this.picRight_MouseHover);
            this.picRight.MouseLeave += new System.EventHandler(this.picRight_MouseLeave);
            // 
            // pnlLeft
            // 
            this.pnlLeft.Controls.Add(this.picLeft);
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Margin = new System.Windows.Forms.Padding(0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(24, 98);
            this.pnlLeft.TabIndex = 0;
            // 
            // picLeft
            // 
            this.picLeft.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.picLeft.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picLeft.Image = global::GALDALIA.IM.Plugin.Properties.Resources.lb_left_default;
            this.picLeft.Location = new System.Drawing.Point(4, 41);
            this.picLeft.Margin = new System.Windows.Forms.Padding(0);
            this.picLeft.Name = "picLeft";
            this.picLeft.Size = new System.Drawing.Size(16, 18);
            this.picLeft.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picLeft.TabIndex = 0;
            this.picLeft.TabStop = false;
            this.picLeft.Click += new System.EventHandler(this.picLeft_Click);
            this.picLeft.MouseHover += new System.EventHandler(this.picLeft_MouseHover);
            this.picLeft.MouseLeave += new System.EventHandler(this.picLeft_MouseLeave);
            // 
            // RobotCarousel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(230, 100);
            this.Controls.Add(this.pnlCarouselContainer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "RobotCarousel";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "RobotCarousel";
            this.Load += new System.EventHandler(this.RobotCarousel_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.RobotCarousel_Paint);
            this.pnlCarouselContainer.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picClose)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRight)).EndInit();
            this.pnlLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picLeft)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
