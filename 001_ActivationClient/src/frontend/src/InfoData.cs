using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using App.Resources;
using App.Analysis;

namespace VulnerabilityFeeds;

public sealed partial class ContentCatalog
{
	private sealed partial class HelpPage : IEquatable<HelpPage>
	{
		/// <summary>
		/// Two pages are equal only when their runtime types match and all six fields are equal.
		/// The two lists are compared by reference through the default comparer, so lists with the
		/// same contents but different instances are not equal.
		/// </summary>
		public bool Equals(HelpPage other)
		{
			if ((object)this == other)
			{
				return true;
			}
			return (object)other != null && EqualityContract == other.EqualityContract && EqualityComparer<IReadOnlyList<ProgressInfo>>.Default.Equals(_categories, other._categories) && EqualityComparer<IReadOnlyList<SearchEntry>>.Default.Equals(_items, other._items) && EqualityComparer<string>.Default.Equals(_title, other._title) && EqualityComparer<string>.Default.Equals(_subtitle, other._subtitle) && EqualityComparer<string>.Default.Equals(_eyebrow, other._eyebrow) && EqualityComparer<string>.Default.Equals(_itemLabel, other._itemLabel);
		}

		/// <summary>
		/// Gives a shallow copy. Both instances share the same category and item lists.
		/// </summary>
		public HelpPage Clone()
		{
			return new HelpPage(this);
		}

		private HelpPage(HelpPage original)
		{
			_categories = original._categories;
			_items = original._items;
			_title = original._title;
			_subtitle = original._subtitle;
			_eyebrow = original._eyebrow;
			_itemLabel = original._itemLabel;
		}

		public void Deconstruct(out IReadOnlyList<ProgressInfo> categories, out IReadOnlyList<SearchEntry> items, out string title, out string subtitle, out string eyebrow, out string itemLabel)
		{
			categories = Categories;
			items = Items;
			title = Title;
			subtitle = Subtitle;
			eyebrow = Eyebrow;
			itemLabel = ItemLabel;
		}
	}

	private static class DelegateCache
	{
		public static Func<string, string> CachedNormalizer;
	}

	[Serializable]
	private sealed class ProjectionCache
	{
		public static readonly ProjectionCache Instance = new ProjectionCache();

		public static Func<ProgressInfo, ProgressInfo> CategoryCloner;

		public static Func<SearchEntry, SearchEntry> ItemCloner;

		public static Func<SearchEntry, string> ItemKeySelector;

		public static Func<ProgressInfo, string> CategoryKeySelector;

		public static Func<string, bool> IsNotBlankTextPredicate;

		public static Func<string, bool> IsNotBlankValuePredicate;

		public static Func<(string Pattern, string Replacement), string> PairFirstSelector;

		public static Func<SearchEntry, int, (SearchEntry Item, int Order)> PairWithIndexSelector;

		public static Func<(SearchEntry Item, int Order), bool> IsLanguageMatchPairPredicate;

		public static Func<SearchEntry, bool> IsLanguageMatchPredicate;

		public static Func<JsonElement, string> ReadStringSelector;

		public static Func<string, bool> IsNotBlankNamePredicate;

		public static Func<string, string> IdentitySelector;

		public static Func<ModuleExport, IEnumerable<string>> SearchTermsSelector;

		/// <summary>
		/// Label and Count are copied as they are. Summary and Details are passed through alias
		/// normalisation.
		/// </summary>
		internal ProgressInfo CloneCategory(ProgressInfo category)
		{
			return new ProgressInfo
			{
				Label = category.Label,
				Summary = ContentCatalog.NormalizeText(category.Summary),
				Details = ContentCatalog.NormalizeText(category.Details),
				Count = category.Count
			};
		}

		/// <summary>
		/// Summary, Category, Section, Heading and each alias are normalised. Slug, Title, Url,
		/// Keywords and Tags are copied unchanged, so Keywords and Tags keep pointing at the source
		/// arrays. A null Aliases throws here.
		/// </summary>
		internal SearchEntry CloneItem(SearchEntry item)
		{
			return new SearchEntry
			{
				Slug = item.Slug,
				Title = item.Title,
				Summary = ContentCatalog.NormalizeText(item.Summary),
				Url = item.Url,
				Category = ContentCatalog.NormalizeText(item.Category),
				Section = ContentCatalog.NormalizeText(item.Section),
				Heading = ContentCatalog.NormalizeText(item.Heading),
				Keywords = item.Keywords,
				Aliases = item.Aliases.Select((string x) => ContentCatalog.NormalizeText(x)).ToArray(),
				Tags = item.Tags
			};
		}

		internal string ItemKey(SearchEntry item)
		{
			return item.Slug;
		}

		internal string CategoryKey(ProgressInfo category)
		{
			return category.Label;
		}

		internal bool IsNotBlankText(string value)
		{
			return !string.IsNullOrWhiteSpace(value);
		}

		internal bool IsNotBlankValue(string value)
		{
			return !string.IsNullOrWhiteSpace(value);
		}

		internal string PairFirst((string Pattern, string Replacement) pair)
		{
			return pair.Pattern;
		}

