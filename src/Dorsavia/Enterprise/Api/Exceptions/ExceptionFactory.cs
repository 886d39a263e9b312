using System;
using System.Collections.Generic;
using System.Net;
using Dorsavia.Enterprise.Api.LicenseConsumption;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Dorsavia.Enterprise.Api.Exceptions;

namespace Dorsavia.Enterprise.Api.Exceptions
{
    /// <summary>
    /// A factory to create exceptions to throw when an error response is received from 
    /// the entitlement API.
    /// </summary>
    internal static class ExceptionFactory
    {
        /// <summary>
        /// A single completed task is shared by every call with a success response, so no new task
        /// is allocated each time.
        /// </summary>
        private static readonly Task<Exception?> NullTask = Task.FromResult<Exception?>(null);

        /// <summary>
        /// Maps the status codes that have their own exception type; any code not listed falls back
        /// to a plain ApiException that keeps the status code.
        /// </summary>
        private static Dictionary<HttpStatusCode, Func<string, ErrorResponse?, Exception?, ApiException>> _factoryMethods = new()
        {
            [HttpStatusCode.NotFound] = (msg, errorResponse, ex) => new NotFoundException(msg, errorResponse, ex),
            [HttpStatusCode.BadRequest] = (msg, errorResponse, ex) => new BadRequestException(msg, errorResponse, ex),
            [HttpStatusCode.Forbidden] = (msg, errorResponse, ex) => new ForbiddenException(msg, errorResponse, ex),
            [HttpStatusCode.Unauthorized] = (msg, errorResponse, ex) => new UnauthorizedException(msg, errorResponse, ex),
            [HttpStatusCode.InternalServerError] = (msg, errorResponse, ex) => new InternalServerException(msg, errorResponse, ex)
        };

        /// <summary>
        /// Error bodies use snake_case names, unlike the camelCase options used for normal replies
        /// in AvailableLicensesClientFactory.
        /// </summary>
        private static JsonSerializerOptions _jsonSerializerOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        };

        /// <summary>
        /// Creates an exception from the given response message, if it indicates an error.
        /// </summary>
        /// <param name="responseMessage">The response to convert to an exception, if it indicates an error.</param>
        /// <returns>An exception, or a task returning <code>null</code>, if the given response message does not indicate an error.</returns>
        internal static Task<Exception?> CreateAsync(HttpResponseMessage responseMessage)
        {
            // A null response or one with a 2xx status is not an error, so the caller receives a
            // task holding null rather than an exception.
            if (responseMessage == null || responseMessage.IsSuccessStatusCode)
            {
                return NullTask;
            }

            return CreateAsync(
                CreateMessage(responseMessage.StatusCode, responseMessage.ReasonPhrase),
                responseMessage,
                null);
        }

        /// <summary>
        /// The body is read before the status lookup, so every exception type, mapped or not,
        /// carries the parsed error body, or null if it could not be parsed.
        /// </summary>
        private static async Task<Exception?> CreateAsync(string exceptionMessage, HttpResponseMessage response, Exception? innerException)
        {
            var errorResponse = await ReadErrorResponseBodyAsync(response).ConfigureAwait(continueOnCapturedContext: false);
            if (_factoryMethods.TryGetValue(response.StatusCode, out var exceptionFactoryMethod))
            {
                return exceptionFactoryMethod.Invoke(exceptionMessage, errorResponse, innerException);
            }
            else
            {
                return new ApiException(exceptionMessage, response.StatusCode, errorResponse, innerException);
            }
        }

        /// <summary>
        /// Example: a 404 with the reason "Not Found" gives "Response status code does not indicate
        /// success: 404 (Not Found).".
        /// </summary>
        private static string CreateMessage(HttpStatusCode statusCode, string? reasonPhrase)
        {
            // same format as HttpResponseMessage.EnsureSuccessStatusCode() message
            return $"Response status code does not indicate success: {(int)statusCode} ({reasonPhrase}).";
        }

        /// <summary>
        /// Returns null instead of throwing when the body is missing, is not JSON, or cannot be
        /// mapped to ErrorResponse, so that a bad body never hides the original HTTP error. Other
        /// exception types still propagate.
        /// </summary>
        private static async Task<ErrorResponse?> ReadErrorResponseBodyAsync(HttpResponseMessage response)
        {
            try
            {
                string? content = await response.Content.ReadAsStringAsync()
                    .ConfigureAwait(continueOnCapturedContext: false);

                return JsonSerializer.Deserialize<ErrorResponse>(content, _jsonSerializerOptions);
            }
            catch (Exception ex) when (
                ex is System.NullReferenceException // message null
                || ex is ArgumentNullException // message null
                || ex is System.Text.Json.JsonException // parsing error
                || ex is NotSupportedException // deserialization to ErrorResponse not supported
                )
            {
                return null;
            }
        }
    }
}
