using System;
using System.Collections.Generic;
using System.Linq;
using App.Analysis;
using App.Resources;

namespace VulnerabilityFeeds
{
    public sealed partial class ContentCatalog
    {
        /// <summary>
        /// The static constructor runs once, before the first use of the type, so AliasPairs is
        /// filled before any static member reads it. Each pair is (alias, target). Several aliases
        /// share the same target, so a target can appear more than once while every alias appears
        /// once. Any lookup built from this array should expect repeated targets.
        /// </summary>
        static ContentCatalog()
        {
            AliasPairs = new[]
            {
                (EncryptedStrings.Lookup(7180), EncryptedStrings.Lookup(3818)), (EncryptedStrings.Lookup(7181), EncryptedStrings.Lookup(3978)), (EncryptedStrings.Lookup(7182), EncryptedStrings.Lookup(3978)),
                (EncryptedStrings.Lookup(7183), EncryptedStrings.Lookup(3960)), (EncryptedStrings.Lookup(7184), EncryptedStrings.Lookup(3960)), (EncryptedStrings.Lookup(7185), EncryptedStrings.Lookup(7186)),
                (EncryptedStrings.Lookup(7187), EncryptedStrings.Lookup(7186)), (EncryptedStrings.Lookup(7188), EncryptedStrings.Lookup(7186)), (EncryptedStrings.Lookup(7189), EncryptedStrings.Lookup(7190)),
                (EncryptedStrings.Lookup(7191), EncryptedStrings.Lookup(7192)), (EncryptedStrings.Lookup(7193), EncryptedStrings.Lookup(7194)), (EncryptedStrings.Lookup(7195), EncryptedStrings.Lookup(7196)),
                (EncryptedStrings.Lookup(7197), EncryptedStrings.Lookup(44)), (EncryptedStrings.Lookup(7198), EncryptedStrings.Lookup(7199)), (EncryptedStrings.Lookup(7200), EncryptedStrings.Lookup(3829)),
                (EncryptedStrings.Lookup(7201), EncryptedStrings.Lookup(7202)), (EncryptedStrings.Lookup(7203), EncryptedStrings.Lookup(7204)), (EncryptedStrings.Lookup(7205), EncryptedStrings.Lookup(7206)),
                (EncryptedStrings.Lookup(7207), EncryptedStrings.Lookup(7206)), (EncryptedStrings.Lookup(7208), EncryptedStrings.Lookup(7209)), (EncryptedStrings.Lookup(7210), EncryptedStrings.Lookup(7211)),
                (EncryptedStrings.Lookup(7212), EncryptedStrings.Lookup(7213)), (EncryptedStrings.Lookup(7214), EncryptedStrings.Lookup(7215)), (EncryptedStrings.Lookup(7216), EncryptedStrings.Lookup(7217)),
                (EncryptedStrings.Lookup(7218), EncryptedStrings.Lookup(41)), (EncryptedStrings.Lookup(7219), EncryptedStrings.Lookup(7220)), (EncryptedStrings.Lookup(7221), EncryptedStrings.Lookup(7222)),
                (EncryptedStrings.Lookup(7223), EncryptedStrings.Lookup(7224)), (EncryptedStrings.Lookup(7225), EncryptedStrings.Lookup(42)), (EncryptedStrings.Lookup(7226), EncryptedStrings.Lookup(42)),
                (EncryptedStrings.Lookup(7227), EncryptedStrings.Lookup(7228)), (EncryptedStrings.Lookup(7229), EncryptedStrings.Lookup(3841)), (EncryptedStrings.Lookup(7230), EncryptedStrings.Lookup(3815)),
                (EncryptedStrings.Lookup(7231), EncryptedStrings.Lookup(3818)), (EncryptedStrings.Lookup(7232), EncryptedStrings.Lookup(3821)), (EncryptedStrings.Lookup(7233), EncryptedStrings.Lookup(3821)),
                (EncryptedStrings.Lookup(7234), EncryptedStrings.Lookup(3978)), (EncryptedStrings.Lookup(7235), EncryptedStrings.Lookup(7236)), (EncryptedStrings.Lookup(7237), EncryptedStrings.Lookup(24)),
                (EncryptedStrings.Lookup(7238), EncryptedStrings.Lookup(39)), (EncryptedStrings.Lookup(7239), EncryptedStrings.Lookup(40))
            };
        }

