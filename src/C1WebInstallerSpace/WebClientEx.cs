using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using GrapeCity.Installers.Ultimate.Operations;

namespace C1WebInstallerSpace
{
    /// <summary>
    /// Posts form data to the server.
    /// </summary>
    internal static class WebClientEx
    {
        /// <summary>
        /// Posts the "name=value" pairs as a form to url and returns the reply's text, or
        /// "Exception: " and the message when the post fails.
        /// </summary>
        internal static string SendRequest(string url, string[] parameters)
        {
            NameValueCollection form = new NameValueCollection();
            foreach (string parameter in parameters)
            {
                int separator = parameter.IndexOf('=');
                form.Add(parameter.Substring(0, separator), parameter.Substring(separator + 1));
            }
            try
            {
                using (WebClient client = new WebClient())
                {
                    return Encoding.UTF8.GetString(client.UploadValues(url, form));
                }
            }
            catch (Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 33.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
                return "Exception: " + ex.Message;
            }
        }
    }
}
