using App.Resources;

namespace VulnerabilityFeeds;

/// <summary>
/// A stored setting: one JSON object whose single property, under the name LanguagePreference
/// reads back, holds the value.
/// </summary>
public sealed class SettingsEnvelope<T> : Dictionary<string, T>
{
	public SettingsEnvelope(T value)
	{
		this[EncryptedStrings.Lookup(7306)] = value;
	}
}
