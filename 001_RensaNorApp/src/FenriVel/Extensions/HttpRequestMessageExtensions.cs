/*
 * Appends one query parameter to a request's URI by building the string, using "?" or "&"
 * depending on whether the URL already has a question mark. Only the value is URL-encoded.
 */
using System;
using System.Net.Http;
using System.Web;

namespace FenriVel.Extensions
{
    public static class HttpRequestMessageExtensions
    {
        public static void AddQueryParam(this HttpRequestMessage httpRequestMessage, string key, string value)
        {
            // current url
            string url = httpRequestMessage.RequestUri.OriginalString;

            // For example, "api/x" with key "a" and value "b c" becomes "api/x?a=b+c".
            if (!url.Contains("?"))
            {
                url += "?";
            }
            else
            {
                url += "&";
            }

            // Add new query param
            url += key + "=" + HttpUtility.UrlEncode(value);

            // update original one
            httpRequestMessage.RequestUri = new System.Uri(url, UriKind.RelativeOrAbsolute);
        }
    }
}