        /// <summary>
        /// The typed item factories below all forward the same arguments to CreateItem. They differ
        /// only by name, so the resulting ProgressInfo does not record which factory made it.
        /// </summary>
        private static ProgressInfo CreateFileItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        /// <summary>
        /// The count is stored as given, with no range check, so negative or unordered values pass
        /// through unchanged.
        /// </summary>
        private static ProgressInfo CreateItem(string label, string summary, string details, int count) => new ProgressInfo
        {
            Label = label,
            Summary = summary,
            Details = details,
            Count = count
        };

        private static ProgressInfo CreateRegistryItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        private static ProgressInfo CreateProcessItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        private static ProgressInfo CreateNetworkItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        private static ProgressInfo CreateModuleItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        /// <summary>
        /// The typed record factories all forward to CreateControl with the same arguments, so
        /// their entries are indistinguishable.
        /// </summary>
        private static SearchEntry CreateControlRecord(string slug, string title, string summary, string category, string keywords, string aliases, string section, string heading)
        {
            return CreateControl(slug, title, summary, category, keywords, aliases, section, heading);
        }

        private static SearchEntry CreateAuditRecord(string slug, string title, string summary, string category, string keywords, string aliases, string section, string heading)
        {
            return CreateControl(slug, title, summary, category, keywords, aliases, section, heading);
        }

        private static SearchEntry CreateExportRecord(string slug, string title, string summary, string category, string keywords, string aliases, string section, string heading)
        {
            return CreateControl(slug, title, summary, category, keywords, aliases, section, heading);
        }

        private static SearchEntry CreateReviewRecord(string slug, string title, string summary, string category, string keywords, string aliases, string section, string heading)
        {
            return CreateControl(slug, title, summary, category, keywords, aliases, section, heading);
        }

        private static SearchEntry CreateSignoffRecord(string slug, string title, string summary, string category, string keywords, string aliases, string section, string heading)
        {
            return CreateControl(slug, title, summary, category, keywords, aliases, section, heading);
        }

        private static SearchEntry CreateArchiveRecord(string slug, string title, string summary, string category, string keywords, string aliases, string section, string heading)
        {
            return CreateControl(slug, title, summary, category, keywords, aliases, section, heading);
        }

        /// <summary>
        /// Section and heading default to null, so callers that omit them get entries without
        /// section placement. Url is never set here. The category and aliases are passed through
        /// mapping helpers instead of being stored raw.
        /// </summary>
        private static SearchEntry CreateControl(string slug, string title, string summary, string category, string keywords, string aliases, string section = null, string heading = null) => new SearchEntry
        {
            Slug = slug,
            Title = title,
            Summary = summary,
            Category = NormalizeNewlines(category),
            Keywords = keywords,
            Section = section,
            Heading = heading,
            Aliases = SplitCommaList(aliases)
        };

        /// <summary>
        /// Title and keywords are fixed looked-up values, so every entry made here shares them.
        /// Only the slug, summary, category, aliases and placement vary.
        /// </summary>
        private static SearchEntry CreateDefaultControl(string slug, string summary, string category, string aliases, string section = null, string heading = null) => new SearchEntry
        {
            Slug = slug,
            Title = EncryptedStrings.Lookup(797),
            Summary = summary,
            Category = NormalizeNewlines(category),
            Keywords = EncryptedStrings.Lookup(4033),
            Section = section,
            Heading = heading,
            Aliases = SplitCommaList(aliases)
        };

        /// <summary>
        /// This is the only factory here that sets Url. It leaves Section, Heading and Tags unset.
        /// </summary>
        private static SearchEntry CreateMetaControl(string slug, string title, string summary, string url, string category, string keywords, string aliases) => new SearchEntry
        {
            Slug = slug,
            Title = title,
            Summary = summary,
            Url = url,
            Category = NormalizeNewlines(category),
            Keywords = keywords,
            Aliases = SplitCommaList(aliases)
        };

        /// <summary>
        /// The two replacements must run in this order. Replacing a lone '\r' first would turn each
        /// "\r\n" into "\n\n" and add blank lines. With this order, "a\r\nb\rc" becomes "a\nb\nc",
        /// and text that is already "\n"-only comes back unchanged. A null text throws, because
        /// Replace is called on it directly.
        /// </summary>
        private static string NormalizeNewlines(string text) => text.Replace("\r\n", "\n").Replace('\r', '\n');

        /// <summary>
        /// Splits on commas. Each piece is trimmed and empty pieces are dropped, so " a, ,b ," gives
        /// ["a", "b"]. An empty or all-comma string gives an empty list, and a null text throws.
        /// </summary>
        private static IReadOnlyList<string> SplitCommaList(string text) => text.Split(',').Select(part => part.Trim()).Where(part => part.Length > 0).ToArray();

