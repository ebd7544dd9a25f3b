using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text.Json;
using App.Resources;
using App.Analysis;

namespace VulnerabilityFeeds;

public static class LanguageCatalog
{
	/// <summary>
	/// Each entry passes its code twice as its first two arguments. Exactly one entry, the tenth,
	/// has the last flag set to true. Index 0 is the fallback used by Find, so moving that entry
	/// changes what unknown codes resolve to.
	/// </summary>
	private static readonly IReadOnlyList<LanguageInfo> languages = new ArrayReadOnlyView<LanguageInfo>(new LanguageInfo[22]
	{
		new LanguageInfo(EncryptedStrings.Lookup(773), EncryptedStrings.Lookup(773), EncryptedStrings.Lookup(7240), EncryptedStrings.Lookup(7240), EncryptedStrings.Lookup(7241), false),
		new LanguageInfo(EncryptedStrings.Lookup(774), EncryptedStrings.Lookup(774), EncryptedStrings.Lookup(7242), EncryptedStrings.Lookup(7243), EncryptedStrings.Lookup(7244), false),
		new LanguageInfo(EncryptedStrings.Lookup(775), EncryptedStrings.Lookup(775), EncryptedStrings.Lookup(7245), EncryptedStrings.Lookup(7246), EncryptedStrings.Lookup(7247), false),
		new LanguageInfo(EncryptedStrings.Lookup(776), EncryptedStrings.Lookup(776), EncryptedStrings.Lookup(7248), EncryptedStrings.Lookup(7249), EncryptedStrings.Lookup(7250), false),
		new LanguageInfo(EncryptedStrings.Lookup(777), EncryptedStrings.Lookup(777), EncryptedStrings.Lookup(7251), EncryptedStrings.Lookup(7252), EncryptedStrings.Lookup(7253), false),
		new LanguageInfo(EncryptedStrings.Lookup(778), EncryptedStrings.Lookup(778), EncryptedStrings.Lookup(7254), EncryptedStrings.Lookup(7255), EncryptedStrings.Lookup(7256), false),
		new LanguageInfo(EncryptedStrings.Lookup(792), EncryptedStrings.Lookup(792), EncryptedStrings.Lookup(7257), EncryptedStrings.Lookup(7258), EncryptedStrings.Lookup(7259), false),
		new LanguageInfo(EncryptedStrings.Lookup(793), EncryptedStrings.Lookup(793), EncryptedStrings.Lookup(7260), EncryptedStrings.Lookup(7261), EncryptedStrings.Lookup(7262), false),
		new LanguageInfo(EncryptedStrings.Lookup(779), EncryptedStrings.Lookup(779), EncryptedStrings.Lookup(7263), EncryptedStrings.Lookup(7264), EncryptedStrings.Lookup(7265), false),
		new LanguageInfo(EncryptedStrings.Lookup(781), EncryptedStrings.Lookup(781), EncryptedStrings.Lookup(7266), EncryptedStrings.Lookup(7267), EncryptedStrings.Lookup(7268), true),
		new LanguageInfo(EncryptedStrings.Lookup(782), EncryptedStrings.Lookup(782), EncryptedStrings.Lookup(7269), EncryptedStrings.Lookup(7270), EncryptedStrings.Lookup(7271), false),
		new LanguageInfo(EncryptedStrings.Lookup(453), EncryptedStrings.Lookup(453), EncryptedStrings.Lookup(7272), EncryptedStrings.Lookup(7273), EncryptedStrings.Lookup(7274), false),
		new LanguageInfo(EncryptedStrings.Lookup(784), EncryptedStrings.Lookup(784), EncryptedStrings.Lookup(7275), EncryptedStrings.Lookup(7276), EncryptedStrings.Lookup(7277), false),
		new LanguageInfo(EncryptedStrings.Lookup(785), EncryptedStrings.Lookup(785), EncryptedStrings.Lookup(7278), EncryptedStrings.Lookup(7279), EncryptedStrings.Lookup(7280), false),
		new LanguageInfo(EncryptedStrings.Lookup(787), EncryptedStrings.Lookup(787), EncryptedStrings.Lookup(7281), EncryptedStrings.Lookup(7282), EncryptedStrings.Lookup(7283), false),
		new LanguageInfo(EncryptedStrings.Lookup(786), EncryptedStrings.Lookup(786), EncryptedStrings.Lookup(7284), EncryptedStrings.Lookup(7285), EncryptedStrings.Lookup(7286), false),
		new LanguageInfo(EncryptedStrings.Lookup(783), EncryptedStrings.Lookup(783), EncryptedStrings.Lookup(7287), EncryptedStrings.Lookup(7288), EncryptedStrings.Lookup(7289), false),
		new LanguageInfo(EncryptedStrings.Lookup(789), EncryptedStrings.Lookup(789), EncryptedStrings.Lookup(7290), EncryptedStrings.Lookup(7291), EncryptedStrings.Lookup(7292), false),
		new LanguageInfo(EncryptedStrings.Lookup(780), EncryptedStrings.Lookup(780), EncryptedStrings.Lookup(7293), EncryptedStrings.Lookup(7294), EncryptedStrings.Lookup(7295), false),
		new LanguageInfo(EncryptedStrings.Lookup(790), EncryptedStrings.Lookup(790), EncryptedStrings.Lookup(7296), EncryptedStrings.Lookup(7297), EncryptedStrings.Lookup(7298), false),
		new LanguageInfo(EncryptedStrings.Lookup(791), EncryptedStrings.Lookup(791), EncryptedStrings.Lookup(7299), EncryptedStrings.Lookup(7300), EncryptedStrings.Lookup(7301), false),
		new LanguageInfo(EncryptedStrings.Lookup(788), EncryptedStrings.Lookup(788), EncryptedStrings.Lookup(7302), EncryptedStrings.Lookup(7303), EncryptedStrings.Lookup(7304), false)
	});

