// Stand-in for NanUI 0.8's local file resource handler (NetDimension.NanUI8.LocalFileResource): only records the mapping.
namespace NetDimension.NanUI8.LocalFileResource
{
    public static class LocalFileResourceExtensions
    {
        public static void UseLocalFileResource(this AppBuilder app, string scheme, string domain, string path)
        {
            app.LocalFileResources[scheme + "://" + domain] = path;
        }
    }
}
