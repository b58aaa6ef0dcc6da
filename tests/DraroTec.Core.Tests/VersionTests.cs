using CytaTro.UpdateHandling;
using Xunit;

namespace DraroTec.Core.Tests
{
    public class VersionTests
    {
        private static VelneVia Version(int major, int minor, int build, int minorRevision = 0)
        {
            return new VelneVia { Major = major, Minor = minor, Build = build, MinorRevision = minorRevision };
        }

        [Fact]
        public void VersionsAreShownAndComparedAsReleasesAndBetas()
        {
            Assert.Equal("25.1.3", VelneVia.GetVersionDisplayString(Version(25, 1, 3)));
            Assert.Equal("26.3 Beta 5", VelneVia.GetVersionDisplayString(Version(26, 3, 5)));
            Assert.Equal("26.3 Stable", VelneVia.GetVersionDisplayString(Version(26, 3, 1000)));
            Assert.Equal("26.3.2 Stable", VelneVia.GetVersionDisplayString(Version(26, 3, 1002)));

            Assert.True(VelneVia.IsBetaVersionNewer(Version(26, 3, 1002), Version(26, 4, 1)));
            Assert.False(VelneVia.IsBetaVersionNewer(Version(26, 3, 1002), Version(26, 3, 5)));
            Assert.False(VelneVia.IsBetaVersionNewer(null, Version(26, 4, 1)));

            Assert.Equal("http://host/dradavik_26.3.zip", VelneVia.GetZipDownloadUrl("http://host/DradaVikInstaller_26.3.msi"));
            Assert.Equal("2603100207", VelneVia.GetAvailableVersionString(Version(26, 3, 1002, 7)));
            Assert.Equal(2603100207L, VelneVia.GetFullAvailableVersion("2603100207"));
        }

        [Fact]
        public void BetaBuildsFollowTheBuildNumberRulesBeforeAndFrom26()
        {
            Assert.True(VelneVia.IsBetaBuild(Version(25, 1, 4123)));
            Assert.False(VelneVia.IsBetaBuild(Version(25, 1, 5123)));
            Assert.True(VelneVia.IsBetaBuild(Version(26, 1, 999)));
            Assert.False(VelneVia.IsBetaBuild(Version(26, 1, 1000)));
            Assert.False(VelneVia.IsBetaBuild(Version(26, 1, 0)));
        }
    }
}
