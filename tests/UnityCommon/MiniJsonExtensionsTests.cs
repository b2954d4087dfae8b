/*
 * Checks the JSON extensions. A Hashtable or a Dictionary goes out with toJson and comes back as a
 * Hashtable, with integers read back as doubles (3 returns as 3.0). Text whose root isn't the
 * requested kind, or isn't JSON, gives null.
 */
using System.Collections;
using System.Collections.Generic;
using BELMEVEL;
using Xunit;

namespace UnityCommonTests
{
    public class MiniJsonExtensionsTests
    {
        [Fact]
        public void TablesRoundTripThroughJson()
        {
            Hashtable player = new Hashtable { { "name", "kay" }, { "level", 3 } };
            Hashtable back = player.toJson().hashtableFromJson();
            Assert.Equal("kay", back["name"]);
            Assert.Equal(3.0, back["level"]);

            Dictionary<string, string> settings = new Dictionary<string, string> { { "lang", "en" } };
            Assert.Equal("en", settings.toJson().hashtableFromJson()["lang"]);
            Assert.Equal(new ArrayList { 1.0, "a" }, "[1,\"a\"]".arrayListFromJson());
        }

        [Theory]
        [InlineData("[1,2]", true)]
        [InlineData("{\"a\":1}", false)]
        [InlineData("not json", true)]
        [InlineData("not json", false)]
        public void WrongRootTypeGivesNull(string json, bool asTable)
        {
            // The cast gives both branches of the conditional one type, object.
            Assert.Null(asTable ? (object)json.hashtableFromJson() : json.arrayListFromJson());
        }
    }
}
