/*
 * Builds a 180x68 white carousel page filled by a clickable picture of the activity. It forwards
 * clicks with the activity and reports hover state as true or false.
 */
using System.Drawing;
using System.Windows.Forms;
using GALDALIA.IM.Plugin.Common;
using GALDALIA.Plugin.Entity.IM;

namespace GALDALIA.IM.Plugin.Windows.CarouselUserControl
{
    /// <summary>
    /// 轮播页：仅图片
    /// </summary>
    public class UCCarouseTemp3 : UserControl
    {
        private PictureBox picERCode;

        public UCCarouseTemp3(RespBusinessOpportunityActivitiesInfo activitiesInfo, ClickEventHandel click, MouseHoverEventHandel mouseHover)
        {
            picERCode = new PictureBox
            {
                Cursor = Cursors.Hand,
                Dock = DockStyle.Fill,
                Image = new CarouselUserControlImage().GetImage(activitiesInfo.ActivityId, activitiesInfo.PicAddress),
                Name = "picERCode",
                SizeMode = PictureBoxSizeMode.StretchImage
            };
            picERCode.Click += (sender, e) => click?.Invoke(activitiesInfo);
            picERCode.MouseHover += (sender, e) => mouseHover?.Invoke(true);
            picERCode.MouseLeave += (sender, e) => mouseHover?.Invoke(false);
            BackColor = Color.White;
            Margin = new Padding(0);
            Size = new Size(180, 68);
            Controls.Add(picERCode);
        }
    }
}
