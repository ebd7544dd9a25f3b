/*
 * Holds a product, version, rid, release channel and signed flag as one immutable value. The
 * static constructor builds a single shared Default from Messages entries 0 to 3 with isSigned
 * false. Only private constructors appear here, so callers of this code get an instance through
 * Default or Clone. Equality, hashing and ToString compare and print the fields one by one in a
 * fixed order.
 */
namespace Inventory;

using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;

public sealed partial class ReleaseInfo : IEquatable<ReleaseInfo>
{
    /// <summary>
    /// Assigned once in the static constructor, so Default returns the same reference on every
    /// call.
    /// </summary>
    private static readonly ReleaseInfo defaultInfo;
    private Type EqualityContract => typeof(ReleaseInfo);
    private readonly string product;
    private readonly string version;
    private readonly string rid;
    private readonly string releaseChannel;
    private readonly bool isSigned;

    public static ReleaseInfo Default => defaultInfo;

    public string Product => product;
    public string Version => version;
    public string Rid => rid;
    public string ReleaseChannel => releaseChannel;
    public bool IsSigned => isSigned;

    /// <summary>
    /// Text is the Messages.Get(5) text, then the Messages.Get(6) text, the members, a space and a
    /// closing brace; for Default, IsSigned prints as False.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(Messages.Get(5));
        builder.Append(Messages.Get(6));
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append(Messages.Get(7));
        builder.Append(Product);
        builder.Append(Messages.Get(8));
        builder.Append(Version);
        builder.Append(Messages.Get(9));
        builder.Append(Rid);
        builder.Append(Messages.Get(10));
        builder.Append(ReleaseChannel);
        builder.Append(Messages.Get(11));
        builder.Append(IsSigned.ToString());
        return true;
    }

    public static bool operator !=(ReleaseInfo? left, ReleaseInfo? right)
    {
        return !(left == right);
    }

    public static bool operator ==(ReleaseInfo? left, ReleaseInfo? right)
    {
        if (ReferenceEquals(left, right))
        {
            return true;
        }

        if (left is null)
        {
            return false;
        }

        return left.Equals(right);
    }

    public override int GetHashCode()
    {
        // EqualityComparer<string> hashes a null string to 0 instead of throwing, and the fields
        // are mixed in the order Equals compares them.
        return ((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(product)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(version)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(rid)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(releaseChannel)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(isSigned);
    }

    public override bool Equals(object? other)
    {
        return Equals(other as ReleaseInfo);
    }

    public bool Equals(ReleaseInfo? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other is null)
        {
            return false;
        }

        return EqualityContract == other.EqualityContract
            && EqualityComparer<string>.Default.Equals(product, other.product)
            && EqualityComparer<string>.Default.Equals(version, other.version)
            && EqualityComparer<string>.Default.Equals(rid, other.rid)
            && EqualityComparer<string>.Default.Equals(releaseChannel, other.releaseChannel)
            && EqualityComparer<bool>.Default.Equals(isSigned, other.isSigned);
    }

    /// <summary>
    /// A clone of Default equals Default by value but is a different reference, so == is true while
    /// ReferenceEquals is false.
    /// </summary>
    public ReleaseInfo Clone() => new ReleaseInfo(this);

    /// <summary>
    /// Stores its arguments without any checks; the static constructor calls it.
    /// </summary>
    private ReleaseInfo(string product, string version, string rid, string releaseChannel, bool isSigned)
    {
        this.product = product;
        this.version = version;
        this.rid = rid;
        this.releaseChannel = releaseChannel;
        this.isSigned = isSigned;
    }

    private ReleaseInfo(ReleaseInfo original)
    {
        product = original.product;
        version = original.version;
        rid = original.rid;
        releaseChannel = original.releaseChannel;
        isSigned = original.isSigned;
    }

    /// <summary>
    /// Runs once before the type is first used, so Messages.Get must work at that point; if it
    /// throws, the runtime reports TypeInitializationException and the type cannot be used after
    /// that.
    /// </summary>
    static ReleaseInfo()
    {
        defaultInfo = new ReleaseInfo(Messages.Get(0), Messages.Get(1), Messages.Get(2), Messages.Get(3), false);
    }
}
