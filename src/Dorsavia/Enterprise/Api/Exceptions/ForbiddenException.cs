using System;
using System.Net;
using Dorsavia.Enterprise.Api.LicenseConsumption;

namespace Dorsavia.Enterprise.Api.Exceptions
{
    /// <summary>
    /// Exception indicating that the client reported a status code 403 (Forbidden) as a response to the HTTP request.
    /// </summary>
    public class ForbiddenException : ApiException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ForbiddenException"/> class.
        /// </summary>
        public ForbiddenException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ForbiddenException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        public ForbiddenException(string? message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="ForbiddenException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        /// <param name="innerException">Inner exception.</param>
        public ForbiddenException(string? message, Exception? innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="ForbiddenException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        /// <param name="body">Body of the error response from the entitlement service.</param>
        /// <param name="innerException">Inner exception.</param>
        internal ForbiddenException(string? message, ErrorResponse? body, Exception? innerException)
            : base(message, HttpStatusCode.Forbidden, body, innerException)
        {
        }
    }
}
