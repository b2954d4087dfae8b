using Xunit;

namespace UnityCommonTests
{
    [Collection("Engine")]
    public class ClientVersionTests
    {
        [Fact]
        public void ReadsPackageVersionAndBuild()
        {
            // The stand-in player's package info is a new project's: version "1.0", code 1. (The
            // revision comes from the "version" resource, which the game's start ships.)
            Assert.Equal("1.0", ClientVersion.GetClientVersionString());
            Assert.Equal("1", ClientVersion.GetClientBuild());
        }
    }
}
