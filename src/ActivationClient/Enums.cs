namespace ActivationClient;

/// <summary>
/// How a look-up or scan ended.
/// </summary>
public enum LookupOutcome
{
    Succeeded = 0,
    Unavailable,
    Cancelled,
    Malformed,
    Oversized
}

/// <summary>
/// How much of the question a result covers.
/// </summary>
public enum CoverageLevel
{
    None,
    Partial,
    Complete
}

/// <summary>
/// What a result says about the item.
/// </summary>
public enum MatchVerdict
{
    Inconclusive,
    NoKnownMatch,
    IndicatorMatch,
    Confirmed,
    Informational,
    Successful
}

/// <summary>
/// The strongest response a result may lead to.
/// </summary>
public enum AlertMode
{
    None,
    AlertOnly
}

/// <summary>
/// State of a cached list shown on a page.
/// </summary>
public enum CacheState
{
    Idle,
    Empty,
    Populated,
    Degraded,
    Error
}

/// <summary>
/// Why a cached list could not be filled.
/// </summary>
public enum FailureReason
{
    None,
    NetworkUnavailable,
    OperationFailure
}

/// <summary>
/// The kind of a user indicator, which also names its folder in the indicator store.
/// </summary>
public enum QueryFormat
{
    Md5,
    Sha1,
    Sha256,
    Hex,
    Yara
}

/// <summary>
/// The rule file categories of the detection library.
/// </summary>
public enum IndicatorCategory
{
    PlainHashes,
    CustomHashes,
    CustomSignatures,
    CustomYaraRules,
    RemovedFiles
}

/// <summary>
/// The kinds of indicator a look-up takes.
/// </summary>
public enum IndicatorType
{
    FileHash,
    Url,
    IpAddress,
    Domain
}
