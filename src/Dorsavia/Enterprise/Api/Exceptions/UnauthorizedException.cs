using System;
using System.Net;
using Dorsavia.Enterprise.Api.LicenseConsumption;

namespace Dorsavia.Enterprise.Api.Exceptions
{
    /// <summary>
    /// Exception indicating that the client reported a status code 401 (Unauthorized) as a response to the HTTP request.
    /// </summary>
    public class UnauthorizedException : ApiException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnauthorizedException"/> class.
        /// </summary>
        public UnauthorizedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnauthorizedException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        public UnauthorizedException(string? message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="UnauthorizedException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        /// <param name="innerException">Inner exception.</param>
        public UnauthorizedException(string? message, Exception? innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="UnauthorizedException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        /// <param name="body">Body of the error response from the entitlement service.</param>
        /// <param name="innerException">Inner exception.</param>
        internal UnauthorizedException(string? message, ErrorResponse? body, Exception? innerException)
            : base(message, HttpStatusCode.Unauthorized, body, innerException)
        {
        }
    }
}
