namespace Tests;

public class StringTableTests
{
    /// <summary>
    /// This build carries no archive resource, so every accessor answers the id's token and
    /// nothing is decoded.
    /// </summary>
    [Fact]
    public void EveryAccessorAnswersTheTokenWhenTheArchiveIsAbsent()
    {
        Assert.Null(typeof(Resources.ResourceStrings).Assembly.GetManifestResourceInfo("s"));
        Assert.Equal("#455", Resources.ResourceStrings.GetString(455));
        Assert.Equal("#0", App.Resources.EncryptedStrings.Lookup(0));
        Assert.Equal("#7306", App.SecureResources.ResourceStrings.GetString(7306));
        Assert.Equal("#61", Resources.Text.ResourceStringTable.GetText(61));
        Assert.Equal("#85", Inventory.Messages.Get(85));
    }
}
