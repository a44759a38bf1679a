/*
 * Routes Velopack's update downloads through the app's proxy settings by passing the base
 * downloader's handler through ProxyHelper.
 */
using System.Net.Http;

namespace SymeRio.Helpers.Velopack
{
    internal class AutoProxyHttpClientFileDownloader : global::Velopack.Sources.HttpClientFileDownloader
    {
        protected override HttpClientHandler CreateHttpClientHandler()
        {
            var handler = base.CreateHttpClientHandler();
            Http.ProxyHelper.ConfigureProxy(handler);
            return handler;
        }
    }
}
