// The stand-in servers as one console program: the threat-feed server on port 8780, serving the
// files of the folder given first, and the look-up provider's server on port 8781, with the API
// key, reports and comments of the JSON file given second (its form is in the README). These are
// the ports the program's settings (FEED_BASE_URI, LOOKUP_BASE_URI) default to. Stop with Ctrl+C.
using System.Text.Json;
using Stubs;

if (args.Length != 2)
{
    Console.Error.WriteLine("Usage: Servers <feed folder> <reports file>");
    return 2;
}

Dictionary<string, byte[]> documents = Directory.GetFiles(args[0]).ToDictionary(file => Path.GetFileName(file), File.ReadAllBytes);
ProviderData data = JsonSerializer.Deserialize<ProviderData>(File.ReadAllBytes(args[1]), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
    ?? throw new InvalidDataException("The reports file is empty.");
using var feeds = new FeedServer(8780, documents);
using var provider = new LookupProviderServer(8781, data.ApiKey, data.Reports ?? new(), data.Comments ?? new());
Console.WriteLine($"Feeds ({string.Join(", ", documents.Keys)}) at {feeds.BaseUri}; provider at {provider.BaseUri}.");
Thread.Sleep(Timeout.Infinite);
return 0;

/// <summary>
/// The reports file: the API key, malicious-engine counts by report path, comments by report path.
/// </summary>
internal sealed record ProviderData(string ApiKey, Dictionary<string, int>? Reports, Dictionary<string, string[]>? Comments);
