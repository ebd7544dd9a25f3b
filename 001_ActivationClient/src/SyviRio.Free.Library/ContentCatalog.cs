using System.Collections.Generic;
using App.Analysis;
using App.Resources;

namespace VulnerabilityFeeds;

public sealed partial class ContentCatalog
{
    /// <summary>
    /// Builds the Detection Library topics. Every entry takes the same eight arguments: six strings
    /// followed by two nulls. The second argument is the category key, and it steps through 3849,
    /// 3852, 3855, 3858, 3861 and 3864. Entries that share a key sit in one contiguous run, so a
    /// new topic belongs inside the run for its key. Most strings come from EncryptedStrings.Lookup
    /// by id. Four descriptions are inline literals, and those name folder paths and file
    /// extensions directly. If the Databases layout or the accepted extensions change, these
    /// literals must be edited by hand, because nothing here reads the real paths. Lookup(5354) is
    /// passed as the third argument here and again in one Guard topic, so changing that entry's
    /// text changes both topics.
    /// </summary>
    private static IReadOnlyList<SearchEntry> BuildDetectionContent()
    {
        // Each call builds one topic through CreateControl, and the array is wrapped as an
        // IReadOnlyList. The third arguments Lookup(57), Lookup(56), Lookup(59) and Lookup(60)
        // fall far outside the 5349 to 5440 range used elsewhere in this list. Check them before
        // renumbering ids.
        return new ArrayReadOnlyView<SearchEntry>(new SearchEntry[]
        {
            CreateControl(EncryptedStrings.Lookup(5349), EncryptedStrings.Lookup(3849), EncryptedStrings.Lookup(5350), "Detection Library is the safe workspace for maintaining SyviRio detection content under the Databases folder. It is available to Free, Professional, and Enterprise users because every edition may need to add, inspect, validate, or remove local rule files. Plain active rule files must also be covered by the signed Databases\\database_manifest.json manifest before the scan engines trust them as confirmed detection content. It does not disable shields and does not change Live Protection policy.", EncryptedStrings.Lookup(5351), EncryptedStrings.Lookup(5352), null, null),
            CreateControl(EncryptedStrings.Lookup(5353), EncryptedStrings.Lookup(3849), EncryptedStrings.Lookup(5354), EncryptedStrings.Lookup(5355), EncryptedStrings.Lookup(5356), EncryptedStrings.Lookup(5357), null, null),
            CreateControl(EncryptedStrings.Lookup(5358), EncryptedStrings.Lookup(3852), EncryptedStrings.Lookup(57), "Use Databases\\Hashes\\Custom_Hashes for structured custom hash files ending in .hashes. Each active line should use the format ID Malware_Name Hash, where Hash is MD5, SHA-1, or SHA-256. Example: 001 Emotet_Loader AABBCCDDEEFF00112233445566778899.", EncryptedStrings.Lookup(5359), EncryptedStrings.Lookup(5360), null, null),
            CreateControl(EncryptedStrings.Lookup(5361), EncryptedStrings.Lookup(3852), EncryptedStrings.Lookup(56), "Use Databases\\Hashes\\Plain_Hashes for simple hash lists ending in .hashes. Each active line should contain one MD5, SHA-1, or SHA-256 value. Blank lines and comment lines beginning with # or ; are ignored.", EncryptedStrings.Lookup(5362), EncryptedStrings.Lookup(5363), null, null),
            CreateControl(EncryptedStrings.Lookup(5364), EncryptedStrings.Lookup(3852), EncryptedStrings.Lookup(5365), "Use Databases\\Hashes\\Private_Hashes for Enterprise/private hash files. .private_hashes files are encrypted private hash packages created from plain .hashes source files. They are decrypted in memory by supported scan and Guard workflows, not converted back to plain text on disk.", EncryptedStrings.Lookup(5366), EncryptedStrings.Lookup(5367), null, null),
            CreateControl(EncryptedStrings.Lookup(5368), EncryptedStrings.Lookup(3852), EncryptedStrings.Lookup(59), "Use Databases\\Signatures\\Custom_Signatures for HEX signature files ending in .signatures. Each signature line should include an ID, a malware/signature name, and a valid HEX byte pattern. Wildcards may use ?? where the parser supports them.", EncryptedStrings.Lookup(5369), EncryptedStrings.Lookup(5370), null, null),
            CreateControl(EncryptedStrings.Lookup(5371), EncryptedStrings.Lookup(3852), EncryptedStrings.Lookup(60), "Use Databases\\Signatures\\Custom_Yara_Rules for YARA files ending in .yar. Detection Library performs safe structural checks, while Deep Signature Scan performs the full YARA compile validation before scanning.", EncryptedStrings.Lookup(5372), EncryptedStrings.Lookup(5373), null, null),
            CreateControl(EncryptedStrings.Lookup(5374), EncryptedStrings.Lookup(3852), EncryptedStrings.Lookup(5375), "Use Databases\\Signatures\\Private_Signatures for Enterprise/private signature files. .private_signatures files are encrypted private HEX signature packages created from plain .signatures source files and decrypted in memory by supported engines.", EncryptedStrings.Lookup(5376), EncryptedStrings.Lookup(5377), null, null),
            CreateControl(EncryptedStrings.Lookup(5378), EncryptedStrings.Lookup(3852), EncryptedStrings.Lookup(5379), "Use Databases\\Signatures\\Private_Yara_Rules for Enterprise/private YARA files. .private_yar files are encrypted private YARA packages created from plain .yar source files and decrypted in memory for supported scan workflows.", EncryptedStrings.Lookup(5380), EncryptedStrings.Lookup(5381), null, null),
            CreateControl(EncryptedStrings.Lookup(5382), EncryptedStrings.Lookup(3855), EncryptedStrings.Lookup(5383), EncryptedStrings.Lookup(5384), EncryptedStrings.Lookup(5385), EncryptedStrings.Lookup(5386), null, null),
            CreateControl(EncryptedStrings.Lookup(5387), EncryptedStrings.Lookup(3855), EncryptedStrings.Lookup(5388), EncryptedStrings.Lookup(5389), EncryptedStrings.Lookup(5390), EncryptedStrings.Lookup(5391), null, null),
            CreateControl(EncryptedStrings.Lookup(5392), EncryptedStrings.Lookup(3855), EncryptedStrings.Lookup(5393), EncryptedStrings.Lookup(5394), EncryptedStrings.Lookup(5395), EncryptedStrings.Lookup(5396), null, null),
            CreateControl(EncryptedStrings.Lookup(5397), EncryptedStrings.Lookup(3855), EncryptedStrings.Lookup(5398), EncryptedStrings.Lookup(5399), EncryptedStrings.Lookup(5400), EncryptedStrings.Lookup(5401), null, null),
            CreateControl(EncryptedStrings.Lookup(5402), EncryptedStrings.Lookup(3858), EncryptedStrings.Lookup(5403), "Validate / Clean checks only the currently selected tab. If Custom_Hashes is selected, only Databases\\Hashes\\Custom_Hashes is cleaned and validated. If Custom_Yara_Rules is selected, only that YARA folder is touched. This keeps validation predictable and reduces risk.", EncryptedStrings.Lookup(5404), EncryptedStrings.Lookup(5405), null, null),
            CreateControl(EncryptedStrings.Lookup(5406), EncryptedStrings.Lookup(3858), EncryptedStrings.Lookup(5407), EncryptedStrings.Lookup(5408), EncryptedStrings.Lookup(5409), EncryptedStrings.Lookup(5410), null, null),
            CreateControl(EncryptedStrings.Lookup(5411), EncryptedStrings.Lookup(3858), EncryptedStrings.Lookup(5412), EncryptedStrings.Lookup(5413), EncryptedStrings.Lookup(5414), EncryptedStrings.Lookup(5415), null, null),
            CreateControl(EncryptedStrings.Lookup(5416), EncryptedStrings.Lookup(3858), EncryptedStrings.Lookup(5417), EncryptedStrings.Lookup(5418), EncryptedStrings.Lookup(5419), EncryptedStrings.Lookup(5420), null, null),
            CreateControl(EncryptedStrings.Lookup(5421), EncryptedStrings.Lookup(3861), EncryptedStrings.Lookup(5422), EncryptedStrings.Lookup(5423), EncryptedStrings.Lookup(5424), EncryptedStrings.Lookup(5425), null, null),
            CreateControl(EncryptedStrings.Lookup(5426), EncryptedStrings.Lookup(3861), EncryptedStrings.Lookup(5427), EncryptedStrings.Lookup(5428), EncryptedStrings.Lookup(5429), EncryptedStrings.Lookup(5430), null, null),
            CreateControl(EncryptedStrings.Lookup(5431), EncryptedStrings.Lookup(3864), EncryptedStrings.Lookup(5432), EncryptedStrings.Lookup(5433), EncryptedStrings.Lookup(5434), EncryptedStrings.Lookup(5435), null, null),
            CreateControl(EncryptedStrings.Lookup(5436), EncryptedStrings.Lookup(3864), EncryptedStrings.Lookup(5437), EncryptedStrings.Lookup(5438), EncryptedStrings.Lookup(5439), EncryptedStrings.Lookup(5440), null, null)
        });
    }

