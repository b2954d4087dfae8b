using Xunit;

namespace UnityCommonTests
{
    [Collection("Engine")]
    public class ClientVersionTests
    {
        [Fact]
        public void ReadsPackageVersionAndRevision()
        {
            // The stand-in player's package info is a new project's: version "1.0", code 1. The
            // "version" asset is a blank one, so its revision is 0.
            Assert.Equal("1.0", ClientVersion.GetClientVersionString());
            Assert.Equal("1", ClientVersion.GetClientBuild());
            Assert.Equal(0, ClientVersion.Revision);
        }
    }
}
