/*
 * Builds a fixed, read-only catalogue of UI colour themes when the class is first touched, and
 * hands them out by enum value or by name. Each profile method passes a theme identity, looked-up
 * name and intended-use strings, a dark flag, a shared shape and 26 "#RRGGBB" strings to Create.
 * Create parses them into colours and derives hover and pressed shades for four action groups. The
 * static constructor then checks the whole set for completeness, unique identities and names,
 * opaque backgrounds and a minimum text contrast. Any failure throws during type initialization,
 * so the class cannot be used at all.
 */
namespace App.Controls;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using App.Resources;

internal static class ThemePresets
{
    /// <summary>
    /// Lowest accepted foreground/background contrast ratio for every swatch checked in
    /// ValidateProfiles. Ratios run from 1 (identical luminance) to 21 (white on black).
    /// </summary>
    private const double MinimumTextContrast = 4.5;
    /// <summary>
    /// Shape instances are shared rather than built per profile. MaterialShape is reused by five
    /// profiles, and each of the other four shapes by one.
    /// </summary>
    private static readonly ControlStyle MaterialShape = new ControlStyle(ThemeVariant.Material, 8, 9, FillStyle.Solid, false, false);
    private static readonly ControlStyle DenseShape = new ControlStyle(ThemeVariant.Dense, 10, 10, FillStyle.Solid, true, false);
    private static readonly ControlStyle QuietShape = new ControlStyle(ThemeVariant.Quiet, 12, 12, FillStyle.Gradient, true, true);
    private static readonly ControlStyle SemanticShape = new ControlStyle(ThemeVariant.Semantic, 4, 4, FillStyle.Solid, false, false);
    private static readonly ControlStyle FunctionalShape = new ControlStyle(ThemeVariant.Functional, 2, 2, FillStyle.Glass, true, false);
    /// <summary>
    /// Array order fixes the order of Themes. This initializer must stay above ProfilesById,
    /// because static field initializers run in textual order and the dictionary reads Profiles.
    /// </summary>
    private static readonly IReadOnlyList<ThemeDefinition> Profiles = Array.AsReadOnly(
    [
        CreateWindowsXpGray(),
        CreateWindows98Blue(),
        CreateWindows7Aero(),
        CreateWindowsNtDesktop(),
        CreateTripleLaneBlue(),
        CreateTripleLaneWhiteTeal(),
        CreateClient3DRed(),
        CreatePlexMetal(),
        CreateTripleLaneRed(),
    ]);
    /// <summary>
    /// ToDictionary throws on a repeated Id while this field initializes, before ValidateProfiles
    /// gets to run its own duplicate check.
    /// </summary>
    private static readonly IReadOnlyDictionary<ThemePalette, ThemeDefinition> ProfilesById = new ReadOnlyDictionary<ThemePalette, ThemeDefinition>(
        Profiles.ToDictionary(static profile => profile.Id));
    /// <summary>
    /// Runs after all static field initializers, so validation sees both collections fully built.
    /// An exception here leaves the type unusable: every later access throws
    /// TypeInitializationException.
    /// </summary>
    static ThemePresets()
    {
        ValidateProfiles();
    }

    /// <summary>
    /// Exposes the validated list in declaration order, for callers that enumerate every theme.
    /// </summary>
    internal static IReadOnlyList<ThemeDefinition> Themes => Profiles;

    /// <summary>
    /// Resolves through the dictionary, so it depends on ValidateProfiles having proved that every
    /// enum value has a profile.
    /// </summary>
    internal static ThemeDefinition DefaultTheme => ProfilesById[ThemePalette.WindowsXpGray];

    /// <summary>
    /// Strict lookup for callers holding an enum value. A value cast from an undefined integer has
    /// no entry and throws instead of falling back.
    /// </summary>
    internal static ThemeDefinition GetTheme(ThemePalette profileId)
    {
        if (ProfilesById.TryGetValue(profileId, out var profile))
            return profile;

        throw new ArgumentOutOfRangeException(nameof(profileId), profileId, "Unknown UI profile.");
    }

