/*
 * Result of asking the server how many updates are pending. It holds either a count with status
 * OK, an error message with status NoContent, or just an HTTP status; the last two store -1 as the
 * count.
 */
using System.Net;

namespace DataManager
{
    internal sealed class QueryUpdateResponse
    {
        private readonly int updates;
        private readonly string message;
        private readonly HttpStatusCode status;

        public QueryUpdateResponse(int updates)
        {
            this.updates = updates;
            this.status = HttpStatusCode.OK;
            this.message = string.Empty;
        }

        public QueryUpdateResponse(string message)
        {
            this.updates = -1;
            this.status = HttpStatusCode.NoContent;
            this.message = message;
        }

        public QueryUpdateResponse(HttpStatusCode status)
        {
            this.updates = -1;
            this.status = status;
            this.message = string.Empty;
        }

        /// <summary>
        /// True for any count from the first constructor, including zero, so a reply of "0" still
        /// reports true. getUpdates gives the actual number.
        /// </summary>
        public bool hasUpdates()
        {
            return updates >= 0;
        }

        public bool hasMessage()
        {
            return !string.Empty.Equals(message);
        }

        public int getUpdates()
        {
            return updates;
        }

        public HttpStatusCode getStatus()
        {
            return status;
        }

        public string getMessage()
        {
            return message;
        }
    }
}
