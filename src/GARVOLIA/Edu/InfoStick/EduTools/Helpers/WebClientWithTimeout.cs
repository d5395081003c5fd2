/*
 * WebClient that gives each request it creates a fixed timeout in milliseconds, set by overriding
 * request creation before the base client sends it.
 */
using System;
using System.Net;

namespace GARVOLIA.Edu.InfoStick.EduTools.Helpers
{
    public class WebClientWithTimeout : WebClient
    {
        private readonly int _timeout;

        public WebClientWithTimeout(int timeout)
        {
            _timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            request.Timeout = _timeout;
            return request;
        }
    }
}