        /// <summary>
        /// This entry depends on two other section lists, so those lists must be available before
        /// the digest is built.
        /// </summary>
        private static SearchEntry BuildDigestControl()
        {
            // The tags are built from the search terms of every entry in the first section list,
            // followed by six fixed terms. Distinct keeps the first occurrence in that order, so
            // section terms come before the fixed ones. Two terms that differ only in case
            // collapse to whichever appeared first. For example, "Hash" from a section followed by
            // a fixed "hash" leaves only "Hash".
            string[] tags = FunctionRegistry.Functions
                .SelectMany(ProjectionCache.Instance.SearchTerms)
                .Append(EncryptedStrings.Lookup(6847))
                .Append(EncryptedStrings.Lookup(6848))
                .Append(EncryptedStrings.Lookup(6849))
                .Append(EncryptedStrings.Lookup(6850))
                .Append(EncryptedStrings.Lookup(6851))
                .Append(EncryptedStrings.Lookup(6852))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            // Unlike the other factories, this entry is assembled inline because it has Tags but
            // no Section, Heading or Url.
            return new SearchEntry
            {
                Slug = EncryptedStrings.Lookup(6853),
                Title = EncryptedStrings.Lookup(4001),
                Summary = EncryptedStrings.Lookup(4002),
                Category = EncryptedStrings.Lookup(6854) + SignatureCatalog.ResolveSignatures().Count.ToString(EncryptedStrings.Lookup(802)) + EncryptedStrings.Lookup(6855),
                Keywords = EncryptedStrings.Lookup(6856),
                Aliases = SplitCommaList(EncryptedStrings.Lookup(6857)),
                Tags = tags
            };
        }

        /// <summary>
        /// Aliases come from the labels alone, while Tags come from the labels with a fixed suffix
        /// appended before parsing. The two lists can therefore differ even though they start from
        /// the same string. The category is stored as given, without the title mapping used by the
        /// other factories.
        /// </summary>
        private static SearchEntry CreateSectionControl(string slug, string title, string summary, string category, string keywords, string section, string heading, string labels) => new SearchEntry
        {
            Slug = slug,
            Title = title,
            Summary = summary,
            Category = category,
            Keywords = keywords,
            Section = section,
            Heading = heading,
            Aliases = SplitCommaList(labels),
            Tags = SplitCommaList(labels + EncryptedStrings.Lookup(7179))
        };

        private static IReadOnlyList<ProgressInfo> BuildCaseItems()
        {
            // The counts step by 10 from 0 to 90, one per case category in display order. Adding a
            // category in the middle means choosing a value that keeps this ordering.
            var items = new[]
            {
                CreateItem(EncryptedStrings.Lookup(6858), EncryptedStrings.Lookup(6859), EncryptedStrings.Lookup(6860), 0),
                CreateItem(EncryptedStrings.Lookup(6861), EncryptedStrings.Lookup(6862), EncryptedStrings.Lookup(6863), 10),
                CreateItem(EncryptedStrings.Lookup(6864), EncryptedStrings.Lookup(6865), EncryptedStrings.Lookup(6866), 20),
                CreateItem(EncryptedStrings.Lookup(6867), EncryptedStrings.Lookup(6868), EncryptedStrings.Lookup(6869), 30),
                CreateItem(EncryptedStrings.Lookup(6870), EncryptedStrings.Lookup(6871), EncryptedStrings.Lookup(6872), 40),
                CreateItem(EncryptedStrings.Lookup(6873), EncryptedStrings.Lookup(6874), EncryptedStrings.Lookup(6875), 50),
                CreateItem(EncryptedStrings.Lookup(6876), EncryptedStrings.Lookup(6877), EncryptedStrings.Lookup(6878), 60),
                CreateItem(EncryptedStrings.Lookup(6879), EncryptedStrings.Lookup(6880), EncryptedStrings.Lookup(6881), 70),
                CreateItem(EncryptedStrings.Lookup(6882), EncryptedStrings.Lookup(6883), EncryptedStrings.Lookup(6884), 80),
                CreateItem(EncryptedStrings.Lookup(6885), EncryptedStrings.Lookup(3880), EncryptedStrings.Lookup(6886), 90)
            };
            // The array is local and wrapped before it is returned, so callers only get the
            // read-only view. A fresh array is built on every call, so repeated calls do not share
            // one instance.
            return new ArrayReadOnlyView<ProgressInfo>(items);
        }

