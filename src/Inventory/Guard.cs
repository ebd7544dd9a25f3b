namespace Inventory;

/// <summary>
/// Argument checks shared by the inventory and broker contracts. Each throws an ArgumentException
/// (or one of its subclasses) naming the parameter, before any field is assigned.
/// </summary>
internal static class Guard
{
    private const int MaxSimpleTextLength = 256;
    private const int Sha256HexLength = 64;

    /// <summary>
    /// Only schema version 1 is supported.
    /// </summary>
    internal static void RequireOne(int schemaVersion)
    {
        if (schemaVersion != 1)
            throw new ArgumentOutOfRangeException(nameof(schemaVersion));
    }

    /// <summary>
    /// Simple text is non-blank, at most 256 characters, carries no control characters and no
    /// leading or trailing white space.
    /// </summary>
    internal static void RequireSimpleText(string? value, string name)
    {
        RequireNonBlank(value, name);
        if (value!.Length > MaxSimpleTextLength || value.Any(char.IsControl) || value.Trim().Length != value.Length)
            throw new ArgumentException(null, name);
    }

    internal static void RequireNonBlank(string? value, string name)
    {
        ArgumentNullException.ThrowIfNull(value, name);
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentException(null, name);
    }

    /// <summary>
    /// Null passes; any other value must be simple text.
    /// </summary>
    internal static void RequireIfPresent(string? value, string name)
    {
        if (value is not null)
            RequireSimpleText(value, name);
    }

    /// <summary>
    /// A SHA-256 digest written as 64 hexadecimal digits.
    /// </summary>
    internal static void RequireHexDigits(string? value, string name)
    {
        ArgumentNullException.ThrowIfNull(value, name);
        if (value.Length != Sha256HexLength || !value.All(Uri.IsHexDigit))
            throw new ArgumentException(null, name);
    }

    internal static void RequireDefined<T>(T value, string name) where T : struct, Enum
    {
        if (!Enum.IsDefined(typeof(T), value))
            throw new ArgumentOutOfRangeException(name);
    }

    internal static void RequireUtc(DateTimeOffset value, string name)
    {
        if (value.Offset != TimeSpan.Zero)
            throw new ArgumentException(null, name);
    }
}
