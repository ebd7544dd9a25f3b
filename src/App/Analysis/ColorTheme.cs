namespace App.Analysis;

/// <summary>
/// Colour themes of the web views; EmeraldGold is the default.
/// </summary>
public enum ColorTheme
{
    EmeraldGold,
    CoralLight,
    CoralDusk,
    RoyalViolet,
    FrostedSlateFluent,
    CarbonEmberIndustrial,
    MidnightVioletLuxe,
    ArcticSilverCommand,
    MetroSecurityGrid
}
