using System;
using System.Net;
using Dorsavia.Enterprise.Api.LicenseConsumption;

namespace Dorsavia.Enterprise.Api.Exceptions
{
    /// <summary>
    /// Exception indicating that the client reported a status code 500 (Internal server error) as a response to the HTTP request.
    /// </summary>
    public class InternalServerException : ApiException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InternalServerException"/> class.
        /// </summary>
        public InternalServerException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalServerException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        public InternalServerException(string? message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="InternalServerException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        /// <param name="innerException">Inner exception.</param>
        public InternalServerException(string? message, Exception? innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="InternalServerException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        /// <param name="body">Body of the error response from the entitlement service.</param>
        /// <param name="innerException">Inner exception.</param>
        internal InternalServerException(string? message, ErrorResponse? body, Exception? innerException)
            : base(message, HttpStatusCode.InternalServerError, body, innerException)
        {
        }
    }
}
