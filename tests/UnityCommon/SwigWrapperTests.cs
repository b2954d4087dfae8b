/*
 * Registers LuaProbe with SwigWrapper and runs Lua that calls a Lua helper, builds a Widget, reads
 * an enum value and passes both to Take. Take records them in static fields so the test can read
 * them after the script returns.
 */
using System;
using SharpLua;
using sys.script;
using Xunit;

namespace UnityCommonTests
{
    /// <summary>
    /// A Lua module with one constructible type, one enum and a static method scripts call.
    /// </summary>
    public class LuaProbe : ISwigModule
    {
        public enum Mood { Calm = 1, Loud = 2 }

        public class Widget
        {
            public int Size;

            public Widget(int size)
            {
                Size = size;
            }
        }

        /// <summary>
        /// Static, so the values remain after the script has finished and are shared by every run
        /// in the process.
        /// </summary>
        public static int lastSize;
        public static Mood lastMood;

        public static void Take(Widget widget, Mood mood)
        {
            lastSize = widget.Size;
            lastMood = mood;
        }

        public Type[] RegisteredTypes { get { return new[] { typeof(Widget) }; } }
        public string[] RegisteredEnumNamespaces { get { return new string[0]; } }
        public Type[] RegisteredEnums { get { return new[] { typeof(Mood) }; } }
        public bool StrongEnums { get { return true; } }
    }

    public class SwigWrapperTests
    {
        [Fact]
        public void LuaBuildsRegisteredTypesAndCallsTheModule()
        {
            SwigWrapper.RegisterModule<LuaProbe>();
            // The script computes twice(4) = 8 and passes it to Widget, so lastSize must be 8. The
            // enum value is reached under the name LuaProbe_Loud.
            SwigWrapper.RegisterLuaFunc("LuaProbe", "twice", "function(x) return x * 2 end");

            LuaRuntime.Run("LuaProbe.Take(LuaProbe.Widget(LuaProbe.twice(4)), LuaProbe.LuaProbe_Loud)");

            Assert.Equal(8, LuaProbe.lastSize);
            Assert.Equal(LuaProbe.Mood.Loud, LuaProbe.lastMood);
        }
    }
}
