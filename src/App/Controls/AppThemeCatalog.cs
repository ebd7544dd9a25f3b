/*
 * Describes an application colour theme as one immutable record of window, surface, text, accent,
 * action-state and status colours, plus a visual profile and a dark flag. The record can turn
 * itself into nine labelled foreground/background pairs, while a small result struct and an
 * event-argument class carry the outcome and the announcement of applying a theme.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using App.Analysis;
using App.Resources;

namespace App.Controls;

internal sealed record ThemeDefinition(
    ThemePalette Id,
    string DisplayNameResourceKey,
    string DisplayName,
    bool IsDark,
    ControlStyle VisualProfile,
    Color Window,
    Color CommandRail,
    Color Sidebar,
    Color Surface,
    Color SurfaceRaised,
    Color Input,
    Color Border,
    Color TextPrimary,
    Color TextSecondary,
    Color PlaceholderText,
    Color Accent,
    Color AccentHover,
    Color Selection,
    Color FocusRing,
    StateColors PrimaryAction,
    StateColors SecondaryAction,
    StateColors DisabledAction,
    StateColors DestructiveAction,
    Color Success,
    Color Warning,
    Color Danger,
    Color Intelligence)
{
    /// <summary>
    /// Builds the pairs in a fixed order: five text-on-background combinations, then the disabled,
    /// primary, secondary and destructive action states, each pairing that state's foreground with
    /// its background. Labels are looked up through EncryptedStrings.Lookup, and a fresh array is
    /// allocated on every call.
    /// </summary>
    internal IReadOnlyList<NamedPalette> CreateSwatches()
    {
        var swatches = new NamedPalette[]
        {
            new NamedPalette(EncryptedStrings.Lookup(710), TextPrimary, Window),
            new NamedPalette(EncryptedStrings.Lookup(711), TextPrimary, Surface),
            new NamedPalette(EncryptedStrings.Lookup(712), TextPrimary, Input),
            new NamedPalette(EncryptedStrings.Lookup(713), TextPrimary, Selection),
            new NamedPalette(EncryptedStrings.Lookup(714), TextSecondary, Surface),
            new NamedPalette(EncryptedStrings.Lookup(715), DisabledAction.Foreground, DisabledAction.Background),
            new NamedPalette(EncryptedStrings.Lookup(716), PrimaryAction.Foreground, PrimaryAction.Background),
            new NamedPalette(EncryptedStrings.Lookup(717), SecondaryAction.Foreground, SecondaryAction.Background),
            new NamedPalette(EncryptedStrings.Lookup(718), DestructiveAction.Foreground, DestructiveAction.Background),
        };
        return new ArrayReadOnlyView<NamedPalette>(swatches);
    }
}

/// <summary>
/// Applied, Persisted and NoChange are separate flags that the struct itself does not constrain,
/// and Message travels alongside them.
/// </summary>
internal readonly record struct ThemeApplyResult(
    bool Applied,
    bool Persisted,
    bool NoChange,
    string Message);

internal sealed class ThemeChangedEventArgs : EventArgs
{
    public ThemeChangedEventArgs(ThemeDefinition theme, long elapsed)
    {
        Theme = theme;
        Elapsed = elapsed;
    }

    internal ThemeDefinition Theme { get; }

    internal long Elapsed { get; }
}