    /// <summary>
    /// Builds the maintenance and retention topics under category keys 3867 to 3879, again in steps
    /// of three and in contiguous runs. One entry passes an inline sixth argument that states
    /// retention figures: 1 year and 2 GB for important items, 6 months and 100 MB for standard
    /// ones. That text is fixed. Nothing in this method reads the live retention settings, so the
    /// wording must be updated by hand whenever those limits change, or the help will contradict
    /// the product.
    /// </summary>
    private static IReadOnlyList<SearchEntry> BuildMaintenanceItems()
    {
        // Thirty topics, each through CreateControl with the trailing two nulls. String ids run in
        // blocks of five per topic from 5441 to 5579. A topic that does not follow this pattern
        // has usually had an id skipped or reused.
        return new ArrayReadOnlyView<SearchEntry>(new SearchEntry[]
        {
            CreateControl(EncryptedStrings.Lookup(5441), EncryptedStrings.Lookup(3867), EncryptedStrings.Lookup(5442), EncryptedStrings.Lookup(5443), EncryptedStrings.Lookup(5444), EncryptedStrings.Lookup(5445), null, null),
            CreateControl(EncryptedStrings.Lookup(5446), EncryptedStrings.Lookup(3867), EncryptedStrings.Lookup(5447), EncryptedStrings.Lookup(5448), EncryptedStrings.Lookup(5449), EncryptedStrings.Lookup(5450), null, null),
            CreateControl(EncryptedStrings.Lookup(5451), EncryptedStrings.Lookup(3867), EncryptedStrings.Lookup(5452), EncryptedStrings.Lookup(5453), EncryptedStrings.Lookup(5454), EncryptedStrings.Lookup(5455), null, null),
            CreateControl(EncryptedStrings.Lookup(5456), EncryptedStrings.Lookup(3870), EncryptedStrings.Lookup(5457), EncryptedStrings.Lookup(5458), EncryptedStrings.Lookup(5459), EncryptedStrings.Lookup(5460), null, null),
            CreateControl(EncryptedStrings.Lookup(5461), EncryptedStrings.Lookup(3870), EncryptedStrings.Lookup(5462), EncryptedStrings.Lookup(5463), EncryptedStrings.Lookup(5464), EncryptedStrings.Lookup(5465), null, null),
            CreateControl(EncryptedStrings.Lookup(5466), EncryptedStrings.Lookup(3870), EncryptedStrings.Lookup(5467), EncryptedStrings.Lookup(5468), EncryptedStrings.Lookup(5469), EncryptedStrings.Lookup(5470), null, null),
            CreateControl(EncryptedStrings.Lookup(5471), EncryptedStrings.Lookup(3870), EncryptedStrings.Lookup(5472), EncryptedStrings.Lookup(5473), EncryptedStrings.Lookup(5474), EncryptedStrings.Lookup(5475), null, null),
            CreateControl(EncryptedStrings.Lookup(5476), EncryptedStrings.Lookup(3870), EncryptedStrings.Lookup(5477), EncryptedStrings.Lookup(5478), EncryptedStrings.Lookup(5479), EncryptedStrings.Lookup(5480), null, null),
            CreateControl(EncryptedStrings.Lookup(5481), EncryptedStrings.Lookup(3870), EncryptedStrings.Lookup(5482), EncryptedStrings.Lookup(5483), EncryptedStrings.Lookup(5484), EncryptedStrings.Lookup(5485), null, null),
            CreateControl(EncryptedStrings.Lookup(5486), EncryptedStrings.Lookup(3873), EncryptedStrings.Lookup(5487), EncryptedStrings.Lookup(5488), EncryptedStrings.Lookup(5489), EncryptedStrings.Lookup(5490), null, null),
            CreateControl(EncryptedStrings.Lookup(5491), EncryptedStrings.Lookup(3873), EncryptedStrings.Lookup(5492), EncryptedStrings.Lookup(5493), EncryptedStrings.Lookup(5494), "important: 1 year and 2 GB, standard: 6 months and 100 MB, aggregate quota", null, null),
            CreateControl(EncryptedStrings.Lookup(5495), EncryptedStrings.Lookup(3873), EncryptedStrings.Lookup(5496), EncryptedStrings.Lookup(5497), EncryptedStrings.Lookup(5498), EncryptedStrings.Lookup(5499), null, null),
            CreateControl(EncryptedStrings.Lookup(5500), EncryptedStrings.Lookup(3873), EncryptedStrings.Lookup(5501), EncryptedStrings.Lookup(5502), EncryptedStrings.Lookup(5503), EncryptedStrings.Lookup(5504), null, null),
            CreateControl(EncryptedStrings.Lookup(5505), EncryptedStrings.Lookup(3873), EncryptedStrings.Lookup(5506), EncryptedStrings.Lookup(5507), EncryptedStrings.Lookup(5508), EncryptedStrings.Lookup(5509), null, null),
            CreateControl(EncryptedStrings.Lookup(5510), EncryptedStrings.Lookup(3873), EncryptedStrings.Lookup(5511), EncryptedStrings.Lookup(5512), EncryptedStrings.Lookup(5513), EncryptedStrings.Lookup(5514), null, null),
            CreateControl(EncryptedStrings.Lookup(5515), EncryptedStrings.Lookup(3873), EncryptedStrings.Lookup(5516), EncryptedStrings.Lookup(5517), EncryptedStrings.Lookup(5518), EncryptedStrings.Lookup(5519), null, null),
            CreateControl(EncryptedStrings.Lookup(5520), EncryptedStrings.Lookup(3873), EncryptedStrings.Lookup(5521), EncryptedStrings.Lookup(5522), EncryptedStrings.Lookup(5523), EncryptedStrings.Lookup(5524), null, null),
            CreateControl(EncryptedStrings.Lookup(5525), EncryptedStrings.Lookup(3873), EncryptedStrings.Lookup(5526), EncryptedStrings.Lookup(5527), EncryptedStrings.Lookup(5528), EncryptedStrings.Lookup(5529), null, null),
            CreateControl(EncryptedStrings.Lookup(5530), EncryptedStrings.Lookup(3873), EncryptedStrings.Lookup(5531), EncryptedStrings.Lookup(5532), EncryptedStrings.Lookup(5533), EncryptedStrings.Lookup(5534), null, null),
            CreateControl(EncryptedStrings.Lookup(5535), EncryptedStrings.Lookup(3873), EncryptedStrings.Lookup(5536), EncryptedStrings.Lookup(5537), EncryptedStrings.Lookup(5538), EncryptedStrings.Lookup(5539), null, null),
            CreateControl(EncryptedStrings.Lookup(5540), EncryptedStrings.Lookup(3876), EncryptedStrings.Lookup(5541), EncryptedStrings.Lookup(5542), EncryptedStrings.Lookup(5543), EncryptedStrings.Lookup(5544), null, null),
            CreateControl(EncryptedStrings.Lookup(5545), EncryptedStrings.Lookup(3876), EncryptedStrings.Lookup(5546), EncryptedStrings.Lookup(5547), EncryptedStrings.Lookup(5548), EncryptedStrings.Lookup(5549), null, null),
            CreateControl(EncryptedStrings.Lookup(5550), EncryptedStrings.Lookup(3876), EncryptedStrings.Lookup(5551), EncryptedStrings.Lookup(5552), EncryptedStrings.Lookup(5553), EncryptedStrings.Lookup(5554), null, null),
            CreateControl(EncryptedStrings.Lookup(5555), EncryptedStrings.Lookup(3876), EncryptedStrings.Lookup(5556), EncryptedStrings.Lookup(5557), EncryptedStrings.Lookup(5558), EncryptedStrings.Lookup(5559), null, null),
            CreateControl(EncryptedStrings.Lookup(5560), EncryptedStrings.Lookup(3879), EncryptedStrings.Lookup(5561), EncryptedStrings.Lookup(5562), EncryptedStrings.Lookup(5563), EncryptedStrings.Lookup(5564), null, null),
            CreateControl(EncryptedStrings.Lookup(5565), EncryptedStrings.Lookup(3879), EncryptedStrings.Lookup(5566), EncryptedStrings.Lookup(5567), EncryptedStrings.Lookup(5568), EncryptedStrings.Lookup(5569), null, null),
            CreateControl(EncryptedStrings.Lookup(5570), EncryptedStrings.Lookup(3879), EncryptedStrings.Lookup(5571), EncryptedStrings.Lookup(5572), EncryptedStrings.Lookup(5573), EncryptedStrings.Lookup(5574), null, null),
            CreateControl(EncryptedStrings.Lookup(5575), EncryptedStrings.Lookup(3879), EncryptedStrings.Lookup(5576), EncryptedStrings.Lookup(5577), EncryptedStrings.Lookup(5578), EncryptedStrings.Lookup(5579), null, null)
        });
    }

