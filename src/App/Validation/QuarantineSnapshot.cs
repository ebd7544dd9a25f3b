namespace App.Validation;

/// <summary>
/// A committed vault entry read back for restore: its original path and identity, and the
/// encrypted package (nonce, tag, ciphertext).
/// </summary>
public sealed record QuarantineSnapshot(string OriginalPath, byte[] OriginalIdentity, byte[] Payload);
