using System;
using System.Net;
using Dorsavia.Enterprise.Api.LicenseConsumption;

namespace Dorsavia.Enterprise.Api.Exceptions
{
    /// <summary>
    /// Exception indicating that the licensing service answered an HTTP request with an error status code.
    /// </summary>
    public class ApiException : Exception
    {
        /// <summary>
        /// Status code of the response; null when not created from a response.
        /// </summary>
        public HttpStatusCode? StatusCode { get; }

        /// <summary>
        /// Body of the error response, or null when it could not be read.
        /// </summary>
        public ErrorResponse? ErrorResponse { get; }

        public ApiException()
        {
        }

        public ApiException(string? message) : base(message)
        {
        }

        public ApiException(string? message, Exception? innerException) : base(message, innerException)
        {
        }

        internal ApiException(string? message, HttpStatusCode statusCode, ErrorResponse? body, Exception? innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            ErrorResponse = body;
        }
    }
}
