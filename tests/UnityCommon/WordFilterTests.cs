/*
 * Tests WordFilter, which reads regular-expression-style patterns, one per line, from wordsFile in
 * Start. Matching ignores case and finds a pattern anywhere in the string. A null string never
 * counts as bad. A GameObject's Start runs only on the next engine frame, so each test calls
 * Engine.RunFrame before expecting matches.
 */
using UnityCommon;
using UnityEngine;
using Xunit;

namespace UnityCommonTests
{
    [Collection("Engine")]
    public class WordFilterTests
    {
        [Fact]
        public void MatchesPatternsOnceStarted()
        {
            GameObject go = new GameObject("words");
            WordFilter filter = go.AddComponent<WordFilter>();
            filter.wordsFile = new TextAsset("darn\nh[e3]ck");

            // Start reads the words on the next frame; until then every string passes.
            Assert.False(filter.IsBadString("darn"));
            Engine.RunFrame();

            Assert.True(filter.IsBadString("Oh DARN it"));
            Assert.True(filter.IsBadString("what the h3ck"));
            Assert.False(filter.IsBadString("hello"));
            Assert.False(filter.IsBadString(null));
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void BlankLinesInTheWordsFileMatchNothing()
        {
            GameObject go = new GameObject("words");
            WordFilter filter = go.AddComponent<WordFilter>();
            // The blank middle line and the trailing newline give empty lines, and "hello" must
            // still pass.
            filter.wordsFile = new TextAsset("darn\n\nh[e3]ck\n");
            Engine.RunFrame();

            Assert.True(filter.IsBadString("darn"));
            Assert.False(filter.IsBadString("hello"));
            Object.DestroyImmediate(go);
        }
    }
}
