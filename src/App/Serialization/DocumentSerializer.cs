using System.Text.Json;
using System.Text.Json.Serialization;

namespace App.Serialization;

/// <summary>
/// JSON for the client's stored documents: enums by name, names as declared, and any malformed or
/// null document rejected as InvalidDataException.
/// </summary>
internal static class DocumentSerializer
{
    private static readonly JsonSerializerOptions Options = new()
    {
        MaxDepth = 32,
        Converters = { new JsonStringEnumConverter() },
    };

    internal static string Serialize<T>(T value) => JsonSerializer.Serialize(value, Options);

    internal static T Deserialize<T>(string json)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(json, Options) ?? throw new InvalidDataException("The stored document is empty.");
        }
        catch (JsonException exception)
        {
            throw new InvalidDataException("The stored document is malformed.", exception);
        }
    }
}