        private static IReadOnlyList<ProgressInfo> ReadItemsFromSource(NavigationSection section)
        {
            return GetSectionItems(section);
        }

        private static IReadOnlyList<SearchEntry> BuildSectionControls()
        {
            // The second argument groups the entries by category key. Entries of the same category
            // are listed together, and that order is kept in the result. Most entries pass null
            // for the section, and only a few carry one.
            var controls = new[]
            {
                CreateSectionControl(EncryptedStrings.Lookup(6887), EncryptedStrings.Lookup(6858), EncryptedStrings.Lookup(6888), EncryptedStrings.Lookup(6889), EncryptedStrings.Lookup(6890), EncryptedStrings.Lookup(6891), null, EncryptedStrings.Lookup(6892)),
                CreateSectionControl(EncryptedStrings.Lookup(6893), EncryptedStrings.Lookup(6858), EncryptedStrings.Lookup(6894), EncryptedStrings.Lookup(6895), EncryptedStrings.Lookup(6896), EncryptedStrings.Lookup(6897), null, EncryptedStrings.Lookup(6898)),
                CreateSectionControl(EncryptedStrings.Lookup(6899), EncryptedStrings.Lookup(6858), EncryptedStrings.Lookup(6900), EncryptedStrings.Lookup(6901), EncryptedStrings.Lookup(6902), EncryptedStrings.Lookup(6903), null, EncryptedStrings.Lookup(6904)),
                CreateSectionControl(EncryptedStrings.Lookup(6905), EncryptedStrings.Lookup(6858), EncryptedStrings.Lookup(6906), EncryptedStrings.Lookup(6907), EncryptedStrings.Lookup(6908), EncryptedStrings.Lookup(6909), EncryptedStrings.Lookup(6910), EncryptedStrings.Lookup(6911)),
                CreateSectionControl(EncryptedStrings.Lookup(6912), EncryptedStrings.Lookup(6861), EncryptedStrings.Lookup(6913), EncryptedStrings.Lookup(6914), EncryptedStrings.Lookup(6915), EncryptedStrings.Lookup(6916), null, EncryptedStrings.Lookup(6917)),
                CreateSectionControl(EncryptedStrings.Lookup(6918), EncryptedStrings.Lookup(6861), EncryptedStrings.Lookup(6919), EncryptedStrings.Lookup(6920), EncryptedStrings.Lookup(6921), EncryptedStrings.Lookup(6922), null, EncryptedStrings.Lookup(6923)),
                CreateSectionControl(EncryptedStrings.Lookup(6924), EncryptedStrings.Lookup(6861), EncryptedStrings.Lookup(6925), EncryptedStrings.Lookup(6926), EncryptedStrings.Lookup(6927), EncryptedStrings.Lookup(6928), null, EncryptedStrings.Lookup(6929)),
                CreateSectionControl(EncryptedStrings.Lookup(6930), EncryptedStrings.Lookup(6861), EncryptedStrings.Lookup(6931), EncryptedStrings.Lookup(6932), EncryptedStrings.Lookup(6933), EncryptedStrings.Lookup(6934), null, EncryptedStrings.Lookup(6935)),
                CreateSectionControl(EncryptedStrings.Lookup(6936), EncryptedStrings.Lookup(6864), EncryptedStrings.Lookup(6937), EncryptedStrings.Lookup(6938), EncryptedStrings.Lookup(6939), EncryptedStrings.Lookup(6940), null, EncryptedStrings.Lookup(6941)),
                CreateSectionControl(EncryptedStrings.Lookup(6942), EncryptedStrings.Lookup(6864), EncryptedStrings.Lookup(6943), EncryptedStrings.Lookup(6944), EncryptedStrings.Lookup(6945), EncryptedStrings.Lookup(6946), EncryptedStrings.Lookup(6947), EncryptedStrings.Lookup(6948)),
                CreateSectionControl(EncryptedStrings.Lookup(6949), EncryptedStrings.Lookup(6864), EncryptedStrings.Lookup(6950), EncryptedStrings.Lookup(6951), EncryptedStrings.Lookup(6952), EncryptedStrings.Lookup(6953), null, EncryptedStrings.Lookup(6954)),
                CreateSectionControl(EncryptedStrings.Lookup(6955), EncryptedStrings.Lookup(6864), EncryptedStrings.Lookup(6956), EncryptedStrings.Lookup(6957), EncryptedStrings.Lookup(6958), EncryptedStrings.Lookup(6959), null, EncryptedStrings.Lookup(6960)),
                CreateSectionControl(EncryptedStrings.Lookup(6961), EncryptedStrings.Lookup(6864), EncryptedStrings.Lookup(6962), "This control is unavailable to public Version 1.2.1 users. In a future supported release, it will require a successfully built case and will create a new local case directory under the Malware INFO Reports\\MemoryForensics area. The planned export includes shareable JSON, HTML, and a manifest with file lengths, SHA-256 values, timestamps, audience, and an audit entry. Existing evidence will never be silently overwritten.", EncryptedStrings.Lookup(6963), EncryptedStrings.Lookup(6964), null, EncryptedStrings.Lookup(6965)),
                CreateSectionControl(EncryptedStrings.Lookup(6966), EncryptedStrings.Lookup(6867), EncryptedStrings.Lookup(6967), EncryptedStrings.Lookup(6968), EncryptedStrings.Lookup(6969), EncryptedStrings.Lookup(6970), null, EncryptedStrings.Lookup(6971)),
                CreateSectionControl(EncryptedStrings.Lookup(6972), EncryptedStrings.Lookup(6867), EncryptedStrings.Lookup(6973), EncryptedStrings.Lookup(6974), EncryptedStrings.Lookup(6975), EncryptedStrings.Lookup(6976), null, EncryptedStrings.Lookup(6977)),
                CreateSectionControl(EncryptedStrings.Lookup(6978), EncryptedStrings.Lookup(6867), EncryptedStrings.Lookup(6979), EncryptedStrings.Lookup(6980), EncryptedStrings.Lookup(6981), EncryptedStrings.Lookup(6982), null, EncryptedStrings.Lookup(6983)),
                CreateSectionControl(EncryptedStrings.Lookup(6984), EncryptedStrings.Lookup(6867), EncryptedStrings.Lookup(6985), EncryptedStrings.Lookup(6986), EncryptedStrings.Lookup(6987), EncryptedStrings.Lookup(6988), null, EncryptedStrings.Lookup(6989)),
                CreateSectionControl(EncryptedStrings.Lookup(6990), EncryptedStrings.Lookup(6867), EncryptedStrings.Lookup(6991), EncryptedStrings.Lookup(6992), EncryptedStrings.Lookup(6993), EncryptedStrings.Lookup(6994), null, EncryptedStrings.Lookup(6995)),
                CreateSectionControl(EncryptedStrings.Lookup(6996), EncryptedStrings.Lookup(6870), EncryptedStrings.Lookup(6997), EncryptedStrings.Lookup(6998), EncryptedStrings.Lookup(6999), EncryptedStrings.Lookup(7000), null, EncryptedStrings.Lookup(7001)),
                CreateSectionControl(EncryptedStrings.Lookup(7002), EncryptedStrings.Lookup(6870), EncryptedStrings.Lookup(7003), EncryptedStrings.Lookup(7004), EncryptedStrings.Lookup(7005), EncryptedStrings.Lookup(7006), null, EncryptedStrings.Lookup(7007)),
                CreateSectionControl(EncryptedStrings.Lookup(7008), EncryptedStrings.Lookup(6870), EncryptedStrings.Lookup(7009), EncryptedStrings.Lookup(7010), EncryptedStrings.Lookup(7011), EncryptedStrings.Lookup(7012), null, EncryptedStrings.Lookup(7013)),
                CreateSectionControl(EncryptedStrings.Lookup(7014), EncryptedStrings.Lookup(6870), EncryptedStrings.Lookup(7015), EncryptedStrings.Lookup(7016), EncryptedStrings.Lookup(7017), EncryptedStrings.Lookup(7018), null, EncryptedStrings.Lookup(7019)),
                CreateSectionControl(EncryptedStrings.Lookup(7020), EncryptedStrings.Lookup(6873), EncryptedStrings.Lookup(7021), EncryptedStrings.Lookup(7022), EncryptedStrings.Lookup(7023), EncryptedStrings.Lookup(7024), null, EncryptedStrings.Lookup(7025)),
                CreateSectionControl(EncryptedStrings.Lookup(7026), EncryptedStrings.Lookup(6873), EncryptedStrings.Lookup(7027), EncryptedStrings.Lookup(7028), EncryptedStrings.Lookup(7029), EncryptedStrings.Lookup(7030), null, EncryptedStrings.Lookup(7031)),
                CreateSectionControl(EncryptedStrings.Lookup(7032), EncryptedStrings.Lookup(6873), EncryptedStrings.Lookup(7033), EncryptedStrings.Lookup(7034), EncryptedStrings.Lookup(7035), EncryptedStrings.Lookup(7036), null, EncryptedStrings.Lookup(7037)),
                CreateSectionControl(EncryptedStrings.Lookup(7038), EncryptedStrings.Lookup(6873), EncryptedStrings.Lookup(7039), EncryptedStrings.Lookup(7040), EncryptedStrings.Lookup(7041), EncryptedStrings.Lookup(7042), null, EncryptedStrings.Lookup(7043)),
                CreateSectionControl(EncryptedStrings.Lookup(7044), EncryptedStrings.Lookup(6876), EncryptedStrings.Lookup(7045), EncryptedStrings.Lookup(7046), EncryptedStrings.Lookup(7047), EncryptedStrings.Lookup(7048), null, EncryptedStrings.Lookup(7049)),
                CreateSectionControl(EncryptedStrings.Lookup(7050), EncryptedStrings.Lookup(6876), EncryptedStrings.Lookup(7051), EncryptedStrings.Lookup(7052), EncryptedStrings.Lookup(7053), EncryptedStrings.Lookup(7054), null, EncryptedStrings.Lookup(7055)),
                CreateSectionControl(EncryptedStrings.Lookup(7056), EncryptedStrings.Lookup(6876), EncryptedStrings.Lookup(7057), EncryptedStrings.Lookup(7058), EncryptedStrings.Lookup(7059), "Ask: Were the bytes reliable? Was the interpretation supported? Is the behavior malicious in this context?", null, EncryptedStrings.Lookup(7060)),
                CreateSectionControl(EncryptedStrings.Lookup(7061), EncryptedStrings.Lookup(6876), EncryptedStrings.Lookup(7062), EncryptedStrings.Lookup(7063), EncryptedStrings.Lookup(7064), EncryptedStrings.Lookup(7065), null, EncryptedStrings.Lookup(7066)),
                CreateSectionControl(EncryptedStrings.Lookup(7067), EncryptedStrings.Lookup(6876), EncryptedStrings.Lookup(7068), EncryptedStrings.Lookup(7069), EncryptedStrings.Lookup(7070), EncryptedStrings.Lookup(7071), null, EncryptedStrings.Lookup(7072)),
                CreateSectionControl(EncryptedStrings.Lookup(7073), EncryptedStrings.Lookup(6876), EncryptedStrings.Lookup(7074), EncryptedStrings.Lookup(7075), EncryptedStrings.Lookup(7076), EncryptedStrings.Lookup(7077), null, EncryptedStrings.Lookup(7078)),
                CreateSectionControl(EncryptedStrings.Lookup(7079), EncryptedStrings.Lookup(6879), EncryptedStrings.Lookup(7080), EncryptedStrings.Lookup(7081), EncryptedStrings.Lookup(7082), EncryptedStrings.Lookup(7083), null, EncryptedStrings.Lookup(7084)),
                CreateSectionControl(EncryptedStrings.Lookup(7085), EncryptedStrings.Lookup(6879), EncryptedStrings.Lookup(7086), EncryptedStrings.Lookup(7087), EncryptedStrings.Lookup(7082), EncryptedStrings.Lookup(7088), null, EncryptedStrings.Lookup(7089)),
                CreateSectionControl(EncryptedStrings.Lookup(7090), EncryptedStrings.Lookup(6879), EncryptedStrings.Lookup(7091), EncryptedStrings.Lookup(7092), EncryptedStrings.Lookup(7082), EncryptedStrings.Lookup(7093), null, EncryptedStrings.Lookup(7094)),
                CreateSectionControl(EncryptedStrings.Lookup(7095), EncryptedStrings.Lookup(6879), EncryptedStrings.Lookup(7096), EncryptedStrings.Lookup(7097), EncryptedStrings.Lookup(7098), EncryptedStrings.Lookup(7099), null, EncryptedStrings.Lookup(7100)),
                CreateSectionControl(EncryptedStrings.Lookup(7101), EncryptedStrings.Lookup(6879), EncryptedStrings.Lookup(7102), EncryptedStrings.Lookup(7103), EncryptedStrings.Lookup(7104), EncryptedStrings.Lookup(7105), null, EncryptedStrings.Lookup(7106)),
                CreateSectionControl(EncryptedStrings.Lookup(7107), EncryptedStrings.Lookup(6882), EncryptedStrings.Lookup(7108), EncryptedStrings.Lookup(7109), EncryptedStrings.Lookup(7110), EncryptedStrings.Lookup(7111), null, EncryptedStrings.Lookup(7112)),
                CreateSectionControl(EncryptedStrings.Lookup(7113), EncryptedStrings.Lookup(6882), EncryptedStrings.Lookup(7114), EncryptedStrings.Lookup(7115), EncryptedStrings.Lookup(7116), EncryptedStrings.Lookup(7117), null, EncryptedStrings.Lookup(7118)),
                CreateSectionControl(EncryptedStrings.Lookup(7119), EncryptedStrings.Lookup(6882), EncryptedStrings.Lookup(7120), EncryptedStrings.Lookup(7121), EncryptedStrings.Lookup(7122), EncryptedStrings.Lookup(7123), null, EncryptedStrings.Lookup(7124)),
                CreateSectionControl(EncryptedStrings.Lookup(7125), EncryptedStrings.Lookup(6882), EncryptedStrings.Lookup(7126), EncryptedStrings.Lookup(7127), EncryptedStrings.Lookup(7128), EncryptedStrings.Lookup(7129), null, EncryptedStrings.Lookup(7130)),
                CreateSectionControl(EncryptedStrings.Lookup(7131), EncryptedStrings.Lookup(6882), EncryptedStrings.Lookup(7132), EncryptedStrings.Lookup(7133), EncryptedStrings.Lookup(7134), EncryptedStrings.Lookup(7135), null, EncryptedStrings.Lookup(7136)),
                CreateSectionControl(EncryptedStrings.Lookup(7137), EncryptedStrings.Lookup(6885), EncryptedStrings.Lookup(7138), EncryptedStrings.Lookup(7139), EncryptedStrings.Lookup(7140), EncryptedStrings.Lookup(7141), null, EncryptedStrings.Lookup(7142)),
                CreateSectionControl(EncryptedStrings.Lookup(7143), EncryptedStrings.Lookup(6885), EncryptedStrings.Lookup(7144), EncryptedStrings.Lookup(7145), EncryptedStrings.Lookup(7146), EncryptedStrings.Lookup(7147), null, EncryptedStrings.Lookup(7148)),
                CreateSectionControl(EncryptedStrings.Lookup(7149), EncryptedStrings.Lookup(6885), EncryptedStrings.Lookup(7150), EncryptedStrings.Lookup(7151), EncryptedStrings.Lookup(7152), EncryptedStrings.Lookup(7153), null, EncryptedStrings.Lookup(7154)),
                CreateSectionControl(EncryptedStrings.Lookup(7155), EncryptedStrings.Lookup(6885), EncryptedStrings.Lookup(7156), EncryptedStrings.Lookup(7157), EncryptedStrings.Lookup(7158), EncryptedStrings.Lookup(7159), null, EncryptedStrings.Lookup(7160)),
                CreateSectionControl(EncryptedStrings.Lookup(7161), EncryptedStrings.Lookup(6885), EncryptedStrings.Lookup(7162), EncryptedStrings.Lookup(7163), EncryptedStrings.Lookup(7164), EncryptedStrings.Lookup(7165), null, EncryptedStrings.Lookup(7166)),
                CreateSectionControl(EncryptedStrings.Lookup(7167), EncryptedStrings.Lookup(6885), EncryptedStrings.Lookup(7168), EncryptedStrings.Lookup(7169), EncryptedStrings.Lookup(7170), EncryptedStrings.Lookup(7171), null, EncryptedStrings.Lookup(7172)),
                CreateSectionControl(EncryptedStrings.Lookup(7173), EncryptedStrings.Lookup(6885), EncryptedStrings.Lookup(7174), EncryptedStrings.Lookup(7175), EncryptedStrings.Lookup(7176), EncryptedStrings.Lookup(7177), null, EncryptedStrings.Lookup(7178))
            };
            // As with the case items, a new array is wrapped on every call, so callers cannot
            // modify a shared list.
            return new ArrayReadOnlyView<SearchEntry>(controls);
        }