    /// <summary>
    /// Builds the Guard, monitoring and triage topics under category keys 3882 to 3897. Two places
    /// reuse ids from other topics. Lookup(5225) is the fifth argument of the first entry, and
    /// Lookup(5354) is also used by a Detection Library topic. Because of this, editing either
    /// resource entry changes more than one topic.
    /// </summary>
    private static IReadOnlyList<SearchEntry> BuildGuardItems()
    {
        // Three descriptions and one third argument here are inline literals rather than lookups.
        // The long process-lineage text gives triage guidance. The memory-capture text names the
        // folder ProgramData\SyviRio\SecurityState\Guard\PayloadEvidence. Two entries begin with
        // "Status: Planned/Future" and state that the current build does not claim that behaviour.
        // Keep that wording accurate if the feature ships or the evidence folder moves, since
        // nothing in this file ties the text to the running code.
        return new ArrayReadOnlyView<SearchEntry>(new SearchEntry[]
        {
            CreateControl(EncryptedStrings.Lookup(5580), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5581), EncryptedStrings.Lookup(5582), EncryptedStrings.Lookup(5225), EncryptedStrings.Lookup(5583), null, null),
            CreateControl(EncryptedStrings.Lookup(5584), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5585), EncryptedStrings.Lookup(5586), EncryptedStrings.Lookup(5587), EncryptedStrings.Lookup(5588), null, null),
            CreateControl(EncryptedStrings.Lookup(5589), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5590), EncryptedStrings.Lookup(5591), EncryptedStrings.Lookup(5592), EncryptedStrings.Lookup(5593), null, null),
            CreateControl(EncryptedStrings.Lookup(5594), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5595), EncryptedStrings.Lookup(5596), EncryptedStrings.Lookup(5597), EncryptedStrings.Lookup(5598), null, null),
            CreateControl(EncryptedStrings.Lookup(5599), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5600), EncryptedStrings.Lookup(5601), EncryptedStrings.Lookup(5602), EncryptedStrings.Lookup(5603), null, null),
            CreateControl(EncryptedStrings.Lookup(5604), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5605), EncryptedStrings.Lookup(5606), EncryptedStrings.Lookup(5607), EncryptedStrings.Lookup(5608), null, null),
            CreateControl(EncryptedStrings.Lookup(5609), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5610), EncryptedStrings.Lookup(5611), EncryptedStrings.Lookup(5612), EncryptedStrings.Lookup(5613), null, null),
            CreateControl(EncryptedStrings.Lookup(5614), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5615), EncryptedStrings.Lookup(5616), EncryptedStrings.Lookup(5617), EncryptedStrings.Lookup(5618), null, null),
            CreateControl(EncryptedStrings.Lookup(5619), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5620), EncryptedStrings.Lookup(5621), EncryptedStrings.Lookup(5622), EncryptedStrings.Lookup(5623), null, null),
            CreateControl(EncryptedStrings.Lookup(5624), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5625), EncryptedStrings.Lookup(5626), EncryptedStrings.Lookup(5627), EncryptedStrings.Lookup(5628), null, null),
            CreateControl(EncryptedStrings.Lookup(5629), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5630), EncryptedStrings.Lookup(5631), EncryptedStrings.Lookup(5632), EncryptedStrings.Lookup(5633), null, null),
            CreateControl(EncryptedStrings.Lookup(5634), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5635), EncryptedStrings.Lookup(5636), EncryptedStrings.Lookup(5637), EncryptedStrings.Lookup(5638), null, null),
            CreateControl(EncryptedStrings.Lookup(5639), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5640), EncryptedStrings.Lookup(5641), EncryptedStrings.Lookup(5642), EncryptedStrings.Lookup(5643), null, null),
            CreateControl(EncryptedStrings.Lookup(5644), EncryptedStrings.Lookup(3882), "Actions: Quarantine, Alert, Termination", EncryptedStrings.Lookup(5645), EncryptedStrings.Lookup(5646), EncryptedStrings.Lookup(5647), null, null),
            CreateControl(EncryptedStrings.Lookup(5648), EncryptedStrings.Lookup(3882), EncryptedStrings.Lookup(5649), EncryptedStrings.Lookup(5650), EncryptedStrings.Lookup(5651), EncryptedStrings.Lookup(5652), null, null),
            CreateControl(EncryptedStrings.Lookup(5653), EncryptedStrings.Lookup(3885), EncryptedStrings.Lookup(5654), EncryptedStrings.Lookup(5655), EncryptedStrings.Lookup(5656), EncryptedStrings.Lookup(5657), null, null),
            CreateControl(EncryptedStrings.Lookup(5658), EncryptedStrings.Lookup(3885), EncryptedStrings.Lookup(5659), EncryptedStrings.Lookup(5660), EncryptedStrings.Lookup(5661), EncryptedStrings.Lookup(5662), null, null),
            CreateControl(EncryptedStrings.Lookup(5663), EncryptedStrings.Lookup(3885), EncryptedStrings.Lookup(5664), EncryptedStrings.Lookup(5665), EncryptedStrings.Lookup(5666), EncryptedStrings.Lookup(5667), null, null),
            CreateControl(EncryptedStrings.Lookup(5668), EncryptedStrings.Lookup(3885), EncryptedStrings.Lookup(5669), EncryptedStrings.Lookup(5670), EncryptedStrings.Lookup(5671), EncryptedStrings.Lookup(5672), null, null),
            CreateControl(EncryptedStrings.Lookup(5673), EncryptedStrings.Lookup(3885), EncryptedStrings.Lookup(5674), EncryptedStrings.Lookup(5675), EncryptedStrings.Lookup(5676), EncryptedStrings.Lookup(5677), null, null),
            CreateControl(EncryptedStrings.Lookup(5678), EncryptedStrings.Lookup(3885), EncryptedStrings.Lookup(5679), EncryptedStrings.Lookup(5680), EncryptedStrings.Lookup(5681), EncryptedStrings.Lookup(5682), null, null),
            CreateControl(EncryptedStrings.Lookup(5683), EncryptedStrings.Lookup(3885), EncryptedStrings.Lookup(5684), EncryptedStrings.Lookup(5685), EncryptedStrings.Lookup(5686), EncryptedStrings.Lookup(5687), null, null),
            CreateControl(EncryptedStrings.Lookup(5688), EncryptedStrings.Lookup(3885), EncryptedStrings.Lookup(5689), EncryptedStrings.Lookup(5690), EncryptedStrings.Lookup(5691), EncryptedStrings.Lookup(5692), null, null),
            CreateControl(EncryptedStrings.Lookup(5693), EncryptedStrings.Lookup(3885), EncryptedStrings.Lookup(5694), EncryptedStrings.Lookup(5695), EncryptedStrings.Lookup(5696), EncryptedStrings.Lookup(5697), null, null),
            CreateControl(EncryptedStrings.Lookup(5698), EncryptedStrings.Lookup(3885), EncryptedStrings.Lookup(5699), EncryptedStrings.Lookup(5700), EncryptedStrings.Lookup(5701), EncryptedStrings.Lookup(5702), null, null),
            CreateControl(EncryptedStrings.Lookup(5703), EncryptedStrings.Lookup(3885), EncryptedStrings.Lookup(5704), EncryptedStrings.Lookup(5705), EncryptedStrings.Lookup(5706), EncryptedStrings.Lookup(5707), null, null),
            CreateControl(EncryptedStrings.Lookup(5708), EncryptedStrings.Lookup(3885), EncryptedStrings.Lookup(5709), EncryptedStrings.Lookup(5710), EncryptedStrings.Lookup(5711), EncryptedStrings.Lookup(5712), null, null),
            CreateControl(EncryptedStrings.Lookup(5713), EncryptedStrings.Lookup(3885), EncryptedStrings.Lookup(5714), EncryptedStrings.Lookup(5715), EncryptedStrings.Lookup(5716), EncryptedStrings.Lookup(5717), null, null),
            CreateControl(EncryptedStrings.Lookup(5718), EncryptedStrings.Lookup(3888), EncryptedStrings.Lookup(5719), EncryptedStrings.Lookup(5720), EncryptedStrings.Lookup(5721), EncryptedStrings.Lookup(5722), null, null),
            CreateControl(EncryptedStrings.Lookup(5723), EncryptedStrings.Lookup(3888), EncryptedStrings.Lookup(5724), EncryptedStrings.Lookup(5725), EncryptedStrings.Lookup(5726), EncryptedStrings.Lookup(5727), null, null),
            CreateControl(EncryptedStrings.Lookup(5728), EncryptedStrings.Lookup(3888), EncryptedStrings.Lookup(5729), EncryptedStrings.Lookup(5730), EncryptedStrings.Lookup(5731), EncryptedStrings.Lookup(5732), null, null),
            CreateControl(EncryptedStrings.Lookup(5733), EncryptedStrings.Lookup(3888), EncryptedStrings.Lookup(5734), "Memory may contain credentials, document fragments, decrypted configuration, URLs, keys, personal data, or business content. Routine all-process dumping is disabled to avoid unexpected disk usage, privacy exposure, and stability risk. Explicitly prepared Process Memory Capture targets are the narrow exception: eligible artifacts are bounded and stored under ProgramData\\SyviRio\\SecurityState\\Guard\\PayloadEvidence. Analysts should protect retained artifacts, preserve hashes and metadata, restrict access, and follow the organization's evidence retention policy.", EncryptedStrings.Lookup(5735), EncryptedStrings.Lookup(5736), null, null),
            CreateControl(EncryptedStrings.Lookup(5737), EncryptedStrings.Lookup(3888), EncryptedStrings.Lookup(5738), EncryptedStrings.Lookup(5739), EncryptedStrings.Lookup(5740), EncryptedStrings.Lookup(5741), null, null),
            CreateControl(EncryptedStrings.Lookup(5742), EncryptedStrings.Lookup(3888), EncryptedStrings.Lookup(5743), EncryptedStrings.Lookup(5744), EncryptedStrings.Lookup(5745), EncryptedStrings.Lookup(5746), null, null),
            CreateControl(EncryptedStrings.Lookup(5747), EncryptedStrings.Lookup(3888), EncryptedStrings.Lookup(5748), "Observed pattern: a Windows host process such as svchost.exe or dllhost.exe repeatedly launches an executable from a user-writable location, for example C:\\Users\\Public\\Music\\Firefox_support.exe. A regular sub-minute or one-minute cadence, an unexpected product-style filename, repeated short-lived child PIDs, and no matching interactive user action make the bound lineage a Critical triage signal. A child that sends one outbound SYN, exits when the callback fails, and is launched again by the same host resembles a single-shot callback plus external persistence or watchdog pattern. Absence of a Run key or visible Scheduled Task does not make the activity safe: the trigger may be a service configuration, BITS job, per-user service, WMI subscription, COM activation, another task location, or an already-compromised host.\n\nA normal process-creation row proves that the host launched a separate executable; it does not by itself prove code injection. Establish exact parent/child PID, path and process-start identity, then inspect account, Session ID, command line, hosted service names, current children and network connections. A legitimate Windows service or COM component can use svchost.exe or dllhost.exe; an svchost.exe image outside the expected Windows system location may be masquerading.\n\nIn Process Monitor, compare the child path, SHA-256, signature or YARA result, command line, launch cadence, lifetime, and related file, registry, network, memory or timeline rows. One public SYN_SENT snapshot from a user-writable executable is Observed telemetry, even on a nonstandard port; it does not prove a callback or justify a Critical alert by itself. Escalation requires the completed process-bound sequence, such as repeated exact lineage plus short-lived relaunch cadence and the same endpoint, or separate confirmed evidence. Use blacklist/quarantine actions only after analyst confirmation. Private RX/RWX regions, executable-protection transitions, PE-like private bytes, a thread start outside a known module, image tampering, or Sysmon process-access/remote-thread evidence can support injection or hollowing, but collection gaps limit negative conclusions.\n\nDecision guidance: contain the suspicious child first when confirmed evidence exists. For the parent, open the Parent Host Lineage event and preserve its profile before acting. A Session 0 host running expected services with a normal command line and no supporting anomaly should normally remain running while the associated service configuration is investigated. A user-session host with no expected hosted service, an unusual command line, repeated user-writable children, and supporting memory or network evidence is a strong candidate for the reviewed Terminate Parent action. Revalidate PID, path and process-start identity immediately before termination because PIDs can be reused.", EncryptedStrings.Lookup(5749), EncryptedStrings.Lookup(5750), null, null),
            CreateControl(EncryptedStrings.Lookup(5751), EncryptedStrings.Lookup(3888), EncryptedStrings.Lookup(5752), EncryptedStrings.Lookup(5753), EncryptedStrings.Lookup(5754), EncryptedStrings.Lookup(5755), null, null),
            CreateControl(EncryptedStrings.Lookup(5756), EncryptedStrings.Lookup(3888), EncryptedStrings.Lookup(5757), EncryptedStrings.Lookup(5758), EncryptedStrings.Lookup(5759), EncryptedStrings.Lookup(5760), null, null),
            CreateControl(EncryptedStrings.Lookup(5761), EncryptedStrings.Lookup(3891), EncryptedStrings.Lookup(5762), EncryptedStrings.Lookup(5763), EncryptedStrings.Lookup(5764), EncryptedStrings.Lookup(5765), null, null),
            CreateControl(EncryptedStrings.Lookup(5766), EncryptedStrings.Lookup(3891), EncryptedStrings.Lookup(5767), EncryptedStrings.Lookup(5768), EncryptedStrings.Lookup(5769), EncryptedStrings.Lookup(5770), null, null),
            CreateControl(EncryptedStrings.Lookup(5771), EncryptedStrings.Lookup(3891), EncryptedStrings.Lookup(5772), EncryptedStrings.Lookup(5773), EncryptedStrings.Lookup(5774), EncryptedStrings.Lookup(5775), null, null),
            CreateControl(EncryptedStrings.Lookup(5776), EncryptedStrings.Lookup(3891), EncryptedStrings.Lookup(5354), EncryptedStrings.Lookup(5777), EncryptedStrings.Lookup(5778), EncryptedStrings.Lookup(5779), null, null),
            CreateControl(EncryptedStrings.Lookup(5780), EncryptedStrings.Lookup(3891), EncryptedStrings.Lookup(5781), EncryptedStrings.Lookup(5782), EncryptedStrings.Lookup(5783), EncryptedStrings.Lookup(5784), null, null),
            CreateControl(EncryptedStrings.Lookup(5785), EncryptedStrings.Lookup(3891), EncryptedStrings.Lookup(5786), EncryptedStrings.Lookup(5787), EncryptedStrings.Lookup(5788), EncryptedStrings.Lookup(5789), null, null),
            CreateControl(EncryptedStrings.Lookup(5790), EncryptedStrings.Lookup(3894), EncryptedStrings.Lookup(5791), EncryptedStrings.Lookup(5792), EncryptedStrings.Lookup(5793), EncryptedStrings.Lookup(5794), null, null),
            CreateControl(EncryptedStrings.Lookup(5795), EncryptedStrings.Lookup(3894), EncryptedStrings.Lookup(5796), "Status: Planned/Future. A future Guard could check a risky executable's target identity, reviewed rule evidence, quarantine state, and exception policy before launch. It could reduce the gap between a file arriving on disk and the user or a scheduled task launching it. The current build does not claim this pre-execution prevention coverage.", EncryptedStrings.Lookup(5797), EncryptedStrings.Lookup(5798), null, null),
            CreateControl(EncryptedStrings.Lookup(5799), EncryptedStrings.Lookup(3894), EncryptedStrings.Lookup(5800), EncryptedStrings.Lookup(5801), EncryptedStrings.Lookup(5802), EncryptedStrings.Lookup(5803), null, null),
            CreateControl(EncryptedStrings.Lookup(5804), EncryptedStrings.Lookup(3894), EncryptedStrings.Lookup(5805), "Status: Planned/Future. A future evidence policy could treat long sleeps, delayed execution, suspicious loops, and staged activity as evasion indicators when combined with independent evidence. A long Sleep call alone would remain context, not a malware verdict. The current build does not claim this scoring behavior.", EncryptedStrings.Lookup(5806), EncryptedStrings.Lookup(5807), null, null),
            CreateControl(EncryptedStrings.Lookup(5808), EncryptedStrings.Lookup(3894), EncryptedStrings.Lookup(5809), EncryptedStrings.Lookup(5810), EncryptedStrings.Lookup(5811), EncryptedStrings.Lookup(5812), null, null),
            CreateControl(EncryptedStrings.Lookup(5813), EncryptedStrings.Lookup(3894), EncryptedStrings.Lookup(5814), EncryptedStrings.Lookup(5815), EncryptedStrings.Lookup(5816), EncryptedStrings.Lookup(5817), null, null),
            CreateControl(EncryptedStrings.Lookup(5818), EncryptedStrings.Lookup(3894), EncryptedStrings.Lookup(5819), EncryptedStrings.Lookup(5820), EncryptedStrings.Lookup(5821), EncryptedStrings.Lookup(5822), null, null),
            CreateControl(EncryptedStrings.Lookup(5823), EncryptedStrings.Lookup(3894), EncryptedStrings.Lookup(5824), EncryptedStrings.Lookup(5825), EncryptedStrings.Lookup(5826), EncryptedStrings.Lookup(5827), null, null),
            CreateControl(EncryptedStrings.Lookup(5828), EncryptedStrings.Lookup(3894), EncryptedStrings.Lookup(5829), EncryptedStrings.Lookup(5830), EncryptedStrings.Lookup(5831), EncryptedStrings.Lookup(5832), null, null),
            CreateControl(EncryptedStrings.Lookup(5833), EncryptedStrings.Lookup(3894), EncryptedStrings.Lookup(5834), EncryptedStrings.Lookup(5835), EncryptedStrings.Lookup(5836), EncryptedStrings.Lookup(5837), null, null),
            CreateControl(EncryptedStrings.Lookup(5838), EncryptedStrings.Lookup(3894), EncryptedStrings.Lookup(5839), EncryptedStrings.Lookup(5840), EncryptedStrings.Lookup(5841), EncryptedStrings.Lookup(5842), null, null),
            CreateControl(EncryptedStrings.Lookup(5843), EncryptedStrings.Lookup(3894), EncryptedStrings.Lookup(5844), EncryptedStrings.Lookup(5845), EncryptedStrings.Lookup(5846), EncryptedStrings.Lookup(5847), null, null),
            CreateControl(EncryptedStrings.Lookup(5848), EncryptedStrings.Lookup(3897), EncryptedStrings.Lookup(5849), EncryptedStrings.Lookup(5850), EncryptedStrings.Lookup(5851), EncryptedStrings.Lookup(5852), null, null),
            CreateControl(EncryptedStrings.Lookup(5853), EncryptedStrings.Lookup(3897), EncryptedStrings.Lookup(5854), EncryptedStrings.Lookup(5855), EncryptedStrings.Lookup(5856), EncryptedStrings.Lookup(5857), null, null),
            CreateControl(EncryptedStrings.Lookup(5858), EncryptedStrings.Lookup(3897), EncryptedStrings.Lookup(5859), EncryptedStrings.Lookup(5860), EncryptedStrings.Lookup(5861), EncryptedStrings.Lookup(5862), null, null),
            CreateControl(EncryptedStrings.Lookup(5863), EncryptedStrings.Lookup(3897), EncryptedStrings.Lookup(5864), EncryptedStrings.Lookup(5865), EncryptedStrings.Lookup(5866), EncryptedStrings.Lookup(5867), null, null)
        });
    }
}
