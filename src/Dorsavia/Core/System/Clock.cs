namespace Dorsavia.Core.System;

/// <summary>
/// Source of the current time.
/// </summary>
public interface IClock
{
    DateTimeOffset UtcNow();
}

/// <summary>
/// The system clock.
/// </summary>
public class Clock : IClock
{
    public DateTimeOffset UtcNow() => DateTimeOffset.UtcNow;
}
