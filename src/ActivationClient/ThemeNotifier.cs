using App.Controls;

namespace ActivationClient;

/// <summary>
/// The stored theme choice: one line holding a theme preset's name, in the user's application data.
/// </summary>
internal sealed class PreferenceFile
{
    internal PreferenceFile(string path)
    {
        Path = path;
    }

    internal static string DefaultPath => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), App.Resources.EncryptedStrings.Lookup(754), App.Resources.EncryptedStrings.Lookup(9886), "theme.txt");

    internal string Path { get; }

    /// <summary>
    /// The stored name, or null when nothing readable is stored.
    /// </summary>
    internal string? Read()
    {
        try
        {
            return File.Exists(Path) ? File.ReadAllText(Path).Trim() : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    internal bool Write(string name)
    {
        try
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
            File.WriteAllText(Path, name);
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}

/// <summary>
/// The window's current theme, read from the preference file, and its change event, raised on the
/// window's synchronization context. Version starts at 1 and grows with each change, so themed
/// controls can tell a stale styling from a current one.
/// </summary>
internal sealed class ThemeNotifier
{
    private readonly PreferenceFile preferences;
    private readonly SynchronizationContext context;

    internal ThemeNotifier(PreferenceFile preferences, SynchronizationContext context)
    {
        this.preferences = preferences ?? throw new ArgumentNullException(nameof(preferences));
        this.context = context ?? throw new ArgumentNullException(nameof(context));
        CurrentTheme = ThemePresets.GetThemeByName(preferences.Read());
        ResourceText.Current = CurrentTheme;
    }

    internal event EventHandler<ThemeChangedEventArgs>? ThemeChanged;

    internal ThemeDefinition CurrentTheme { get; private set; }

    internal long Version { get; private set; } = 1;

    /// <summary>
    /// Applies and stores a preset; choosing the current one changes nothing.
    /// </summary>
    internal ThemeApplyResult SetTheme(ThemePalette palette)
    {
        ThemeDefinition theme = ThemePresets.GetTheme(palette);
        if (ReferenceEquals(theme, CurrentTheme))
        {
            return new ThemeApplyResult(false, false, true, palette.ToString());
        }

        CurrentTheme = theme;
        ResourceText.Current = theme;
        Version++;
        bool persisted = preferences.Write(palette.ToString());
        var args = new ThemeChangedEventArgs(theme, Version);
        context.Post(_ => ThemeChanged?.Invoke(this, args), null);
        return new ThemeApplyResult(true, persisted, false, palette.ToString());
    }
}
