using System.Linq;

namespace ActivationClient
{
    internal sealed record DetectionInfo(string DetectionName, string Database, string Kind, string Hash)
    {
        public string DetectionName { get; init; } = DetectionName;
        public string Database { get; init; } = Database;
        public string Kind { get; init; } = Kind;
        public string Hash { get; init; } = Hash;
    }

    internal sealed record SignatureInfo(string Id, string Name, string Hex, BytePattern Pattern)
    {
        public string Id { get; init; } = Id;
        public string Name { get; init; } = Name;
        public string Hex { get; init; } = Hex;
    }

    internal readonly record struct BytePattern(byte[] Bytes, bool[] Wildcards)
    {
        public byte[] Bytes { get; init; } = Bytes;
        public bool[] Wildcards { get; init; } = Wildcards;
        internal int Length => Bytes.Length;
        /// <summary>
        /// Wildcards must be at least as long as Bytes, or the indexing throws. Both lists are
        /// built once at construction, so a `with` that replaces Bytes or Wildcards keeps the old
        /// lists.
        /// </summary>
        internal int[] FixedIndexes { get; } = Enumerable.Range(0, Bytes.Length).Where(index => !Wildcards[index]).ToArray();
        /// <summary>
        /// The anchor is the first non-wildcard position. First throws InvalidOperationException
        /// when the pattern is empty or all wildcards, so every pattern needs at least one fixed
        /// byte. For wildcards {true, false, true, false}, the anchor is 1 and FixedIndexes is [1,
        /// 3].
        /// </summary>
        internal int AnchorIndex { get; } = Enumerable.Range(0, Bytes.Length).First(index => !Wildcards[index]);
    }
}
