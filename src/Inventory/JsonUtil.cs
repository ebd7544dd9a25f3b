using System.Text.Json;

namespace Inventory;

/// <summary>
/// JSON for the small broker messages: at most 64 KiB of text and a shallow nesting depth, so a
/// hostile message can force neither a large allocation nor deep recursion.
/// </summary>
internal static class JsonUtil
{
    private const int MaxJsonLength = 64 * 1024;

    private static readonly JsonSerializerOptions Options = new() { MaxDepth = 16 };

    internal static string SerializeSmall<T>(T value)
    {
        string json = JsonSerializer.Serialize(value, Options);
        if (json.Length > MaxJsonLength)
            throw new InvalidDataException();
        return json;
    }

    /// <summary>
    /// Malformed, oversized or null documents and values the contract constructors reject all
    /// surface as InvalidDataException.
    /// </summary>
    internal static T DeserializeSmall<T>(string json)
    {
        if (json is null || json.Length > MaxJsonLength)
            throw new InvalidDataException();
        try
        {
            return JsonSerializer.Deserialize<T>(json, Options) ?? throw new InvalidDataException();
        }
        catch (Exception exception) when (exception is JsonException or ArgumentException or NotSupportedException)
        {
            throw new InvalidDataException(exception.Message, exception);
        }
    }
}
