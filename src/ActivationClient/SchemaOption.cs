namespace ActivationClient;

/// <summary>
/// One stored user indicator, as the indicator store writes it: schema 1, user-provided and
/// alert-only, or it is refused.
/// </summary>
public sealed record SchemaOption
{
    /// <summary>
    /// The check covers every field, so an instance always holds schema 1, a non-blank id and
    /// value, a defined kind, the user-provided flag and the AlertOnly ceiling.
    /// </summary>
    public SchemaOption(int schemaVersion, string id, QueryFormat kind, string value, bool isUserProvided, AlertMode responseCeiling)
    {
        if (schemaVersion != 1 || string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(value) || !Enum.IsDefined(kind)
            || !isUserProvided || responseCeiling != AlertMode.AlertOnly)
        {
            throw new InvalidDataException("The indicator document is not a schema-1, user-provided, alert-only indicator.");
        }

        SchemaVersion = schemaVersion;
        Id = id;
        Kind = kind;
        Value = value;
        IsUserProvided = isUserProvided;
        ResponseCeiling = responseCeiling;
    }

    public int SchemaVersion { get; }

    public string Id { get; }

    public QueryFormat Kind { get; }

    public string Value { get; }

    public bool IsUserProvided { get; }

    public AlertMode ResponseCeiling { get; }

    /// <summary>
    /// Schema version and ceiling are dropped here because the constructor allows only one value
    /// for each.
    /// </summary>
    internal Indicator ToOptionRecord() => new(Id, Kind, Value, IsUserProvided);
}
