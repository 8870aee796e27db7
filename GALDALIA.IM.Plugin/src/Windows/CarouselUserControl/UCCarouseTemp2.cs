/*
 * Builds a 180x68 white carousel page whose only content is a label showing the activity's
 * MassContent text. Clicking the label passes the activity to the click handler, and hovering or
 * leaving reports true or false to the hover handler; null handlers are skipped.
 */
using System.Drawing;
using System.Windows.Forms;
using GALDALIA.Plugin.Entity.IM;

namespace GALDALIA.IM.Plugin.Windows.CarouselUserControl
{
    /// <summary>
    /// 轮播页：仅文字
    /// </summary>
    public class UCCarouseTemp2 : UserControl
    {
        private Label lblTip;

        public UCCarouseTemp2(RespBusinessOpportunityActivitiesInfo activitiesInfo, ClickEventHandel click, MouseHoverEventHandel mouseHover)
        {
            lblTip = new Label
            {
                Cursor = Cursors.Hand,
                Dock = DockStyle.Fill,
                Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Pixel, 134),
                ForeColor = Color.FromArgb(38, 38, 38),
                Name = "lblTip",
                Text = activitiesInfo.MassContent,
                TextAlign = ContentAlignment.MiddleLeft
            };
            // The lambdas capture activitiesInfo, so each page reports its own activity.
            lblTip.Click += (sender, e) => click?.Invoke(activitiesInfo);
            lblTip.MouseHover += (sender, e) => mouseHover?.Invoke(true);
            lblTip.MouseLeave += (sender, e) => mouseHover?.Invoke(false);
            BackColor = Color.White;
            Margin = new Padding(0);
            Size = new Size(180, 68);
            Controls.Add(lblTip);
        }
    }
}
