using System.Runtime.CompilerServices;

namespace Dorsavia.Core.Validation;

/// <summary>
/// Argument checks shared by the SDK. Each returns nothing or its argument, so a check can stand
/// in an assignment.
/// </summary>
internal static class ThrowHelper
{
    /// <summary>
    /// Returns <paramref name="argument"/>, or throws <see cref="ArgumentNullException"/> when it is null.
    /// </summary>
    internal static T ThrowIfNull<T>(T? argument, [CallerArgumentExpression(nameof(argument))] string? paramName = null)
    {
        return argument ?? throw new ArgumentNullException(paramName);
    }

    /// <summary>
    /// Throws when <paramref name="argument"/> is null, empty or white space only.
    /// </summary>
    internal static void ThrowIfNullOrWhitespace(string? argument, [CallerArgumentExpression(nameof(argument))] string? paramName = null)
    {
        ThrowIfNull(argument, paramName);
        if (string.IsNullOrWhiteSpace(argument))
            throw new ArgumentException("Value must not be empty or white space.", paramName);
    }

    /// <summary>
    /// Throws <see cref="FileNotFoundException"/> when no file exists at <paramref name="path"/>.
    /// </summary>
    internal static void ThrowIfFileNotExists(string path)
    {
        if (!File.Exists(path))
            throw new FileNotFoundException($"File not found: {path}", path);
    }
}