    /// <summary>
    /// Lenient lookup, e.g. for a stored setting, that never throws. Null, empty or misspelled
    /// text, and names that differ only in case, all fall back to DefaultTheme.
    /// </summary>
    internal static ThemeDefinition GetThemeByName(string? profileId)
    {
        // With ignoreCase false, "windowsxpgray" fails to parse. Enum.TryParse also accepts
        // numeric text such as "42", which parses even when undefined; the dictionary check then
        // sends that case to the default too.
        if (!Enum.TryParse<ThemePalette>(profileId, false, out var parsedProfileId)
            || !ProfilesById.TryGetValue(parsedProfileId, out var profile))
        {
            return DefaultTheme;
        }

        return profile;
    }

    /// <summary>
    /// Symmetric in its arguments because it orders the two luminances itself. Example: white on
    /// black gives (1 + 0.05) / (0 + 0.05) = 21, and any colour against itself gives 1.
    /// </summary>
    internal static double ContrastRatio(Color foreground, Color background)
    {
        var lighter = Math.Max(RelativeLuminance(foreground), RelativeLuminance(background));
        var darker = Math.Min(RelativeLuminance(foreground), RelativeLuminance(background));
        // The 0.05 added to both terms keeps the divisor above zero when the darker colour is pure
        // black.
        return (lighter + 0.05) / (darker + 0.05);
    }

    /// <summary>
    /// Arguments are positional and map one-to-one onto Create's parameters, from window through
    /// info. Repeating a lookup index gives two slots the same colour; here the input text and the
    /// primary action text share one value.
    /// </summary>
    private static ThemeDefinition CreateWindowsXpGray() => Create(
            ThemePalette.WindowsXpGray,
            EncryptedStrings.Lookup(455),
            EncryptedStrings.Lookup(456),
            true,
            MaterialShape,
            EncryptedStrings.Lookup(457),
            EncryptedStrings.Lookup(458),
            EncryptedStrings.Lookup(459),
            EncryptedStrings.Lookup(460),
            EncryptedStrings.Lookup(461),
            EncryptedStrings.Lookup(462),
            EncryptedStrings.Lookup(463),
            EncryptedStrings.Lookup(464),
            EncryptedStrings.Lookup(465),
            EncryptedStrings.Lookup(466),
            EncryptedStrings.Lookup(467),
            EncryptedStrings.Lookup(468),
            EncryptedStrings.Lookup(469),
            EncryptedStrings.Lookup(470),
            EncryptedStrings.Lookup(471),
            EncryptedStrings.Lookup(464),
            EncryptedStrings.Lookup(472),
            EncryptedStrings.Lookup(473),
            EncryptedStrings.Lookup(474),
            EncryptedStrings.Lookup(475),
            EncryptedStrings.Lookup(476),
            EncryptedStrings.Lookup(477),
            EncryptedStrings.Lookup(478),
            EncryptedStrings.Lookup(479),
            EncryptedStrings.Lookup(480),
            EncryptedStrings.Lookup(481));

    /// <summary>
    /// Passes false for dark, so hover shades in Create blend towards black instead of white.
    /// </summary>
    private static ThemeDefinition CreateWindows98Blue() => Create(
            ThemePalette.Windows98Blue,
            EncryptedStrings.Lookup(482),
            EncryptedStrings.Lookup(483),
            false,
            MaterialShape,
            EncryptedStrings.Lookup(484),
            EncryptedStrings.Lookup(485),
            EncryptedStrings.Lookup(486),
            EncryptedStrings.Lookup(485),
            EncryptedStrings.Lookup(487),
            EncryptedStrings.Lookup(488),
            EncryptedStrings.Lookup(489),
            EncryptedStrings.Lookup(490),
            EncryptedStrings.Lookup(491),
            EncryptedStrings.Lookup(492),
            EncryptedStrings.Lookup(493),
            EncryptedStrings.Lookup(494),
            EncryptedStrings.Lookup(495),
            EncryptedStrings.Lookup(496),
            EncryptedStrings.Lookup(494),
            EncryptedStrings.Lookup(497),
            EncryptedStrings.Lookup(498),
            EncryptedStrings.Lookup(499),
            EncryptedStrings.Lookup(500),
            EncryptedStrings.Lookup(501),
            EncryptedStrings.Lookup(497),
            EncryptedStrings.Lookup(502),
            EncryptedStrings.Lookup(503),
            EncryptedStrings.Lookup(504),
            EncryptedStrings.Lookup(505),
            EncryptedStrings.Lookup(506));

