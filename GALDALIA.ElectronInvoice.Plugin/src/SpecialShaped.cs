using System.Linq;
using System.Drawing;

namespace GALDALIA.ElectronInvoice.Plugin
{
    /// <summary>
    /// 将一个带透明背景图片转换为一个区域
    /// </summary>
    public class SpecialShaped
    {
        /// <summary>
             /// 计算区域函数
             /// </summary>
             /// <param name="picture">原图片</param>
             /// <param name="transparentcolor">透明区域颜色</param>
        public Region ToRegion(Bitmap picture, Color transparentcolor)
        {
            // Builds the region from one-pixel-high strips, one per run of non-transparent pixels
            // in a row.
            int width;          //图象宽度
            int height;          //图象高度
            Region region;      //区域
            bool inLine;        //是否是一行很好利用的内容
            Rectangle rect;     //矩阵区块，用来合成区域
            width = picture.Width;  //得到图象宽度
            height = picture.Height;   //得到图片高度
            region = new Region();//区域清空

            //初始化
            region.MakeEmpty();
            inLine = true;
            rect = new Rectangle();
            rect.Height = 1;    //矩阵横条是一个像素高
            //根据图像从上至下计算
            for (int i = 0; i < height; i++)
            {
                inLine = true;  //新的一行开始
                // j == width stands for a transparent pixel past the row's end, so a run reaching
                // the last column is closed with that column included.
                for (int j = 0; j <= width; j++)
                {
                    // GetPixel returns an unnamed colour and Color == also compares names, so pass
                    // a colour made with Color.FromArgb.
                    if (j == width || picture.GetPixel(j, i) == transparentcolor)
                    {    //找到了背景颜色处，或行结束
                        if (!inLine)//当在一行找起时
                        {
                            // The closing transparent pixel is excluded: in row T C C T, X=1 and
                            // j=3 give width 2.
                            rect.Width = j - rect.X;           //给矩形横宽附值
                            region.Union(rect);            //同其它区域合并
                        }
                    }
                    else
                    {
                        if (inLine)  //开始找到内容
                        {
                            inLine = false;
                            rect.X = j;
                            rect.Y = i;
                        }
                    }
                    // Remembers whether this pixel was transparent, so a run is added once and the
                    // next opaque pixel starts a new strip.
                    inLine = (j == width || picture.GetPixel(j, i) == transparentcolor);
                }
            }
            return region;                   //结束，返回区域
        }
    }
}
