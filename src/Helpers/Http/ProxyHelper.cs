/*
 * Applies the stored proxy settings to an HttpClientHandler. ConfigureProxy either turns the proxy
 * off, keeps the system proxy with chosen credentials, or builds an explicit WebProxy from the
 * type, host and port. Credentials come either from the current Windows user or from a credential
 * stored through CredentialManager.
 */
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Http;
using SymeRio.Enums;
using SymeRio.Helpers.WinApi;
using SymeRio.Managers;

namespace SymeRio.Helpers.Http
{
    internal class ProxyHelper
    {
        private static ILogger _logger = LoggingManager.GetLogger<ProxyHelper>();

        public static void ConfigureProxy(HttpClientHandler httpClientHandler)
        {
            // Settings are read at each call, so a handler configured earlier does not see later
            // changes.
            var settings = SettingsManager.Settings;

            if(settings.ProxyType == ProxyType.Disabled)
            {
                _logger.LogDebug("Explicitely disable proxy");
                httpClientHandler.UseProxy = false;
                return;
            }

            _logger.LogDebug("Activating proxy type: {ProxyType} auth: {ProxyAuthMode}",
                settings.ProxyType, settings.ProxyAuthMode);

            if (settings.ProxyType == ProxyType.SystemDefault)
            {
                AttachSystemDefaultProxy(httpClientHandler, settings);
            }
            else
            {
                // Any type other than Disabled and SystemDefault is treated as a custom proxy, and
                // its enum name becomes the URL scheme.
                AttachCustomProxy(httpClientHandler, settings);
            }
        }

        private static void AttachSystemDefaultProxy(HttpClientHandler httpClientHandler, Models.Settings.AppSettings settings)
        {
            // No Proxy object is set, so the handler keeps using the system proxy.
            httpClientHandler.UseProxy = true;
            switch (settings.ProxyAuthMode)
            {
                case ProxyAuthMode.None:
                    httpClientHandler.DefaultProxyCredentials = null;
                    break;
                case ProxyAuthMode.Default:
                    _logger.LogDebug("Using default credentials in system default proxy");
                    httpClientHandler.DefaultProxyCredentials = CredentialCache.DefaultCredentials;
                    break;
                // With no stored credential, DefaultProxyCredentials is left as it was.
                case ProxyAuthMode.Custom:
                    var credential = GetNetworkCredential();
                    if (credential != null)
                    {
                        _logger.LogDebug("Using custom credentials in system default proxy");
                        httpClientHandler.DefaultProxyCredentials = credential;
                    }

                    break;
                default:
                    break;
            }
        }

        private static void AttachCustomProxy(HttpClientHandler httpClientHandler, Models.Settings.AppSettings settings)
        {
            var proxyUrl = $"{settings.ProxyType.ToString().ToLower()}://{settings.ProxyHost}";
            if(settings.ProxyPort > 0)
            {
                proxyUrl+= $":{settings.ProxyPort}";
            }

            // Passing false for bypassOnLocal sends local addresses through the proxy too.
            var webProxy = new WebProxy(proxyUrl, false);
            httpClientHandler.UseProxy = true;
            httpClientHandler.Proxy = webProxy;

            _logger.LogDebug("Using proxy: {ProxyUrl} ", proxyUrl);

            switch (settings.ProxyAuthMode)
            {
                case ProxyAuthMode.None:
                    webProxy.UseDefaultCredentials = false;
                    break;
                case ProxyAuthMode.Default:
                    _logger.LogDebug("Using default credentials in custom proxy");
                    webProxy.UseDefaultCredentials = true;
                    break;
                // If no credential is stored, the proxy keeps its existing credential settings.
                case ProxyAuthMode.Custom:
                    var credential = GetNetworkCredential();
                    if (credential != null)
                    {
                        _logger.LogDebug("Using custom credentials in custom proxy");
                        webProxy.UseDefaultCredentials = false;

                        webProxy.Credentials = credential;
                    }
                        
                    break;
                default:
                    break;
            }
        }

        private static NetworkCredential? GetNetworkCredential()
        {
             var isSuccess = CredentialManager.ReadCredential(Constants.GENERAL.CREDENTIAL_PROXY, out string username, out string password);
            // A failed read counts as having neither a name nor a password.
            var isUserNameAvailable = isSuccess && !string.IsNullOrEmpty(username);
            var isPasswordAvailable = isSuccess && !string.IsNullOrEmpty(password);

            // Either part alone is enough, so a stored name with an empty password still yields a
            // credential.
            if (isUserNameAvailable || isPasswordAvailable)
            {
                return new NetworkCredential(username, password);
            }

            return null;
        }
    }
}
