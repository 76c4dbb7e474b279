/*
 * Outcome of one form upload: the HTTP status plus, for failures, the form's display name and an
 * error text. The two shared instances carry only a status, so their display and message are null.
 */
using System.Net;

namespace DataManager
{
    public class TransportResponse
    {
        public static readonly TransportResponse HTTP_OK = new TransportResponse(HttpStatusCode.OK);
        public static readonly TransportResponse HTTP_UNAUTHORIZED = new TransportResponse(HttpStatusCode.Unauthorized);

        private readonly HttpStatusCode status;

        private readonly string message;

        private readonly string display;

        public TransportResponse(string display, HttpStatusCode status, string message)
        {
            this.display = display;
            this.status = status;
            this.message = message;
        }

        public TransportResponse(HttpStatusCode status)
        {
            this.status = status;
        }

        public HttpStatusCode getCode()
        {
            return status;
        }

        public string getDisplay()
        {
            return display;
        }

        public string getMessage()
        {
            return message;
        }

        /// <summary>
        /// Stops a batch on 401 or 400. FormTransport reports failures with no server reply as
        /// BadRequest, so those stop it too, while other error statuses let the next form go.
        /// </summary>
        public bool canContinue()
        {
            return !(HttpStatusCode.Unauthorized.Equals(status) ||
                    HttpStatusCode.BadRequest.Equals(status));
        }
    }
}