    private static ThemeDefinition CreateWindows7Aero() => Create(
            ThemePalette.Windows7Aero,
            EncryptedStrings.Lookup(507),
            EncryptedStrings.Lookup(508),
            true,
            MaterialShape,
            EncryptedStrings.Lookup(509),
            EncryptedStrings.Lookup(510),
            EncryptedStrings.Lookup(511),
            EncryptedStrings.Lookup(512),
            EncryptedStrings.Lookup(513),
            EncryptedStrings.Lookup(514),
            EncryptedStrings.Lookup(515),
            EncryptedStrings.Lookup(516),
            EncryptedStrings.Lookup(517),
            EncryptedStrings.Lookup(518),
            EncryptedStrings.Lookup(519),
            EncryptedStrings.Lookup(520),
            EncryptedStrings.Lookup(521),
            EncryptedStrings.Lookup(522),
            EncryptedStrings.Lookup(523),
            EncryptedStrings.Lookup(516),
            EncryptedStrings.Lookup(524),
            EncryptedStrings.Lookup(525),
            EncryptedStrings.Lookup(526),
            EncryptedStrings.Lookup(527),
            EncryptedStrings.Lookup(528),
            EncryptedStrings.Lookup(529),
            EncryptedStrings.Lookup(530),
            EncryptedStrings.Lookup(531),
            EncryptedStrings.Lookup(532),
            EncryptedStrings.Lookup(533));

    private static ThemeDefinition CreateWindowsNtDesktop() => Create(
            ThemePalette.WindowsNtDesktop,
            EncryptedStrings.Lookup(534),
            EncryptedStrings.Lookup(535),
            true,
            MaterialShape,
            EncryptedStrings.Lookup(536),
            EncryptedStrings.Lookup(537),
            EncryptedStrings.Lookup(538),
            EncryptedStrings.Lookup(539),
            EncryptedStrings.Lookup(540),
            EncryptedStrings.Lookup(541),
            EncryptedStrings.Lookup(542),
            EncryptedStrings.Lookup(543),
            EncryptedStrings.Lookup(544),
            EncryptedStrings.Lookup(545),
            EncryptedStrings.Lookup(546),
            EncryptedStrings.Lookup(547),
            EncryptedStrings.Lookup(548),
            EncryptedStrings.Lookup(549),
            EncryptedStrings.Lookup(550),
            EncryptedStrings.Lookup(543),
            EncryptedStrings.Lookup(551),
            EncryptedStrings.Lookup(552),
            EncryptedStrings.Lookup(553),
            EncryptedStrings.Lookup(554),
            EncryptedStrings.Lookup(555),
            EncryptedStrings.Lookup(556),
            EncryptedStrings.Lookup(557),
            EncryptedStrings.Lookup(558),
            EncryptedStrings.Lookup(559),
            EncryptedStrings.Lookup(560));

