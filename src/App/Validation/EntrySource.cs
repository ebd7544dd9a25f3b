/*
 * Keeps an on-disk vault that takes a source file out of place in encrypted form and can write it
 * back to a new file. A caller pins the source with LoadManifestAsync, encrypts its bytes into a
 * staged package with CommitAsync, moves that package into the objects directory and writes its
 * metadata with QuarantineAsync, and marks the source for deletion through the pinned handle with
 * VerifyAsync. GetSnapshotAsync, ParseOptionsAsync and RestoreAsync reverse this. StageAsync,
 * DeleteAsync, ReleaseAsync and QuarantineAsync each rewrite a JSON journal record keyed by the
 * file's JournalId. Vault writes go through a temporary file and a rename, vault reads are
 * size-bounded and reject reparse points, and one AES-GCM key, stored wrapped in the root, is
 * shared by every entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using Resources;

namespace App.Validation;

public sealed partial class EntrySource : IQuarantineService, IQuarantineCore
{
    /// <summary>
    /// Win32 access, share, creation and flag values passed straight to CreateFileW;
    /// FileFlagOpenReparsePoint makes the call open a link itself instead of its target, which lets
    /// the reparse checks below see it.
    /// </summary>
    private const uint GenericRead = 0x80000000;
    private const uint DeleteAccess = 0x00010000;
    private const uint FileShareRead = 0x00000001;
    private const uint OpenExisting = 3;
    private const uint FileFlagOverlapped = 0x40000000;
    private const uint FileFlagSequentialScan = 0x08000000;
    private const uint FileFlagOpenReparsePoint = 0x00200000;
    /// <summary>
    /// Information-class numbers for SetFileInformationByHandle: VerifyAsync tries the extended
    /// disposition class first and uses the plain one as the fallback.
    /// </summary>
    private const int FileDispositionInfo = 4;
    private const int FileDispositionInfoEx = 21;
    private const uint FileDispositionFlagDelete = 0x1;
    private const uint FileDispositionFlagPosixSemantics = 0x2;
    /// <summary>
    /// Plaintext cap of 32 MiB (33,554,432 bytes). A stored package may be PackageHeaderBytes
    /// larger, since the 12-byte nonce and the 16-byte tag sit in front of the ciphertext, 28 bytes
    /// in all.
    /// </summary>
    private const int MaxPayloadBytes = 32 * 1024 * 1024;
    private const int NonceBytes = 12;
    private const int TagBytes = 16;
    private const int PackageHeaderBytes = NonceBytes + TagBytes;
    /// <summary>
    /// Caps for one metadata or journal record, for the wrapped key file, and for how many journal
    /// records ListJournalAsync accepts.
    /// </summary>
    private const int MaxMetadataBytes = 65536;
    private const int MaxKeyFileBytes = 16384;
    private const int MaxJournalEntries = 4096;
    private const int KeyBytes = 32;

    /// <summary>
    /// Vault directories, all created and ACL-secured by the constructor; _keyPath is only a name
    /// until GetOrCreateKeyAsync first writes it.
    /// </summary>
    private readonly string _root;
    private readonly string _entriesRoot;
    private readonly string _payloadsRoot;
    private readonly string _journalRoot;
    private readonly string _quarantineRoot;
    private readonly string _keyPath;
    private readonly VaultAccessControl _accessControl;
    /// <summary>
    /// Serialises the key checks and key creation within this instance only; across processes,
    /// CreateNew on the key file is what stops a second key being written.
    /// </summary>
    private readonly object _payloadReadGate = new();

    /// <summary>
    /// The root is checked for reparse points before creation, when components that do not exist
    /// yet are skipped, and again afterwards, when every component exists; only then is it secured
    /// and the four child directories made. Throws on a null access control or any reparse point in
    /// the chain.
    /// </summary>
    private EntrySource(string baseDirectory, VaultAccessControl accessControl)
    {
        _root = Path.GetFullPath(baseDirectory);
        _accessControl = accessControl ?? throw new ArgumentNullException(nameof(accessControl));
        RejectReparseChain(_root);
        Directory.CreateDirectory(_root);
        RejectReparseChain(_root);
        _accessControl.Secure(_root);
        _entriesRoot = CreateVaultChild("objects");
        _payloadsRoot = CreateVaultChild("payloads");
        _journalRoot = CreateVaultChild("journal");
        _quarantineRoot = CreateVaultChild("quarantine");
        _keyPath = Path.Combine(_root, "master.key");
    }

    /// <summary>
    /// Production vault under the machine-wide application data folder, secured for the local
    /// system account.
    /// </summary>
    public static EntrySource CreateServiceOwned()
    {
        string root = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "SyviRio",
            "Free",
            "Vault");

        return new EntrySource(root, VaultAccessControl.LocalSystem);
    }

    /// <summary>
    /// Same layout at any root, secured for the current user so tests need no service rights.
    /// </summary>
    internal static EntrySource CreateForTesting(string rootPath)
    {
        return new EntrySource(rootPath, VaultAccessControl.CurrentUser());
    }

    /// <summary>
    /// Pins the source file: the handle asks for read and delete access but shares only read, so
    /// while the lease is open no other opener can write, rename or delete it, and VerifyAsync can
    /// later delete through this same handle. The open does not follow a link. The handle stays
    /// open until the returned lease is disposed.
    /// </summary>
    public Task<QuarantineManifest> LoadManifestAsync(string originalPath, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        string full = RequireAbsoluteNormalized(originalPath);
        SafeFileHandle handle = VaultNative.CreateFileW(
            full,
            GenericRead | DeleteAccess,
            FileShareRead,
            IntPtr.Zero,
            OpenExisting,
            FileFlagOverlapped | FileFlagSequentialScan | FileFlagOpenReparsePoint,
            IntPtr.Zero);

        if (handle.IsInvalid)
        {
            // The error code is read before Dispose so no later Win32 call can replace it.
            int error = Marshal.GetLastWin32Error();
            handle.Dispose();
            throw new IOException("非常旁路源文件无法固定。", new Win32Exception(error));
        }

        var stream = new FileStream(
            handle,
            FileAccess.Read,
            bufferSize: 65536,
            isAsync: true);

        var lease = new PinnedSourceFileLease(full, stream);

        // If the source is a link, the lease is closed synchronously before throwing, so the
        // handle is not left open.
        if (lease.IsReparsePoint())
        {
            lease.DisposeAsync().AsTask().GetAwaiter().GetResult();
            throw new IOException("非常旁路源必须是普通文件，不能是重解析点。");
        }

        return Task.FromResult<QuarantineManifest>(lease);
    }

    /// <summary>
    /// Staging only records the file's state in the journal; no file content is touched here.
    /// </summary>
    public Task StageAsync(QuarantinedFile file, CancellationToken cancellationToken)
    {
        return WriteJournalAsync(file, cancellationToken);
    }

    /// <summary>
    /// Only journals the record; the source itself is removed by VerifyAsync.
    /// </summary>
    public Task DeleteAsync(QuarantinedFile file, CancellationToken cancellationToken)
    {
        return WriteJournalAsync(file, cancellationToken);
    }

    /// <summary>
    /// Encrypts the pinned source into a package laid out as nonce (12 bytes), tag (16) and
    /// ciphertext, written to the quarantine directory under the entry id; a 1,000-byte source
    /// gives a 1,028-byte package. The original identity is bound as associated data, so
    /// RestoreAsync must supply the same bytes. Plaintext, key and ciphertext are wiped whether or
    /// not the write succeeds, and replace lets a repeated commit overwrite an earlier staged
    /// package.
    /// </summary>
    public async Task CommitAsync(
        QuarantineManifest manifest,
        QuarantinedFile file,
        CancellationToken cancellationToken)
    {
        byte[] plain = await AsLease(manifest).ReadAllBoundedAsync(cancellationToken).ConfigureAwait(false);
        byte[] key = await GetOrCreateKeyAsync(cancellationToken).ConfigureAwait(false);
        // A fresh random nonce per package, since every entry shares the vault key and GCM must
        // not reuse a nonce under one key.
        byte[] nonce = RandomNumberGenerator.GetBytes(NonceBytes);
        byte[] tag = new byte[TagBytes];
        byte[] cipher = new byte[plain.Length];

        try
        {
            using (var aes = new AesGcm(key, tag.Length))
            {
                aes.Encrypt(nonce, plain, cipher, tag, FileAssociatedData(file));
                byte[] package = new byte[nonce.Length + tag.Length + cipher.Length];
                nonce.CopyTo(package, 0);
                tag.CopyTo(package, nonce.Length);
                cipher.CopyTo(package, nonce.Length + tag.Length);

                await AtomicWriteAsync(
                    QuarantinePath(file.VaultEntryId),
                    package,
                    replace: true,
                    cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            CryptographicOperations.ZeroMemory(plain);
            CryptographicOperations.ZeroMemory(key);
            CryptographicOperations.ZeroMemory(cipher);
        }
    }

    /// <summary>
    /// The staged package is renamed into the objects directory without overwriting, so an id that
    /// is already committed throws, and the metadata then records the package's on-disk length for
    /// GetSnapshotAsync to check. The metadata write also refuses to replace an existing record.
    /// The journal moves to Committed only after both succeed; a failure in between leaves the
    /// package moved with no journal change.
    /// </summary>
    public async Task QuarantineAsync(QuarantinedFile file, CancellationToken cancellationToken)
    {
        string staged = QuarantinePath(file.VaultEntryId);
        string committed = EntryPath(file.VaultEntryId);
        File.Move(staged, committed, overwrite: false);
        _accessControl.Secure(committed);

        // Schema version 1 is the only version ParseEntryDocument accepts; the quarantine time is
        // taken from the record's UpdatedAtUtc.
        var metadata = new EntryDocument(
            1,
            file.VaultEntryId,
            file.UpdatedAtUtc,
            file.OriginalPath,
            file.OriginalIdentity,
            new FileInfo(committed).Length,
            "XChaCha20-Poly1305");

        await AtomicWriteAsync(
            PayloadPath(file.VaultEntryId),
            SerializeDocument(metadata),
            replace: false,
            cancellationToken).ConfigureAwait(false);

        // A copy with the new stage; the caller's record is not changed.
        QuarantinedFile updated = file with { Stage = QuarantineStage.Committed };
        await WriteJournalAsync(updated, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes through the lease's open handle rather than by path, so the file affected is the one
    /// that was read and encrypted. The extended call with POSIX semantics is tried first, and the
    /// older disposition class only if that fails. Failure of both gives FailedRetryable rather
    /// than an exception.
    /// </summary>
    public Task<PurgeOutcome> VerifyAsync(QuarantineManifest manifest, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        PinnedSourceFileLease pinned = AsLease(manifest);
        bool deleted = VaultNative.SetFileInformationByHandleEx(
            pinned.Handle,
            FileDispositionInfoEx,
            new VaultNative.FILE_DISPOSITION_INFORMATION_EX
            {
                Flags = FileDispositionFlagDelete | FileDispositionFlagPosixSemantics,
            },
            (uint)Marshal.SizeOf<VaultNative.FILE_DISPOSITION_INFORMATION_EX>());

        if (!deleted)
        {
            deleted = VaultNative.SetFileInformationByHandleLegacy(
                pinned.Handle,
                FileDispositionInfo,
                new VaultNative.FILE_DISPOSITION_INFORMATION { DeleteFile = true },
                (uint)Marshal.SizeOf<VaultNative.FILE_DISPOSITION_INFORMATION>());
        }

        return Task.FromResult(deleted ? PurgeOutcome.Deleted : PurgeOutcome.FailedRetryable);
    }

    /// <summary>
    /// True once File.Exists is false at the original path, which also holds for a directory there
    /// or for a path that cannot be checked.
    /// </summary>
    public Task<bool> IsProtectedAsync(QuarantinedFile file, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(!File.Exists(file.OriginalPath));
    }

    /// <summary>
    /// Only journals the record.
    /// </summary>
    public Task ReleaseAsync(QuarantinedFile file, CancellationToken cancellationToken)
    {
        return WriteJournalAsync(file, cancellationToken);
    }

    /// <summary>
    /// Loads a committed entry: the metadata from the payloads directory first, then the package
    /// from the objects directory, each checked for size, reparse points and ACL. The package comes
    /// back still encrypted.
    /// </summary>
    public async Task<QuarantineSnapshot> GetSnapshotAsync(string eventId, CancellationToken cancellationToken)
    {
        RequireOwnedDirectory(_payloadsRoot);
        RequireOwnedDirectory(_entriesRoot);
        string id = RequireEventId(eventId);

        byte[] bytes = await ReadVerifiedAsync(
            PayloadPath(id),
            MaxMetadataBytes,
            cancellationToken).ConfigureAwait(false);
        EntryDocument metadata = ParseEntryDocument(bytes);

        byte[] payload = await ReadVerifiedAsync(
            EntryPath(id),
            MaxPayloadBytes + PackageHeaderBytes,
            cancellationToken).ConfigureAwait(false);
        // Ties the package to its metadata: metadata saying 1,028 bytes with a 1,000-byte package
        // on disk throws before any decryption.
        if (payload.Length > MaxPayloadBytes + PackageHeaderBytes || payload.Length != metadata.EncryptedPayloadBytes)
        {
            throw new InvalidDataException("条目元数据与已绑定载荷不一致。");
        }

        return new QuarantineSnapshot(metadata.OriginalPath, metadata.OriginalIdentity, payload);
    }

    public Task<bool> ExistsAsync(string path, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The path is validated first, so a relative path or one through a reparse point throws
        // rather than returning false.
        return Task.FromResult(File.Exists(RequireAbsoluteNormalized(path)));
    }

    /// <summary>
    /// Creates the restore destination with CreateNew, so an existing file at the path throws
    /// instead of being overwritten; the stream is unshared and write-through, and stays open until
    /// the RestoreTarget is disposed.
    /// </summary>
    public Task<RestoreOptions> ParseOptionsAsync(string path, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var stream = new FileStream(
            RequireAbsoluteNormalized(path),
            FileMode.CreateNew,
            FileAccess.ReadWrite,
            FileShare.None,
            bufferSize: 65536,
            FileOptions.WriteThrough | FileOptions.Asynchronous);

        return Task.FromResult<RestoreOptions>(new RestoreTarget(stream));
    }

    /// <summary>
    /// Splits the package by the same offsets CommitAsync used and decrypts with the snapshot's
    /// original identity as associated data; a changed package, another key or another identity
    /// makes Decrypt throw before any byte is written. A 1,028-byte package gives 1,000 plaintext
    /// bytes. The target stream is flushed but not disposed here.
    /// </summary>
    public async Task RestoreAsync(
        QuarantineSnapshot snapshot,
        RestoreOptions options,
        CancellationToken cancellationToken)
    {
        RestoreTarget target = AsTarget(options);
        // Fewer than 28 bytes cannot hold a nonce and tag; exactly 28 decrypts to an empty file.
        if (snapshot.Payload.Length < PackageHeaderBytes)
        {
            throw new InvalidDataException("加密包长度不足。");
        }

        byte[] key = await GetOrCreateKeyAsync(cancellationToken).ConfigureAwait(false);
        byte[] plain = new byte[snapshot.Payload.Length - PackageHeaderBytes];

        try
        {
            using (var aes = new AesGcm(key, TagBytes))
            {
                aes.Decrypt(
                    snapshot.Payload.AsSpan(0, NonceBytes),
                    snapshot.Payload.AsSpan(PackageHeaderBytes),
                    snapshot.Payload.AsSpan(NonceBytes, TagBytes),
                    plain,
                    AssociatedData(snapshot.OriginalIdentity));

                await target.Stream.WriteAsync(plain, cancellationToken).ConfigureAwait(false);
                await target.Stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
            CryptographicOperations.ZeroMemory(plain);
        }
    }

    /// <summary>
    /// Reads every top-level journal record, in enumeration order, as UTF-8 text. A 4,097th record
    /// throws rather than being dropped, and each record passes the same size, reparse and ACL
    /// checks as other vault files.
    /// </summary>
    internal async Task<IReadOnlyList<string>> ListJournalAsync(CancellationToken cancellationToken)
    {
        RequireOwnedDirectory(_journalRoot);
        var journals = new List<string>();
        foreach (string path in Directory.EnumerateFiles(_journalRoot, "*.bin", SearchOption.TopDirectoryOnly))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (journals.Count >= MaxJournalEntries)
            {
                throw new InvalidDataException("加密载荷数量超过服务级上限。");
            }

            byte[] bytes = await ReadVerifiedAsync(
                path,
                MaxMetadataBytes,
                cancellationToken).ConfigureAwait(false);
            journals.Add(Encoding.UTF8.GetString(bytes));
        }

        return journals.AsReadOnly();
    }

    /// <summary>
    /// One file per JournalId, replaced on each write, so the journal keeps the latest state of
    /// each record rather than a history.
    /// </summary>
    private async Task WriteJournalAsync(QuarantinedFile file, CancellationToken cancellationToken)
    {
        await AtomicWriteAsync(
            Path.Combine(_journalRoot, RequireEventId(file.JournalId) + ".bin"),
            SerializeDocument(file),
            replace: true,
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Creates, checks and secures one child of the root; called only from the constructor, after
    /// the root is secured.
    /// </summary>
    private string CreateVaultChild(string name)
    {
        string path = Path.Combine(_root, name);
        Directory.CreateDirectory(path);
        RejectReparseChain(path);
        _accessControl.Secure(path);
        return path;
    }

    /// <summary>
    /// Accepts a fully qualified path of at most 32,767 characters with no colon from index 3 on,
    /// so only a drive prefix such as C: may carry one. Every ancestor up to the root is then
    /// checked and a reparse point throws; a missing ancestor makes File.GetAttributes throw. The
    /// leaf itself is checked by LoadManifestAsync.
    /// </summary>
    private static string RequireAbsoluteNormalized(string path)
    {
        if (string.IsNullOrWhiteSpace(path)
            || !Path.IsPathFullyQualified(path)
            || path.Length > 32767
            || path.IndexOf(':', 3) >= 0)
        {
            throw new InvalidDataException("需要绝对且标准化的非常旁路路径。");
        }

        string full = Path.GetFullPath(path);
        string? directory = Path.GetDirectoryName(full);
        while (!string.IsNullOrEmpty(directory))
        {
            if ((File.GetAttributes(directory) & FileAttributes.ReparsePoint) != 0)
            {
                throw new InvalidDataException("非常旁路源路径包含重解析点。");
            }

            string? parent = Path.GetDirectoryName(directory);
            // Stops if the parent comes back unchanged; at a normal root GetDirectoryName returns
            // null and the loop ends on its own.
            if (parent == directory)
            {
                break;
            }

            directory = parent;
        }

        return full;
    }

    /// <summary>
    /// Ids become file names, so only 1 to 128 characters of ASCII letters, digits, '-', '.' and
    /// '_' are allowed.
    /// </summary>
    private static string RequireEventId(string eventId)
    {
        if (string.IsNullOrWhiteSpace(eventId)
            || eventId.Length > 128
            || eventId.Any(c => !char.IsAsciiLetterOrDigit(c) && c != '-' && c != '.' && c != '_'))
        {
            throw new InvalidDataException("事件编号格式无效。");
        }

        return eventId;
    }

    /// <summary>
    /// Each entry id maps to three files: the staged package in quarantine, the committed package
    /// under a .json name in objects, and its JSON metadata under a .bin name in payloads.
    /// </summary>
    private string QuarantinePath(string eventId) => Path.Combine(_quarantineRoot, $"{RequireEventId(eventId)}.json");
    private string EntryPath(string eventId) => Path.Combine(_entriesRoot, $"{RequireEventId(eventId)}.json");
    private string PayloadPath(string eventId) => Path.Combine(_payloadsRoot, $"{RequireEventId(eventId)}.bin");

    /// <summary>
    /// Returns the raw 32-byte key, which the caller must wipe. An existing key file is inspected
    /// and ACL-checked under the lock, then read and unwrapped. Otherwise the check is repeated
    /// under the lock in case another call created it meanwhile, and a new random key is wrapped
    /// and written with CreateNew, which throws if another process wrote the file first.
    /// </summary>
    private async Task<byte[]> GetOrCreateKeyAsync(CancellationToken cancellationToken)
    {
        RequireOwnedDirectory(_root);
        lock (_payloadReadGate)
        {
            if (File.Exists(_keyPath))
            {
                InspectFile(_keyPath, MaxKeyFileBytes);
                if (!_accessControl.Verify(_keyPath))
                {
                    throw new UnauthorizedAccessException("密钥 ACL 校验失败。");
                }
            }
        }

        if (File.Exists(_keyPath))
        {
            byte[] wrappedKey = await ReadVerifiedAsync(_keyPath, MaxKeyFileBytes, cancellationToken).ConfigureAwait(false);
            return VaultNative.UnwrapKey(wrappedKey);
        }

        lock (_payloadReadGate)
        {
            if (File.Exists(_keyPath))
            {
                InspectFile(_keyPath, MaxKeyFileBytes);
                if (!_accessControl.Verify(_keyPath))
                {
                    throw new UnauthorizedAccessException("密钥 ACL 校验失败。");
                }

                return VaultNative.UnwrapKey(ReadBounded(_keyPath, MaxKeyFileBytes));
            }

            byte[] key = RandomNumberGenerator.GetBytes(KeyBytes);
            byte[] wrapped = VaultNative.WrapKey(key);
            try
            {
                using (var stream = new FileStream(
                    _keyPath,
                    FileMode.CreateNew,
                    FileAccess.Write,
                    FileShare.None,
                    bufferSize: 4096,
                    FileOptions.WriteThrough))
                {
                    // The ACL is applied while the file is still empty, and Flush(true) forces the
                    // wrapped key to disk before the raw key is handed out.
                    _accessControl.Secure(_keyPath);
                    stream.Write(wrapped);
                    stream.Flush(true);
                }
            }
            finally
            {
                // Only the wrapped form is wiped here; the raw key is the return value.
                CryptographicOperations.ZeroMemory(wrapped);
            }

            return key;
        }
    }

    private static byte[] FileAssociatedData(QuarantinedFile file)
    {
        return AssociatedData(file.OriginalIdentity);
    }

    /// <summary>
    /// Writes a uniquely named temporary file in the destination's own directory, secures and
    /// flushes it, then renames it onto the destination, so the destination is never left partly
    /// written. With replace false, an existing destination makes the move throw. The finally block
    /// removes the temporary file if the write, flush or move failed; after a successful move it no
    /// longer exists.
    /// </summary>
    private async Task AtomicWriteAsync(
        string destinationPath,
        byte[] bytes,
        bool replace,
        CancellationToken cancellationToken)
    {
        // The directory must already exist and pass the ownership checks.
        string directory = Path.GetDirectoryName(destinationPath)
            ?? throw new InvalidDataException("目标文件路径必须包含目录。");
        RequireOwnedDirectory(directory);

        string temporary = destinationPath + ".tmp-" + Guid.NewGuid().ToString("N") + ResourceStrings.GetString(124);

        try
        {
            using (var stream = new FileStream(
                temporary,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None,
                bufferSize: 65536,
                FileOptions.WriteThrough | FileOptions.Asynchronous))
            {
                _accessControl.Secure(temporary);
                await stream.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }

            File.Move(temporary, destinationPath, overwrite: replace);
            _accessControl.Secure(destinationPath);
        }
        finally
        {
            if (File.Exists(temporary))
            {
                File.Delete(temporary);
            }
        }
    }

    /// <summary>
    /// Checks size and reparse state by path, then the ACL, then reads through a handle that
    /// repeats the checks and verifies that handle against the access control.
    /// </summary>
    private async Task<byte[]> ReadVerifiedAsync(string path, int maxBytes, CancellationToken cancellationToken)
    {
        InspectFile(path, maxBytes);
        if (!_accessControl.Verify(path))
        {
            throw new UnauthorizedAccessException(ResourceStrings.GetString(268));
        }

        return await ReadBoundedAsync(path, maxBytes, cancellationToken, _accessControl).ConfigureAwait(false);
    }

    /// <summary>
    /// Throws unless the chain holds no reparse point, the directory exists, and the access
    /// control's Verify accepts it.
    /// </summary>
    private void RequireOwnedDirectory(string directory)
    {
        RejectReparseChain(directory);
        if (!Directory.Exists(directory) || !_accessControl.Verify(directory))
        {
            throw new UnauthorizedAccessException("服务 ACL 拒绝访问该目录。");
        }
    }

    /// <summary>
    /// Walks from the path up to the root and throws on any existing directory that is a reparse
    /// point; components that do not exist yet, and files, are skipped, which is why the
    /// constructor can call it before the root exists.
    /// </summary>
    private static void RejectReparseChain(string path)
    {
        string? current = Path.GetFullPath(path);
        while (!string.IsNullOrEmpty(current))
        {
            if (Directory.Exists(current)
                && (File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0)
            {
                throw new InvalidDataException("服务路径包含重解析点。");
            }

            string? parent = Path.GetDirectoryName(current);
            if (parent == current)
            {
                break;
            }

            current = parent;
        }
    }

    /// <summary>
    /// Reads without the handle identity check, since no access control is passed.
    /// </summary>
    internal static Task<byte[]> ReadBoundedForTestingAsync(
        string path,
        int maxBytes,
        CancellationToken cancellationToken)
    {
        return ReadBoundedAsync(path, maxBytes, cancellationToken, null);
    }

    /// <summary>
    /// Blocking wrapper, used under the key lock, where await is not allowed.
    /// </summary>
    private static byte[] ReadBounded(string path, int maxBytes)
    {
        return ReadBoundedAsync(path, maxBytes, CancellationToken.None, null).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Opens without following links and shares only read, so no other handle can write during the
    /// read, then checks through that same handle that the file is not a reparse point, that the
    /// access control (when given) accepts it, and that its length is at most maxBytes. maxBytes
    /// 65,536 with a 70,000-byte file throws before any read; a zero maxBytes accepts only empty
    /// files.
    /// </summary>
    private static async Task<byte[]> ReadBoundedAsync(
        string path,
        int maxBytes,
        CancellationToken cancellationToken,
        VaultAccessControl? accessControl = null)
    {
        if (maxBytes < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maxBytes));
        }

        SafeFileHandle handle = VaultNative.CreateFileW(
            path,
            GenericRead,
            FileShareRead,
            IntPtr.Zero,
            OpenExisting,
            FileFlagOverlapped | FileFlagSequentialScan | FileFlagOpenReparsePoint,
            IntPtr.Zero);
        if (handle.IsInvalid)
        {
            int error = Marshal.GetLastWin32Error();
            handle.Dispose();
            throw new IOException("无法打开文件。", new Win32Exception(error));
        }

        using FileStream stream = new(handle, FileAccess.Read, bufferSize: 65536, isAsync: true);

        if (!VaultNative.GetFileInformationByHandle(handle, out VaultNative.BY_HANDLE_FILE_INFORMATION info))
        {
            throw new IOException("无法读取文件属性。", new Win32Exception(Marshal.GetLastWin32Error()));
        }

        if (((FileAttributes)info.FileAttributes & FileAttributes.ReparsePoint) != 0)
        {
            throw new InvalidDataException("文件必须是普通文件，不能是重解析点。");
        }

        if (accessControl is not null && !accessControl.VerifyHandle(handle))
        {
            throw new UnauthorizedAccessException("文件读取期间持久标识已改变。");
        }

        // Measured through the handle, so a file swapped after InspectFile is still bounded; since
        // length is at most maxBytes, the checked cast below cannot overflow.
        long length = stream.Length;
        if (length < 0 || length > maxBytes)
        {
            throw new InvalidDataException("文件超过服务级字节上限。");
        }

        byte[] result = new byte[checked((int)length)];
        await stream.ReadExactlyAsync(result.AsMemory(0, result.Length), cancellationToken).ConfigureAwait(false);

        // One extra read must return nothing and the length must be unchanged, so a file that grew
        // or shrank during the read is rejected rather than returned partially.
        byte[] probe = new byte[1];
        int extra = await stream.ReadAsync(probe.AsMemory(0, probe.Length), cancellationToken).ConfigureAwait(false);
        if (extra != 0 || stream.Length != length)
        {
            throw new InvalidDataException(ResourceStrings.GetString(267));
        }

        return result;
    }

    /// <summary>
    /// A pre-check by path that does not follow links: the handle is opened and closed here, and
    /// only the attributes and size read through it are tested. Size is rebuilt from its two 32-bit
    /// halves, so high 1 and low 0 give 4,294,967,296 bytes, above every limit.
    /// </summary>
    private static void InspectFile(string path, int maxBytes)
    {
        using (SafeFileHandle handle = VaultNative.CreateFileW(
            path,
            GenericRead,
            FileShareRead,
            IntPtr.Zero,
            OpenExisting,
            FileFlagOpenReparsePoint,
            IntPtr.Zero))
        {
            if (handle.IsInvalid)
            {
                throw new IOException(ResourceStrings.GetString(71), new Win32Exception(Marshal.GetLastWin32Error()));
            }

            if (!VaultNative.GetFileInformationByHandle(handle, out VaultNative.BY_HANDLE_FILE_INFORMATION info))
            {
                throw new IOException(ResourceStrings.GetString(72), new Win32Exception(Marshal.GetLastWin32Error()));
            }

            if (((FileAttributes)info.FileAttributes & FileAttributes.ReparsePoint) != 0)
            {
                throw new InvalidDataException("文件必须是普通文件，不能是重解析点。");
            }

            long size = (long)info.FileSizeHigh << 32 | info.FileSizeLow;
            if (size < 0 || size > maxBytes)
            {
                throw new InvalidDataException("文件超过服务级字节上限。");
            }
        }
    }

    /// <summary>
    /// The journal records, one text each, as BatchValidator reads them.
    /// </summary>
    public Task<IReadOnlyList<string>> GetEntriesAsync(CancellationToken cancellationToken)
    {
        return ListJournalAsync(cancellationToken);
    }

    /// <summary>
    /// The original identity is the associated data of a package, so a package only decrypts for
    /// the file it was made from. A copy is returned, since the caller may wipe it.
    /// </summary>
    private static byte[] AssociatedData(byte[] originalIdentity)
    {
        ArgumentNullException.ThrowIfNull(originalIdentity);
        return (byte[])originalIdentity.Clone();
    }

    private static byte[] SerializeDocument<T>(T document)
    {
        // Default System.Text.Json options, the same ones ParseEntryDocument reads with, so
        // property names round-trip as declared.
        return System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(document);
    }

    /// <summary>
    /// Metadata of a committed entry; anything but a complete schema-1 document is rejected.
    /// </summary>
    private static EntryDocument ParseEntryDocument(byte[] bytes)
    {
        EntryDocument? document;
        try
        {
            document = System.Text.Json.JsonSerializer.Deserialize<EntryDocument>(bytes);
        }
        catch (System.Text.Json.JsonException exception)
        {
            // JSON errors become InvalidDataException, so callers handle one exception type for
            // bad vault data.
            throw new InvalidDataException(exception.Message, exception);
        }

        if (document is null
            || document.SchemaVersion != 1
            || document.VaultEntryId is null
            || document.OriginalPath is null
            || document.OriginalIdentity is null
            || document.Protection is null)
        {
            throw new InvalidDataException("Entry metadata is malformed.");
        }

        return document;
    }

    private static PinnedSourceFileLease AsLease(QuarantineManifest manifest)
    {
        // Only leases made by LoadManifestAsync are accepted; any other manifest throws.
        return manifest as PinnedSourceFileLease
            ?? throw new InvalidOperationException(ResourceStrings.GetString(75));
    }

    private static RestoreTarget AsTarget(RestoreOptions options)
    {
        // Only targets made by ParseOptionsAsync are accepted.
        return options as RestoreTarget
            ?? throw new InvalidOperationException(ResourceStrings.GetString(76));
    }

    /// <summary>
    /// Stored as JSON in the payloads directory; EncryptedPayloadBytes is the committed package's
    /// length, 28-byte header included.
    /// </summary>
    private sealed record EntryDocument(
        int SchemaVersion,
        string VaultEntryId,
        DateTimeOffset QuarantinedAtUtc,
        string OriginalPath,
        byte[] OriginalIdentity,
        long EncryptedPayloadBytes,
        string Protection);

    /// <summary>
    /// Holds the pinned source stream; VerifyAsync deletes through its handle, so the lease must
    /// stay open until then.
    /// </summary>
    private sealed class PinnedSourceFileLease : QuarantineManifest, IAsyncDisposable
    {
        private readonly string _originalPath;
        private readonly FileStream _stream;

        public PinnedSourceFileLease(string originalPath, FileStream stream)
        {
            _originalPath = originalPath;
            _stream = stream;
        }

        public SafeFileHandle Handle => _stream.SafeFileHandle;

        public bool IsReparsePoint()
        {
            // Checks by path, not through the handle, so it reflects whatever is at the path when
            // called.
            return (File.GetAttributes(_originalPath) & FileAttributes.ReparsePoint) != 0;
        }

        /// <summary>
        /// Reads the whole source from offset 0 and rewinds afterwards so the lease can be read
        /// again; a source over 32 MiB throws before any allocation.
        /// </summary>
        public async Task<byte[]> ReadAllBoundedAsync(CancellationToken cancellationToken)
        {
            if (_stream.Length > MaxPayloadBytes)
            {
                throw new InvalidDataException("文件超过服务级字节上限。");
            }

            byte[] data = new byte[checked((int)_stream.Length)];
            _stream.Position = 0;
            await _stream.ReadExactlyAsync(data.AsMemory(0, data.Length), cancellationToken).ConfigureAwait(false);
            _stream.Position = 0;
            return data;
        }

        public ValueTask DisposeAsync()
        {
            return _stream.DisposeAsync();
        }
    }

    /// <summary>
    /// Owns the exclusive stream made by ParseOptionsAsync; disposing it closes the restored file.
    /// </summary>
    private sealed class RestoreTarget : RestoreOptions, IAsyncDisposable
    {
        public RestoreTarget(FileStream stream)
        {
            Stream = stream;
        }

        public FileStream Stream { get; }

        public ValueTask DisposeAsync()
        {
            return Stream.DisposeAsync();
        }
    }
}