        private static IReadOnlyList<SearchEntry> ReadControlsFromSource(NavigationSection section)
        {
            return GetSectionRecords(section);
        }

        private static IReadOnlyList<SearchEntry> LoadStandardControls()
        {
            return CreateAllEntries();
        }

        private static (string, string, string, string) SplitSourceFields(NavigationSection section)
        {
            return GetSectionLabels(section);
        }

        private static IReadOnlyList<ProgressInfo> GetItemsSet()
        {
            return GetPlaceholderItems();
        }

        private static IReadOnlyList<SearchEntry> GetControlsSet()
        {
            return GetDefaultRecords();
        }

        private static string[] NormalizeTokens(string[] tokens)
        {
            return BuildKeywords(tokens);
        }

        /// <summary>
        /// Each Matches* helper below forwards to ContainsText with the same arguments. They return
        /// the same result for the same input, whatever their names say.
        /// </summary>
        private static bool MatchesAlias(string text, string value)
        {
            return ContainsText(text, value);
        }

        private static bool MatchesPrefix(string text, string value)
        {
            return ContainsText(text, value);
        }

        private static bool MatchesSuffix(string text, string value)
        {
            return ContainsText(text, value);
        }

        private static bool MatchesExact(string text, string value)
        {
            return ContainsText(text, value);
        }

