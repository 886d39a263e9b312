using System;
using System.Net;
using Dorsavia.Enterprise.Api.LicenseConsumption;

namespace Dorsavia.Enterprise.Api.Exceptions
{
    /// <summary>
    /// Exception indicating that the client reported a status code 404 (Not found) as a response to the HTTP request.
    /// </summary>
    public class NotFoundException : ApiException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotFoundException"/> class.
        /// </summary>
        public NotFoundException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotFoundException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        public NotFoundException(string? message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="NotFoundException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        /// <param name="innerException">Inner exception.</param>
        public NotFoundException(string? message, Exception? innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="NotFoundException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        /// <param name="body">Body of the error response from the entitlement service.</param>
        /// <param name="innerException">Inner exception.</param>
        internal NotFoundException(string? message, ErrorResponse? body, Exception? innerException)
            : base(message, HttpStatusCode.NotFound, body, innerException)
        {
        }
    }
}
