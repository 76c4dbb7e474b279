/*
 * Outcome of an update download: the list of extracted files on success, otherwise an error
 * message or an HTTP status. Only the list constructor sets hasResult. The status stays at its
 * default of zero unless the status constructor is used, and the message is empty unless the
 * message constructor is used, so cancellation and network failures show up as messages.
 */
using System.Collections.Generic;
using System.Net;

namespace DataManager
{
    public sealed class UpdateTransportResult
    {
        /// <summary>
        /// One shared instance is returned for every cancellation, and its message is what
        /// hasMessage reports.
        /// </summary>
        public static readonly UpdateTransportResult TRANSPORT_CANCELLED = new UpdateTransportResult("Cancelled by user.");

        private readonly bool result;

        private readonly List<LocalFileEntry> response;

        private readonly string message;

        private readonly HttpStatusCode status;

        public UpdateTransportResult(List<LocalFileEntry> response)
        {
            this.result = true;
            this.message = string.Empty;
            this.response = response;
        }

        public UpdateTransportResult(string message)
        {
            this.result = false;
            this.message = message;
            this.response = null;
        }

        public UpdateTransportResult(HttpStatusCode status)
        {
            this.result = false;
            this.message = string.Empty;
            this.response = null;
            this.status = status;
        }

        public bool hasResult()
        {
            return result;
        }

        public bool hasMessage()
        {
            return !string.Empty.Equals(message);
        }

        public string getMessage()
        {
            return message;
        }

        public HttpStatusCode getStatus()
        {
            return status;
        }

        public List<LocalFileEntry> getResponse()
        {
            return response;
        }
    }
}