        private static bool MatchesToken(string text, string value)
        {
            return ContainsText(text, value);
        }

        private static bool MatchesWildcard(string text, string value)
        {
            return ContainsText(text, value);
        }

        private static bool MatchesRange(string text, string value)
        {
            return ContainsText(text, value);
        }

        private static ProgressInfo CreateStringItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        private static ProgressInfo CreateMutexItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        private static ProgressInfo CreateServiceItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        private static ProgressInfo CreateDriverItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        private static ProgressInfo CreateTaskItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        private static ProgressInfo CreateHandleItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        private static ProgressInfo CreateMemoryItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        private static ProgressInfo CreateThreadItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        private static ProgressInfo CreateTokenItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        private static ProgressInfo CreatePipeItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        private static IReadOnlyList<ProgressInfo> GetCaseItems()
        {
            return BuildCaseItems();
        }

        private static IReadOnlyList<ProgressInfo> GetEvidenceItems()
        {
            return BuildCategories();
        }

        private static IReadOnlyList<SearchEntry> GetAuditControls()
        {
            return BuildNetworkRules();
        }

        private static IReadOnlyList<SearchEntry> GetExportControls()
        {
            return BuildScanRules();
        }

        private static IReadOnlyList<SearchEntry> GetHashControls()
        {
            return BuildEngineRules();
        }

