// Stand-in for the dnYara library (not served by the package registry): only the members the YARA
// workers (Scanner.Protocol.ScanWorker) call, handing the work on to the system's libyara
// (Debian package libyara9). Structure offsets are those of libyara 4.2 on 64-bit Linux.
using System.Runtime.InteropServices;
using dnYara.Interop;

namespace dnYara.Interop
{
    /// <summary>
    /// libyara's result codes; only success is named.
    /// </summary>
    public enum YARA_ERROR
    {
        ERROR_SUCCESS = 0
    }

    /// <summary>
    /// The libyara entry points the worker and the wrappers below use.
    /// </summary>
    public static class Methods
    {
        internal const string Library = "libyara.so.9";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int YR_CALLBACK_FUNC(IntPtr context, int message, IntPtr messageData, IntPtr userData);

        [DllImport(Library, EntryPoint = "yr_initialize")]
        private static extern int Initialize();

        public static YARA_ERROR yr_initialize() => (YARA_ERROR)Initialize();

        [DllImport(Library)]
        internal static extern int yr_rules_load([MarshalAs(UnmanagedType.LPUTF8Str)] string filename, out IntPtr rules);

        [DllImport(Library)]
        internal static extern int yr_rules_destroy(IntPtr rules);

        [DllImport(Library)]
        internal static extern int yr_compiler_create(out IntPtr compiler);

        [DllImport(Library)]
        internal static extern void yr_compiler_destroy(IntPtr compiler);

        [DllImport(Library)]
        internal static extern int yr_compiler_add_string(IntPtr compiler, [MarshalAs(UnmanagedType.LPUTF8Str)] string rules, IntPtr namespaceName);

        [DllImport(Library)]
        internal static extern int yr_compiler_get_rules(IntPtr compiler, out IntPtr rules);

        [DllImport(Library)]
        internal static extern int yr_rules_scan_file(IntPtr rules, [MarshalAs(UnmanagedType.LPUTF8Str)] string filename, int flags, YR_CALLBACK_FUNC callback, IntPtr userData, int timeout);
    }
}

namespace dnYara
{
    /// <summary>
    /// Rules compiled by yarac, loaded from a file.
    /// </summary>
    public sealed class CompiledRules : IDisposable
    {
        public CompiledRules(string path)
        {
            int error = Methods.yr_rules_load(path, out IntPtr rules);
            if (error != 0)
                throw new InvalidOperationException($"YARA could not load the compiled rules ({error}).");
            Handle = rules;
        }

        internal CompiledRules(IntPtr rules)
        {
            Handle = rules;
        }

        internal IntPtr Handle { get; private set; }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                Methods.yr_rules_destroy(Handle);
            Handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Compiles rule sources. A source with errors leaves the compiler unusable, as in libyara.
    /// </summary>
    public sealed class Compiler : IDisposable
    {
        private IntPtr handle;
        private bool failed;

        public Compiler()
        {
            int error = Methods.yr_compiler_create(out handle);
            if (error != 0)
                throw new InvalidOperationException($"YARA could not create a compiler ({error}).");
        }

        /// <summary>
        /// Adds one source; false when it has errors.
        /// </summary>
        public bool AddRuleString(string rules)
        {
            if (failed)
                throw new InvalidOperationException("The YARA compiler failed on an earlier source.");
            failed = Methods.yr_compiler_add_string(handle, rules, IntPtr.Zero) != 0;
            return !failed;
        }