    /// <summary>
    /// Some lookup indices, such as 497 and 531, recur across several profiles, so those slots
    /// share one string between themes.
    /// </summary>
    private static ThemeDefinition CreateTripleLaneBlue() => Create(
            ThemePalette.TripleLaneBlue,
            EncryptedStrings.Lookup(561),
            EncryptedStrings.Lookup(562),
            true,
            DenseShape,
            EncryptedStrings.Lookup(563),
            EncryptedStrings.Lookup(564),
            EncryptedStrings.Lookup(565),
            EncryptedStrings.Lookup(566),
            EncryptedStrings.Lookup(567),
            EncryptedStrings.Lookup(568),
            EncryptedStrings.Lookup(569),
            EncryptedStrings.Lookup(570),
            EncryptedStrings.Lookup(571),
            EncryptedStrings.Lookup(572),
            EncryptedStrings.Lookup(573),
            EncryptedStrings.Lookup(574),
            EncryptedStrings.Lookup(575),
            EncryptedStrings.Lookup(576),
            EncryptedStrings.Lookup(577),
            EncryptedStrings.Lookup(497),
            EncryptedStrings.Lookup(565),
            EncryptedStrings.Lookup(578),
            EncryptedStrings.Lookup(579),
            EncryptedStrings.Lookup(580),
            EncryptedStrings.Lookup(581),
            EncryptedStrings.Lookup(582),
            EncryptedStrings.Lookup(530),
            EncryptedStrings.Lookup(531),
            EncryptedStrings.Lookup(583),
            EncryptedStrings.Lookup(584));

    private static ThemeDefinition CreateTripleLaneWhiteTeal() => Create(
            ThemePalette.TripleLaneWhiteTeal,
            EncryptedStrings.Lookup(585),
            EncryptedStrings.Lookup(586),
            true,
            MaterialShape,
            EncryptedStrings.Lookup(587),
            EncryptedStrings.Lookup(588),
            EncryptedStrings.Lookup(589),
            EncryptedStrings.Lookup(590),
            EncryptedStrings.Lookup(591),
            EncryptedStrings.Lookup(592),
            EncryptedStrings.Lookup(593),
            EncryptedStrings.Lookup(594),
            EncryptedStrings.Lookup(595),
            EncryptedStrings.Lookup(596),
            EncryptedStrings.Lookup(597),
            EncryptedStrings.Lookup(598),
            EncryptedStrings.Lookup(599),
            EncryptedStrings.Lookup(600),
            EncryptedStrings.Lookup(601),
            EncryptedStrings.Lookup(602),
            EncryptedStrings.Lookup(603),
            EncryptedStrings.Lookup(604),
            EncryptedStrings.Lookup(605),
            EncryptedStrings.Lookup(606),
            EncryptedStrings.Lookup(607),
            EncryptedStrings.Lookup(608),
            EncryptedStrings.Lookup(609),
            EncryptedStrings.Lookup(479),
            EncryptedStrings.Lookup(610),
            EncryptedStrings.Lookup(611));

    private static ThemeDefinition CreateClient3DRed() => Create(
            ThemePalette.Client3DRed,
            EncryptedStrings.Lookup(612),
            EncryptedStrings.Lookup(613),
            true,
            QuietShape,
            EncryptedStrings.Lookup(614),
            EncryptedStrings.Lookup(615),
            EncryptedStrings.Lookup(616),
            EncryptedStrings.Lookup(617),
            EncryptedStrings.Lookup(618),
            EncryptedStrings.Lookup(619),
            EncryptedStrings.Lookup(620),
            EncryptedStrings.Lookup(621),
            EncryptedStrings.Lookup(622),
            EncryptedStrings.Lookup(623),
            EncryptedStrings.Lookup(624),
            EncryptedStrings.Lookup(625),
            EncryptedStrings.Lookup(626),
            EncryptedStrings.Lookup(627),
            EncryptedStrings.Lookup(628),
            EncryptedStrings.Lookup(497),
            EncryptedStrings.Lookup(629),
            EncryptedStrings.Lookup(630),
            EncryptedStrings.Lookup(631),
            EncryptedStrings.Lookup(632),
            EncryptedStrings.Lookup(633),
            EncryptedStrings.Lookup(634),
            EncryptedStrings.Lookup(635),
            EncryptedStrings.Lookup(531),
            EncryptedStrings.Lookup(636),
            EncryptedStrings.Lookup(637));