		internal (SearchEntry Item, int Order) PairWithIndex(SearchEntry item, int order)
		{
			return (Item: item, Order: order);
		}

		/// <summary>
		/// This predicate and IsLanguageMatch are exact opposites. One keeps the entries whose
		/// Title equals the same looked-up string, ignoring case, and the other drops them.
		/// </summary>
		internal bool IsLanguageMatchPair((SearchEntry Item, int Order) pair)
		{
			return pair.Item.Title.Equals(EncryptedStrings.Lookup(797), StringComparison.OrdinalIgnoreCase);
		}

		internal bool IsLanguageMatch(SearchEntry item)
		{
			return !item.Title.Equals(EncryptedStrings.Lookup(797), StringComparison.OrdinalIgnoreCase);
		}

		internal string ReadString(JsonElement element)
		{
			return element.GetString();
		}

		internal bool IsNotBlankName(string value)
		{
			return !string.IsNullOrWhiteSpace(value);
		}

		internal string Identity(string value)
		{
			return value;
		}

		/// <summary>
		/// Yields four terms per export: the function, the module and function joined by a
		/// separator, the module, and the family.
		/// </summary>
		internal IEnumerable<string> SearchTerms(ModuleExport export)
		{
			return new string[4] { export.Function, export.Module + EncryptedStrings.Lookup(7857) + export.Function, export.Module, export.Family };
		}
	}

	private sealed class KeywordBuilder
	{
		public string Text;

		/// <summary>
		/// Tests the replacement side of the pair, not the pattern. This finds text that already
		/// holds the normalised form.
		/// </summary>
		internal bool ContainsWord((string Pattern, string Replacement) pair)
		{
			return Regex.IsMatch(Text, "(?<![\\p{L}\\p{N}])" + Regex.Escape(pair.Replacement) + "(?![\\p{L}\\p{N}])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}
	}

	private sealed class ItemFilter
	{
		public string Language;

		internal bool MatchesLanguage(SearchEntry item)
		{
			return string.Equals(item.Title, Language, StringComparison.OrdinalIgnoreCase);
		}
	}

	private sealed class ItemKeywordFilter
	{
		public string[] Keywords;

		public ContentCatalog Owner;

		/// <summary>
		/// Keywords.All returns true for an empty keyword array, so every item passes when there
		/// are no keywords.
		/// </summary>
		internal bool MatchesAllKeywords(SearchEntry item)
		{
			KeywordPredicate predicate = new KeywordPredicate();
			predicate.Parent = this;
			predicate.Item = item;
			return Keywords.All(new Func<string, bool>(predicate.MatchesKeyword));
		}
	}

	private sealed class KeywordPredicate
	{
		public SearchEntry Item;

		public ItemKeywordFilter Parent;

		internal bool MatchesKeyword(string keyword)
		{
			return Parent.Owner.MatchesItem(Item, keyword);
		}
	}

	private sealed class ItemMatcher
	{
		public SearchEntry Item;

		public string Query;

		internal bool MatchesTitle(ProgressInfo category)
		{
			return string.Equals(category.Label, Item.Title, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// ContainsQuery and MatchesQuery have identical bodies.
		/// </summary>
		internal bool ContainsQuery(string value)
		{
			return ContentCatalog.ContainsText(value, Query);
		}

		internal bool MatchesQuery(string value)
		{
			return ContentCatalog.ContainsText(value, Query);
		}
	}

	private sealed class TextReplacementState
	{
		private string output;

		private string input;

		private TextReplacementState()
		{
		}

		internal static TextReplacementState Create(string input)
		{
			return new TextReplacementState
			{
				input = input
			};
		}

		internal static void SetOutput(TextReplacementState state, string value)
		{
			state.output = value;
		}

		internal static string GetOutput(TextReplacementState state)
		{
			return state.output;
		}

		internal static void SetInput(TextReplacementState state, string value)
		{
			state.input = value;
		}

		internal static string GetInput(TextReplacementState state)
		{
			return state.input;
		}

		/// <summary>
		/// Null input gives an empty string. Empty input comes back unchanged.
		/// </summary>
		internal static string Run(TextReplacementState state)
		{
			if (string.IsNullOrEmpty(state.input))
			{
				state.output = state.input ?? string.Empty;
				return state.output;
			}
			string text = state.input;
			// Pairs are applied in sequence, and each one sees the output of the one before. An
			// earlier replacement can therefore create or hide a match for a later pattern, so the
			// order of AliasPairs matters.
			foreach (var (pattern, replacement) in ContentCatalog.AliasPairs)
			{
				// The lookarounds require that no letter or digit sits right before or after the
				// match. A pattern therefore only matches whole words and never inside a longer
				// word. The pattern is escaped so it matches literally. The replacement string is
				// not escaped, so a "$" in it is read as a substitution token.
				text = Regex.Replace(text, "(?<![\\p{L}\\p{N}])" + Regex.Escape(pattern) + "(?![\\p{L}\\p{N}])", replacement, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			}
			state.output = text;
			return state.output;
		}
	}
}
