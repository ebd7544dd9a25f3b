namespace App.Analysis;

/// <summary>
/// The sections of the main window, in the order of its navigation.
/// </summary>
public enum NavigationSection
{
    Overview,
    Scans,
    Lookup,
    Intelligence,
    ThreatNews,
    CveAlerts,
    DarkWebIntel,
    Update,
    Management,
    DatabaseManager,
    Reports,
    Guard,
    RansomwareGuard,
    Quarantine,
    SecurityIntegrations,
    EnterpriseTools,
    MemoryForensics,
    AutomatedUnpacker
}