    /// <summary>
    /// Uses lookup 497 for command rail, surface and primary action text alike, so all three come
    /// out as the same colour.
    /// </summary>
    private static ThemeDefinition CreatePlexMetal() => Create(
            ThemePalette.PlexMetal,
            EncryptedStrings.Lookup(638),
            EncryptedStrings.Lookup(639),
            false,
            SemanticShape,
            EncryptedStrings.Lookup(640),
            EncryptedStrings.Lookup(497),
            EncryptedStrings.Lookup(641),
            EncryptedStrings.Lookup(497),
            EncryptedStrings.Lookup(642),
            EncryptedStrings.Lookup(643),
            EncryptedStrings.Lookup(644),
            EncryptedStrings.Lookup(645),
            EncryptedStrings.Lookup(646),
            EncryptedStrings.Lookup(647),
            EncryptedStrings.Lookup(648),
            EncryptedStrings.Lookup(649),
            EncryptedStrings.Lookup(650),
            EncryptedStrings.Lookup(651),
            EncryptedStrings.Lookup(649),
            EncryptedStrings.Lookup(497),
            EncryptedStrings.Lookup(652),
            EncryptedStrings.Lookup(653),
            EncryptedStrings.Lookup(654),
            EncryptedStrings.Lookup(655),
            EncryptedStrings.Lookup(656),
            EncryptedStrings.Lookup(657),
            EncryptedStrings.Lookup(658),
            EncryptedStrings.Lookup(659),
            EncryptedStrings.Lookup(505),
            EncryptedStrings.Lookup(660));

    /// <summary>
    /// Same 26-slot colour layout as the other profiles, paired with FunctionalShape. Its colours
    /// are parsed and contrast-checked like every other profile.
    /// </summary>
    private static ThemeDefinition CreateTripleLaneRed() => Create(
            ThemePalette.TripleLaneRed,
            EncryptedStrings.Lookup(661),
            EncryptedStrings.Lookup(662),
            true,
            FunctionalShape,
            EncryptedStrings.Lookup(663),
            EncryptedStrings.Lookup(664),
            EncryptedStrings.Lookup(665),
            EncryptedStrings.Lookup(666),
            EncryptedStrings.Lookup(667),
            EncryptedStrings.Lookup(668),
            EncryptedStrings.Lookup(669),
            EncryptedStrings.Lookup(670),
            EncryptedStrings.Lookup(671),
            EncryptedStrings.Lookup(672),
            EncryptedStrings.Lookup(673),
            EncryptedStrings.Lookup(674),
            EncryptedStrings.Lookup(675),
            EncryptedStrings.Lookup(676),
            EncryptedStrings.Lookup(677),
            EncryptedStrings.Lookup(497),
            EncryptedStrings.Lookup(678),
            EncryptedStrings.Lookup(679),
            EncryptedStrings.Lookup(680),
            EncryptedStrings.Lookup(681),
            EncryptedStrings.Lookup(682),
            EncryptedStrings.Lookup(683),
            EncryptedStrings.Lookup(684),
            EncryptedStrings.Lookup(531),
            EncryptedStrings.Lookup(685),
            EncryptedStrings.Lookup(686));

