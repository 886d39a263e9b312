using System;
using System.Net;
using Dorsavia.Enterprise.Api.LicenseConsumption;

namespace Dorsavia.Enterprise.Api.Exceptions
{
    /// <summary>
    /// Exception indicating that the client reported a status code 400 (Bad request) as a response to the HTTP request.
    /// </summary>
    public class BadRequestException : ApiException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BadRequestException"/> class.
        /// </summary>
        public BadRequestException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BadRequestException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        public BadRequestException(string? message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="BadRequestException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        /// <param name="innerException">Inner exception.</param>
        public BadRequestException(string? message, Exception? innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="BadRequestException"/> class.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        /// <param name="body">Body of the error response from the entitlement service.</param>
        /// <param name="innerException">Inner exception.</param>
        internal BadRequestException(string? message, ErrorResponse? body, Exception? innerException)
            : base(message, HttpStatusCode.BadRequest, body, innerException)
        {
        }
    }
}
