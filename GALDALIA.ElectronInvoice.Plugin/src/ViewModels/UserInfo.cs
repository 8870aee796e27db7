/*
 * Carries a taxpayer's identity, device and session data, plus an AppResourceInfo holder, as a
 * settable object with no behaviour beyond its constructor.
 */
using Newtonsoft.Json;

namespace GALDALIA.ElectronInvoice.Plugin.ViewModels
{
    public class UserInfo
    {
        /// <summary>
        /// Creates AppResourceInfo up front, so a new UserInfo has it non-null unless it is set to
        /// null later.
        /// </summary>
        public UserInfo()
        {
            AppResourceInfo = new AppResourceInfo();
        }

        /// <summary>
        /// 纳税人识别号
        /// </summary>
        public string TaxNo { get; set; }

        /// <summary>
        /// 纳税人名称
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Ukey盘号
        /// </summary>
        public string DiskNo { get; set; }

        /// <summary>
        /// 设备型号
        /// </summary>
        public string DiskType { get; set; }

        /// <summary>
        /// 税局Code
        /// </summary>
        public string TaxAuthorityCode { get; set; }

        /// <summary>
        /// 获取税务临时登录token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 软件启动来源
        /// </summary>
        public int SoftwareStartupSource { get; set; }

        public AppResourceInfo AppResourceInfo { get; set; }

        /// <summary>
        /// Nullable, so a third state, not set, is kept apart from true and false.
        /// </summary>
        public bool? LuckyDraw { get; set; }
        public string reserveTaxno { get; set; }
        public string OperateJson { get; set; }//数电操作步骤JSON
        public string HijackOperateJson { get; set; }//数电操作步骤劫持JSON

        public bool IsPopbxw { get; set; } = false;   //孔盘是否通知过不享文本
        public string AccessType { get; set; }//访问类型
    }

    public class AppResourceInfo
    {
        public string LogoBase64 { get; set; }
    }
}