    /// <summary>
    /// Converts the 26 hex strings into colours and assembles a ThemeDefinition. It derives a
    /// StateColors set for four action groups: primary, secondary (built from the input colours),
    /// disabled and destructive. A malformed hex string throws FormatException from
    /// LightingSurface, which surfaces as a type-initialization failure.
    /// </summary>
    private static ThemeDefinition Create(
        ThemePalette id,
        string displayName,
        string intendedUse,
        bool dark,
        ControlStyle shape,
        string window,
        string commandRail,
        string sidebar,
        string surface,
        string surfaceRaised,
        string input,
        string inputBorder,
        string inputText,
        string text,
        string mutedText,
        string border,
        string accent,
        string focus,
        string selection,
        string primaryAction,
        string primaryActionText,
        string disabledAction,
        string disabledActionText,
        string disabledActionBorder,
        string destructiveAction,
        string destructiveActionText,
        string destructiveActionBorder,
        string success,
        string warning,
        string danger,
        string info)
    {
        // These five colours are parsed once into locals because each one feeds both a slot and
        // the derived hover and pressed shades below.
        var inputColor = LightingSurface(input);
        var inputTextColor = LightingSurface(inputText);
        var inputBorderColor = LightingSurface(inputBorder);
        var primaryColor = LightingSurface(primaryAction);
        var destructiveColor = LightingSurface(destructiveAction);
        // Hover shades move towards white on dark themes and towards black on light ones, while
        // pressed shades always move towards black. Example: a primary colour of (51,102,204) on a
        // dark theme hovers at (75,120,210) and presses at (45,90,180).
        var backdropLightness = dark ? Color.White : Color.Black;

        // Argument order must match ThemeDefinition's constructor exactly. Most parameters are
        // Color, so swapping two neighbours still compiles.
        return new ThemeDefinition(
            id,
            displayName,
            intendedUse,
            dark,
            shape,
            LightingSurface(window),
            LightingSurface(commandRail),
            LightingSurface(sidebar),
            LightingSurface(surface),
            LightingSurface(surfaceRaised),
            inputColor,
            inputBorderColor,
            inputTextColor,
            LightingSurface(text),
            LightingSurface(mutedText),
            LightingSurface(border),
            LightingSurface(accent),
            LightingSurface(focus),
            LightingSurface(selection),
            Mix(
                primaryColor,
                LightingSurface(primaryActionText),
                LightingSurface(border),
                BlendTowards(primaryColor, backdropLightness, 0.12),
                BlendTowards(primaryColor, Color.Black, 0.12)),
            Mix(
                inputColor,
                inputTextColor,
                inputBorderColor,
                BlendTowards(inputColor, backdropLightness, 0.12),
                BlendTowards(inputColor, Color.Black, 0.12)),
            Mix(
                LightingSurface(disabledAction),
                LightingSurface(disabledActionText),
                LightingSurface(disabledActionBorder),
                LightingSurface(disabledAction),
                LightingSurface(disabledAction)),
            Mix(
                destructiveColor,
                LightingSurface(destructiveActionText),
                LightingSurface(destructiveActionBorder),
                BlendTowards(destructiveColor, backdropLightness, 0.1),
                BlendTowards(destructiveColor, Color.Black, 0.16)),
            LightingSurface(success),
            LightingSurface(warning),
            LightingSurface(danger),
            LightingSurface(info));
    }

    /// <summary>
    /// Forwards its five colours unchanged, in order, to StateColors. The disabled group passes its
    /// own background as hover and pressed, so those states show no visible change.
    /// </summary>
    private static StateColors Mix(Color background, Color foreground, Color border, Color hover, Color pressed) => new(
            background,
            foreground,
            border,
            hover,
            pressed);

    /// <summary>
    /// Linear per-channel interpolation; amount 0 returns the colour's RGB and 1 returns the goal's
    /// RGB. The three-argument Color.FromArgb always yields alpha 255, so blended shades are opaque
    /// whatever the inputs' alpha.
    /// </summary>
    private static Color BlendTowards(Color color, Color goal, double amount)
    {
        if (amount < 0 || amount > 1)
            throw new ArgumentOutOfRangeException(nameof(amount));

        return Color.FromArgb(
            Blend(color.R, goal.R, amount),
            Blend(color.G, goal.G, amount),
            Blend(color.B, goal.B, amount));
    }

    /// <summary>
    /// Rounds half away from zero. Example: 100 towards 255 at 0.1 gives 115.5, which becomes 116,
    /// and 200 towards 0 at 0.12 gives 176.
    /// </summary>
    private static int Blend(byte from, byte to, double amount)
        => (int)Math.Round(from + ((to - from) * amount), MidpointRounding.AwayFromZero);

    /// <summary>
    /// Accepts only '#' plus six hex digits, e.g. "#1A2B3C" becomes R 26, G 43, B 60. Three-digit
    /// or alpha-bearing forms throw FormatException.
    /// </summary>
    private static Color LightingSurface(string value)
    {
        if (value.Length != 7 || value[0] != '#'
            || !int.TryParse(value.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb))
        {
            throw new FormatException($"Invalid hex color: {value}");
        }

        // Shifts and masks split the 24-bit value into its red, green and blue bytes. FromArgb
        // with three arguments sets alpha to 255.
        return Color.FromArgb((rgb >> 16) & 0xff, (rgb >> 8) & 0xff, rgb & 0xff);
    }