        private static IReadOnlyList<SearchEntry> GetTimelineControls()
        {
            return BuildHelperRules();
        }

        private static IReadOnlyList<SearchEntry> GetManifestControls()
        {
            return BuildDetectionContent();
        }

        private static IReadOnlyList<SearchEntry> GetAlertControls()
        {
            return BuildMaintenanceItems();
        }

        private static IReadOnlyList<SearchEntry> GetSessionControls()
        {
            return BuildGuardItems();
        }

        private static IReadOnlyList<SearchEntry> GetIndicatorControls()
        {
            return BuildSetupTopics();
        }

        private static IReadOnlyList<SearchEntry> GetReviewControls()
        {
            return BuildDetectionTopics();
        }

        private static IReadOnlyList<SearchEntry> GetNoticeControls()
        {
            return BuildConnectorTopics();
        }

        private static IReadOnlyList<SearchEntry> GetLicenseControls()
        {
            return BuildTopics();
        }

        private static IReadOnlyList<SearchEntry> GetConsentControls()
        {
            return GetNewsRecords();
        }

        private static IReadOnlyList<SearchEntry> GetRetentionControls()
        {
            return CreateCoreEntries();
        }

        private static IReadOnlyList<SearchEntry> GetFindingControls()
        {
            return CreateSecondaryEntries();
        }

        private static IReadOnlyList<SearchEntry> GetSectionControls()
        {
            return BuildSectionControls();
        }

        private static IReadOnlyList<SearchEntry> GetLimitationControls()
        {
            return BuildItems();
        }

        private static IReadOnlyList<SearchEntry> GetSummaryControls()
        {
            return CreateAllEntries();
        }

        /// <summary>
        /// The entries are handed to MergeJsonEntries, and its result is returned as is.
        /// </summary>
        private static IReadOnlyList<SearchEntry> FilterControls(IReadOnlyList<SearchEntry> entries)
        {
            return MergeJsonEntries(entries);
        }

        private static ProgressInfo CreateEventItem(string label, string summary, string details, int count)
        {
            return CreateItem(label, summary, details, count);
        }

        /// <summary>
        /// Unlike the other record factories, this one forwards to CreateRecord rather than
        /// CreateControl, and it takes no section or heading.
        /// </summary>
        private static SearchEntry CreateDigestRecord(string slug, string title, string summary, string category, string keywords, string aliases)
        {
            return CreateRecord(slug, title, summary, category, keywords, aliases);
        }
    }
}
