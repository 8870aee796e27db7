namespace GALDALIA.Plugin.Core.Interface
{
    /// <summary>
    /// 有主窗体的插件
    /// </summary>
    public interface IAppForm
    {
        void ShowForm();
    }
}
