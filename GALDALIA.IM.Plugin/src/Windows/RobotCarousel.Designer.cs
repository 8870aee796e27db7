using System.Windows.Forms;

namespace GALDALIA.IM.Plugin.Windows
{
}
