/*
 * Extends WebClient so each request it creates gets a settable timeout in milliseconds, 60000 by
 * default.
 */
namespace VELVITO.Library.B2B.Finstat
{
    using System.Net;

    public sealed class WebClientWithTimeout : WebClient
    {
        public int Timeout { get; set; }

        public WebClientWithTimeout() : this(60000) { }

        public WebClientWithTimeout(int timeout)
        {
            Timeout = timeout;
        }

        protected override WebRequest GetWebRequest(System.Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            // The timeout is set only when the base class returns a request, so a null result
            // passes back unchanged.
            if (request is not null)
            {
                request.Timeout = Timeout;
            }

            return request;
        }
    }
}
