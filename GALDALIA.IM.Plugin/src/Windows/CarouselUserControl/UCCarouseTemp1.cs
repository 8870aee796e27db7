/*
 * Shows one business-opportunity activity as a card: a text label fills the left side and a 68x68
 * image is docked on the right. The constructor stores the activity and subscribes the caller's
 * handlers, then builds the child controls and fills them from that activity. A click on either
 * child raises ClickEvent with the stored activity. Hover and leave on either child raise
 * MouseHoverEvent with true or false.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GALDALIA.IM.Plugin.Common;
using GALDALIA.IM.Plugin.Windows.CarouselUserControl;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.IM;

namespace GALDALIA.IM.Plugin.Windows.CarouselUserControl
{
    /// <summary>
    /// Receives the activity held by the card that was clicked.
    /// </summary>
    public delegate void ClickEventHandel(RespBusinessOpportunityActivitiesInfo activitiesInfo);

    /// <summary>
    /// True when the pointer rests on the label or image, false when it leaves either.
    /// </summary>
    public delegate void MouseHoverEventHandel(bool hover);

    public partial class UCCarouseTemp1 : UserControl
    {
        /// <summary>
        /// 点击触发
        /// </summary>
        public event ClickEventHandel ClickEvent;


        /// <summary>
        /// 鼠标悬停触发
        /// </summary>
        public event MouseHoverEventHandel MouseHoverEvent;

        /// <summary>
        /// 当前显示的活动信息
        /// </summary>
        private RespBusinessOpportunityActivitiesInfo currentActivities;

        public UCCarouseTemp1(RespBusinessOpportunityActivitiesInfo activitiesInfo, ClickEventHandel click, MouseHoverEventHandel mouseHover)
        {
            currentActivities = activitiesInfo;
            ClickEvent += click;
            MouseHoverEvent += mouseHover;

            // Must run before InitUserControles, which writes to picERCode and lblTip that are
            // created here.
            InitializeComponent();

            InitUserControles();
        }

        private void InitUserControles()
        {
            CarouselUserControlImage imgHelper = new CarouselUserControlImage();
            // If no image comes back, the picture box keeps no image and only the text shows.
            var image = imgHelper.GetImage(currentActivities.ActivityId, currentActivities.PicAddress);
            if (image != null)
            {
                picERCode.Image = image;
            }

            lblTip.Text = currentActivities.MassContent;
        }

        private void lblTip_Click(object sender, EventArgs e)
        {
            // Passing a null handler to the constructor leaves the event empty, so the
            // null-conditional skips the call.
            ClickEvent?.Invoke(currentActivities);
        }

        private void lblTip_MouseHover(object sender, EventArgs e)
        {
            MouseHoverEvent?.Invoke(true);
        }

        private void lblTip_MouseLeave(object sender, EventArgs e)
        {
            // Moving from label to image raises false, then true once the hover delay passes on
            // the image.
            MouseHoverEvent?.Invoke(false);
        }

        private void picERCode_MouseHover(object sender, EventArgs e)
        {
            MouseHoverEvent?.Invoke(true);
        }

        private void picERCode_MouseLeave(object sender, EventArgs e)
        {
            MouseHoverEvent?.Invoke(false);
        }

        private void picERCode_Click(object sender, EventArgs e)
        {
            ClickEvent?.Invoke(currentActivities);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.PictureBox picERCode;
        private System.Windows.Forms.Label lblTip;

        #region Windows窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTip = new System.Windows.Forms.Label();
            this.picERCode = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picERCode)).BeginInit();
            this.SuspendLayout();
            // 
            // lblTip
            // 
            this.lblTip.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblTip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTip.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.lblTip.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(38)))), ((int)(((byte)(38)))), ((int)(((byte)(38)))));
            this.lblTip.Location = new System.Drawing.Point(0, 0);
            this.lblTip.Name = "lblTip";
            this.lblTip.Size = new System.Drawing.Size(112, 68);
            this.lblTip.TabIndex = 1;
            this.lblTip.Text = "6月底前全面铺开关于数电发票";
            this.lblTip.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblTip.Click += new System.EventHandler(this.lblTip_Click);
            this.lblTip.MouseHover += new System.EventHandler(this.lblTip_MouseHover);
            this.lblTip.MouseLeave += new System.EventHandler(this.lblTip_MouseLeave);
            // 
            // picERCode
            // 
            this.picERCode.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picERCode.Dock = System.Windows.Forms.DockStyle.Right;
            this.picERCode.Location = new System.Drawing.Point(112, 0);
            this.picERCode.Margin = new System.Windows.Forms.Padding(0);
            this.picERCode.Name = "picERCode";
            this.picERCode.Size = new System.Drawing.Size(68, 68);
            this.picERCode.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picERCode.TabIndex = 0;
            this.picERCode.TabStop = false;
            this.picERCode.Click += new System.EventHandler(this.picERCode_Click);
            this.picERCode.MouseHover += new System.EventHandler(this.picERCode_MouseHover);
            this.picERCode.MouseLeave += new System.EventHandler(this.picERCode_MouseLeave);
            // 
            // UCCarouseTemp1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblTip);
            this.Controls.Add(this.picERCode);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UCCarouseTemp1";
            this.Size = new System.Drawing.Size(180, 68);
            ((System.ComponentModel.ISupportInitialize)(this.picERCode)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
