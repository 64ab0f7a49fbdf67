/*
 * Reads client address details from the request's X-IP or X-Forwarded-For header, returning an
 * empty string instead of null when the header is absent or blank.
 */
using Microsoft.AspNetCore.Http;

namespace FrameSDK.Help
{
    public class NetHelp
    {
        public static string GetIP(HttpRequest request)
        {
            string? ip = request.Headers["X-IP"];
            if (string.IsNullOrEmpty(ip))
            {
                ip = "";
            }
            return ip;
        }

        public static string GetProxy(HttpRequest request)
        {
            // If the header occurs more than once, converting it to a string joins the values with
            // commas.
            string? ip = request.Headers["X-Forwarded-For"];
            if (string.IsNullOrEmpty(ip))
            {
                ip = "";
            }
            return ip;
        }
    }
}
