/*
 * Sends the installer's HTTP requests: HEAD requests check that a link answers and read a file's
 * length, and CreateWebClient hands out a WebClient for other transfers. When Global.ProxyUrl is
 * set, each request goes through a proxy built from Global.ProxyUrl, Global.ProxyUser and
 * Global.ProxyPassWord that is bypassed for local addresses.
 */
using GrapeCity.Installers.Ultimate.Containers;
using GrapeCity.Installers.Ultimate.Variables;
using System;
using System.Net;
using System.Windows;

namespace GrapeCity.Installers.Ultimate.Operations
{
    /// <summary>
    /// Holds methods which deal with webrequests/downloads
    /// </summary>
    internal static class WebOperations
    {
        /// <summary>
        /// Checks if a web page is operational or dead
        /// </summary>
        /// <param name="url">Url of web page</param>
        /// <returns>True if link is live, false otherwise</returns>
        internal static bool CheckIfLinkLive(string url)
        {
            // Create runs outside the try, so a malformed url throws to the caller instead of
            // returning false.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            // A HEAD request asks only for headers. Each check is bounded at 15000 ms, and a
            // timeout arrives as a WebException, which gives false.
            request.Timeout = 15000;
            request.Method = "HEAD";
            CommonOps.AddToLog(CommonOps.GetResourceString("LinkLiveLog"), url);
            if (!string.IsNullOrEmpty(Global.ProxyUrl))
            {
                // Builds the same proxy as CreateProxy; the second argument, true, skips it for
                // local addresses.
                WebProxy wp = new WebProxy(Global.ProxyUrl, true) { Credentials = new NetworkCredential(Global.ProxyUser, Global.ProxyPassWord) };
                request.Proxy = wp;
            }
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    CommonOps.AddToLog(CommonOps.GetResourceString("RsltLog"), "true");
                    // Only 200 counts as live. HttpWebRequest throws WebException for error
                    // statuses, which the catch turns into false; other exception types are not
                    // caught here.
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException e)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("RsltLog"), "false");
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 39.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), e.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), e.TargetSite.ToString());
                return false;
            }
        }

        /// <summary>
        /// The installer's length as the server reports it to a HEAD request; 0 when it can't be
        /// had.
        /// </summary>
        internal static long GetFileSize(string url)
        {
            // Unlike in CheckIfLinkLive, the request is created inside the try, and every
            // exception type is caught and returns 0.
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.Timeout = 15000;
                request.Method = "HEAD";
                if (!string.IsNullOrEmpty(Global.ProxyUrl))
                {
                    request.Proxy = CreateProxy();
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // ContentLength is -1 when the server sends no length, and Math.Max turns that
                    // into 0.
                    return Math.Max(0, response.ContentLength);
                }
            }
            catch (Exception e)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 71.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), e.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), e.TargetSite.ToString());
                return 0;
            }
        }

        /// <summary>
        /// A WebClient that goes through Global.ProxyUrl when one is set.
        /// </summary>
        internal static WebClient CreateWebClient()
        {
            // The client is returned undisposed, so the caller owns it and must dispose it.
            WebClient client = new WebClient();
            if (!string.IsNullOrEmpty(Global.ProxyUrl))
            {
                client.Proxy = CreateProxy();
            }
            return client;
        }

        private static WebProxy CreateProxy()
        {
            // Builds a new proxy on each call from the Global fields as they are at that moment,
            // so a proxy changed later applies only to later requests.
            return new WebProxy(Global.ProxyUrl, true) { Credentials = new NetworkCredential(Global.ProxyUser, Global.ProxyPassWord) };
        }
    }
}