    /// <summary>
    /// Weights the linearized channels by 0.2126, 0.7152 and 0.0722, which sum to 1, so the result
    /// ranges from 0 for black to 1 for white.
    /// </summary>
    private static double RelativeLuminance(Color color)
        => (0.2126 * LinearizeChannel(color.R)) + (0.7152 * LinearizeChannel(color.G)) + (0.0722 * LinearizeChannel(color.B));

    /// <summary>
    /// Enforces the catalogue's invariants once, from the static constructor. The checks are an
    /// identity set matching the enum, non-blank and distinct display-name keys, opaque base
    /// colours, and enough contrast on every swatch.
    /// </summary>
    private static void ValidateProfiles()
    {
        // Equal counts plus distinct ids mean every ThemePalette member has exactly one profile.
        // This is what DefaultTheme and GetTheme rely on, and adding an enum member without a
        // profile method trips it.
        if (Profiles.Count != Enum.GetValues<ThemePalette>().Length
            || Profiles.Select(static profile => profile.Id).Distinct().Count() != Profiles.Count)
        {
            throw new InvalidOperationException("Every UI profile must have exactly one unique typed identity.");
        }

        // Key uniqueness uses ordinal comparison, so keys that differ only in case count as
        // distinct.
        if (Profiles.Any(static profile => string.IsNullOrWhiteSpace(profile.DisplayNameResourceKey) || string.IsNullOrWhiteSpace(profile.DisplayName))
            || Profiles.Select(static profile => profile.DisplayNameResourceKey).Distinct(StringComparer.Ordinal).Count() != Profiles.Count)
            throw new InvalidOperationException("Every UI profile must have a unique display-name resource key.");

        foreach (var profile in Profiles)
        {
            // Only background colours are listed here. Alpha below 255 would make a contrast
            // figure depend on whatever lies underneath.
            var pressureBases = new[]
            {
                profile.Window, profile.CommandRail, profile.Sidebar, profile.Surface, profile.SurfaceRaised,
                profile.Input, profile.PrimaryAction.Background,
                profile.SecondaryAction.Background, profile.DisabledAction.Background,
                profile.DestructiveAction.Background
            };

            if (pressureBases.Any(static color => color.A != 255))
                throw new InvalidOperationException($"{EncryptedStrings.Lookup(692)}{profile.Id}{EncryptedStrings.Lookup(693)}");

            // Each swatch pairs a foreground with a background. The ratio is computed on the two
            // colours as given, without compositing.
            foreach (var swatch in profile.CreateSwatches())
            {
                var contrast = ContrastRatio(swatch.Foreground, swatch.Background);
                // A single pair below 4.5 fails the whole type, and the message reports the
                // profile, the swatch name, the measured ratio and the threshold.
                if (contrast < MinimumTextContrast)
                {
                    throw new InvalidOperationException(
                        $"{EncryptedStrings.Lookup(692)}{profile.Id}{EncryptedStrings.Lookup(694)}{swatch.Name}{EncryptedStrings.Lookup(695)}{contrast.ToString(EncryptedStrings.Lookup(309))}{EncryptedStrings.Lookup(696)}{MinimumTextContrast.ToString(EncryptedStrings.Lookup(697))}{EncryptedStrings.Lookup(698)}");
                }
            }
        }
    }

    /// <summary>
    /// Maps a 0–255 channel to linear light in 0–1. Example: 10 becomes 0.0392, below the 0.04045
    /// cutoff, giving 0.0392 / 12.92 ≈ 0.00304. Meanwhile 255 becomes 1.0, and ((1 + 0.055) /
    /// 1.055)^2.4 = 1.
    /// </summary>
    internal static double LinearizeChannel(byte channel)
    {
        var value = channel / 255.0;
        // The linear segment below the cutoff avoids the power curve's steep slope near zero. Both
        // branches give about the same value at the cutoff.
        return value <= 0.04045
            ? value / 12.92
            : Math.Pow((value + 0.055) / 1.055, 2.4);
    }
}
