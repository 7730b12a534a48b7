using System;
using System.Net;

namespace MyTube6
{
    /// <summary>
    /// WebClient that sends the given cookies with its HTTP requests. Some portals give out video
    /// links that answer only together with the cookies of the page the link was found on.
    /// </summary>
    internal class CookieAwareWebClient : WebClient
    {
        /// <summary>
        /// Held by reference, so cookies the server sets back land in the video's own container.
        /// May be null, which sends no cookies.
        /// </summary>
        private CookieContainer m_Cookies;

        public CookieAwareWebClient(CookieContainer cookies)
        {
            m_Cookies = cookies;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);

            // Only HTTP requests carry cookies; file links get a FileWebRequest and pass unchanged.
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.CookieContainer = m_Cookies;
            }
            return request;
        }
    }
}
