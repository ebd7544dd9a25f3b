namespace ActivationClient;

/// <summary>
/// The known-exploited-vulnerabilities feed of the CVE alerts page. The window keeps one and the
/// feed itself is read through LookupClient.FetchSecondaryFeedAsync.
/// </summary>
internal sealed class VulnerabilityFeedClient
{
}

/// <summary>
/// The advisories feed of the threat news page. The window keeps one and the feed itself is read
/// through LookupClient.FetchPrimaryFeedAsync.
/// </summary>
internal sealed class AdvisoryFeedCollector
{
}