	public static IReadOnlyList<LanguageInfo> GetLanguages()
	{
		return languages;
	}

	public static LanguageInfo Find(string code)
	{
		// Codes are compared without regard to case. A null, unknown or blank code falls back to
		// the first language, so this never returns null for a non-empty list.
		return languages.FirstOrDefault((LanguageInfo x) => x.Code.Equals(code, StringComparison.OrdinalIgnoreCase)) ?? languages[0];
	}

	/// <summary>
	/// Returns the code exactly as the catalogue stores it. Input in a different case becomes the
	/// stored form, and unknown input becomes the first language's code.
	/// </summary>
	public static string CodeOf(string code)
	{
		return LanguageCatalog.Find(code).Code;
	}
}

public static class LanguagePreference
{
	private const string PreferenceFileName = "HelpLanguage.json";

	private static readonly object syncRoot = new object();

	/// <summary>
	/// This runs during type initialisation, so the first use of LanguagePreference reads the
	/// settings file.
	/// </summary>
	private static string currentCode = ReadStoredCode();

	public static string CurrentCode
	{
		get
		{
			lock (syncRoot)
			{
				return currentCode;
			}
		}
	}

	public static LanguageInfo CurrentLanguage => LanguageCatalog.Find(CurrentCode);

	public static string DefaultPreferencePath => Path.Combine(AppContext.BaseDirectory, EncryptedStrings.Lookup(7305));

	public static event EventHandler<LanguageChangedEventArgs> CurrentLanguageChanged;

	/// <summary>
	/// The code is mapped to a catalogue code before it is compared. Setting the same language
	/// again, in any case, does nothing and raises no event.
	/// </summary>
	public static void SetLanguage(string code)
	{
		string text = LanguageCatalog.CodeOf(code);
		lock (syncRoot)
		{
			if (currentCode.Equals(text, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			currentCode = text;
			// The write happens under the lock so concurrent calls cannot write the file out of
			// order.
			WriteStoredCode(text);
		}
		// The event is raised outside the lock, so a handler that reads CurrentCode or calls
		// SetLanguage cannot deadlock. The sender is null because the class is static.
		CurrentLanguageChanged?.Invoke(null, new LanguageChangedEventArgs(LanguageCatalog.Find(text)));
	}

	private static string ReadStoredCode()
	{
		try
		{
			string text = GetPreferencePath();
			if (!File.Exists(text))
			{
				return EncryptedStrings.Lookup(773);
			}
			using JsonDocument jsonDocument = JsonDocument.Parse(File.ReadAllText(text));
			// The stored value is passed through CodeOf, so a code that no longer exists becomes
			// the first language. A property that is not a string makes GetString throw, and the
			// catch then returns the default.
			return jsonDocument.RootElement.TryGetProperty(EncryptedStrings.Lookup(7306), out var value) ? LanguageCatalog.CodeOf(value.GetString()) : EncryptedStrings.Lookup(773);
		}
		catch
		{
			return EncryptedStrings.Lookup(773);
		}
	}

	/// <summary>
	/// Write failures are swallowed. The in-memory code has already changed, so the choice lasts
	/// for this session but may not be saved for the next run.
	/// </summary>
	private static void WriteStoredCode(string code)
	{
		try
		{
			string text = GetPreferencePath();
			Directory.CreateDirectory(Path.GetDirectoryName(text));
			string contents = JsonSerializer.Serialize(new SettingsEnvelope<string>(code), new JsonSerializerOptions
			{
				WriteIndented = true
			});
			File.WriteAllText(text, contents);
		}
		catch
		{
		}
	}

	private static string GetPreferencePath()
	{
		// The settings path is built from two looked-up names under the application directory. It
		// is separate from DefaultPreferencePath.
		return Path.Combine(AppContext.BaseDirectory, EncryptedStrings.Lookup(755), EncryptedStrings.Lookup(7307));
	}
}

public sealed class LanguageChangedEventArgs : EventArgs
{
	private readonly LanguageInfo language;

	public LanguageInfo Language => this.language;

	public LanguageChangedEventArgs(LanguageInfo language)
	{
		this.language = language;
	}
}
