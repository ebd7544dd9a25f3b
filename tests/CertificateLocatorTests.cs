using App.Controls;

namespace SyviRio.Free.Tests;

public class CertificateLocatorTests
{
    [Fact]
    public void OverlayAfterTheLastSectionIsLocated()
    {
        string path = PeFiles.Write(new byte[100]);
        Assert.True(CertificateLocator.TryGetCertificateRange(path, out FileSegment overlay));
        Assert.Equal(new FileSegment(PeFiles.SectionEnd, 100), overlay);

        Assert.False(CertificateLocator.TryGetCertificateRange(PeFiles.Write(Array.Empty<byte>()), out _));
    }
}
