/*
 * Pins how ExceptionFactory turns an HTTP response into an exception. Each mapped status gets its
 * own ApiException subtype carrying that status, and an unmapped one such as 409 falls back to the
 * base ApiException. A non-JSON body leaves ErrorResponse null instead of failing, a JSON error
 * body is parsed into ErrorResponse, and a success status yields null.
 */
using System.Net;
using Dorsavia.Enterprise.Api.Exceptions;

namespace Dorsavia.Tests.Enterprise;

public class ExceptionFactoryTests
{
    [Theory]
    [InlineData(HttpStatusCode.BadRequest, typeof(BadRequestException))]
    [InlineData(HttpStatusCode.Unauthorized, typeof(UnauthorizedException))]
    [InlineData(HttpStatusCode.Forbidden, typeof(ForbiddenException))]
    [InlineData(HttpStatusCode.NotFound, typeof(NotFoundException))]
    [InlineData(HttpStatusCode.InternalServerError, typeof(InternalServerException))]
    [InlineData(HttpStatusCode.Conflict, typeof(ApiException))]
    public async Task EachMappedStatusGivesItsOwnTypeEvenWithoutAJsonBody(HttpStatusCode status, Type expected)
    {
        // The HTML body cannot be parsed as an error response, so the exception type has to come
        // from the status code alone.
        var exception = await ExceptionFactory.CreateAsync(new HttpResponseMessage(status) { Content = new StringContent("<html>gateway</html>") });

        var apiException = Assert.IsAssignableFrom<ApiException>(exception);
        Assert.Equal(expected, exception.GetType());
        Assert.Equal(status, apiException.StatusCode);
        Assert.Null(apiException.ErrorResponse);
    }

    [Fact]
    public async Task ErrorBodyIsReadAndSuccessIsNoError()
    {
        var body = new StringContent("""{ "error_message": "Token expired", "error_key": "unauthorized" }""");

        var exception = (ApiException)(await ExceptionFactory.CreateAsync(new HttpResponseMessage(HttpStatusCode.Unauthorized) { Content = body }))!;

        Assert.Equal("Token expired", exception.ErrorResponse!.ErrorMessage);
        Assert.Null(await ExceptionFactory.CreateAsync(new HttpResponseMessage(HttpStatusCode.OK)));
    }
}
