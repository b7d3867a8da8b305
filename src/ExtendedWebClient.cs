using System;
using System.Net;
namespace JsonServiceParser
{
    /// <summary>
    /// This class extend the WebClient class to provide time out functionality 
    /// to the service call
    /// </summary>
    public class ExtendedWebClient : WebClient
    {
        /// <summary>
        /// The time out property stores the time out value that is assinged
        /// by the client web method call
        /// </summary>
        private int _timeout;
        /// <summary>
        /// Milliseconds. It applies to every request this client creates after the value is set.
        /// Requests created earlier keep their old value.
        /// </summary>
        public int Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }
        /// <summary>
        /// Overload constructor to the extended webclient class
        /// to pass the time out miliseconds value 
        /// </summary>
        /// <param name="address">Uri inupt</param>
        /// <param name="timeout">Time out value</param>
        public ExtendedWebClient(Uri address, int timeout)
        {
            //Set the timeout value to access the service url
            _timeout = timeout;
            //Create a web request for the service Uri address
            GetWebRequest(address);
        }
        /// <summary>
        /// Returns a value that specifies the Web request object for the underlying service call
        /// </summary>
        /// <param name="address">Address of the Web resource to request</param>
        /// <returns>Webrequest object</returns>
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest webRequest = base.GetWebRequest(address);
            // WebClient builds a new request for each call, so the timeout has to be copied onto
            // each one here. WebRequest.Timeout rejects negative values other than -1, which means
            // infinite.
            webRequest.Timeout = _timeout;
            return webRequest;
        }
    }
}