        public CompiledRules Compile()
        {
            if (failed || Methods.yr_compiler_get_rules(handle, out IntPtr rules) != 0)
                throw new InvalidOperationException("The YARA rules could not be compiled.");
            return new CompiledRules(rules);
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
                Methods.yr_compiler_destroy(handle);
            handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// External variables passed to a scan; the worker defines none.
    /// </summary>
    public sealed class ExternalVariables
    {
    }

    /// <summary>
    /// A rule that matched: its name, tags and metadata.
    /// </summary>
    public sealed class Rule
    {
        public string Identifier { get; internal set; } = "";

        public List<string> Tags { get; } = new();

        public Dictionary<string, object> Metas { get; } = new();
    }

    /// <summary>
    /// One occurrence of a rule's string in the scanned data.
    /// </summary>
    public sealed class Match
    {
        public long Offset { get; internal set; }

        public int Length { get; internal set; }
    }

    public sealed class ScanResult
    {
        public Rule MatchingRule { get; internal set; } = new();

        /// <summary>
        /// The occurrences of each of the rule's strings that matched, by string identifier.
        /// </summary>
        public Dictionary<string, List<Match>> Matches { get; } = new();
    }

    /// <summary>
    /// Scans files with one set of compiled rules, with scan flags and a timeout in seconds.
    /// </summary>
    public sealed class CustomScanner
    {
        private const int RuleMatching = 1;
        private const int MetaLastInRule = 1;
        private const int StringLastInRule = 0x1000;
        private const int ContextMatches = 160;
        private const int MatchesSize = 24;

        private readonly CompiledRules _rules;
        private readonly int _flags;
        private readonly int _timeout;

        public CustomScanner(CompiledRules rules, int flags, int timeout)
        {
            _rules = rules ?? throw new ArgumentNullException(nameof(rules));
            _flags = flags;
            _timeout = timeout;
        }

        public List<ScanResult> ScanFile(string path, ExternalVariables externalVariables)
        {
            if (_rules.Handle == IntPtr.Zero)
                throw new ObjectDisposedException(nameof(CompiledRules));
            var results = new List<ScanResult>();
            Methods.YR_CALLBACK_FUNC callback = (context, message, data, _) =>
            {
                if (message == RuleMatching)
                    results.Add(ReadResult(context, data));
                return 0;
            };
            int error = Methods.yr_rules_scan_file(_rules.Handle, path, _flags, callback, IntPtr.Zero, _timeout);
            GC.KeepAlive(callback);
            if (error != 0)
                throw new InvalidOperationException($"YARA scan failed ({error}).");
            return results;
        }

        /// <summary>
        /// Nothing is held between scans; the rules are released by their owner.
        /// </summary>
        public void Release()
        {
        }

        private static ScanResult ReadResult(IntPtr context, IntPtr rule)
        {
            var result = new ScanResult();
            result.MatchingRule.Identifier = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(rule, 8)) ?? "";
            for (IntPtr tag = Marshal.ReadIntPtr(rule, 16); tag != IntPtr.Zero && Marshal.ReadByte(tag) != 0;)
            {
                string text = Marshal.PtrToStringAnsi(tag) ?? "";
                result.MatchingRule.Tags.Add(text);
                tag += System.Text.Encoding.UTF8.GetByteCount(text) + 1;
            }

            for (IntPtr meta = Marshal.ReadIntPtr(rule, 24); meta != IntPtr.Zero; meta += 32)
            {
                int type = Marshal.ReadInt32(meta, 24);
                object value = type switch
                {
                    1 => Marshal.ReadInt64(meta, 16),
                    3 => Marshal.ReadInt64(meta, 16) != 0,
                    _ => Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(meta, 8)) ?? "",
                };
                result.MatchingRule.Metas[Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(meta, 0)) ?? ""] = value;
                if ((Marshal.ReadInt32(meta, 28) & MetaLastInRule) != 0)
                    break;
            }

            IntPtr matches = Marshal.ReadIntPtr(context, ContextMatches);
            for (IntPtr text = Marshal.ReadIntPtr(rule, 32); text != IntPtr.Zero; text += 56)
            {
                IntPtr entry = matches + Marshal.ReadInt32(text, 4) * MatchesSize;
                var found = new List<Match>();
                for (IntPtr match = Marshal.ReadIntPtr(entry, 0); match != IntPtr.Zero; match = Marshal.ReadIntPtr(match, 40))
                    found.Add(new Match { Offset = Marshal.ReadInt64(match, 0) + Marshal.ReadInt64(match, 8), Length = Marshal.ReadInt32(match, 16) });
                if (found.Count > 0)
                    result.Matches[Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(text, 48)) ?? ""] = found;
                if ((Marshal.ReadInt32(text, 0) & StringLastInRule) != 0)
                    break;
            }

            return result;
        }
    }
}
