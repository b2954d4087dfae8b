// Stands in for SharpLua's LuaRuntime, the Lua host the project's scripting layer
// (sys.script.SwigWrapper) talks to. The Lua work itself is done by MoonSharp, a managed Lua
// interpreter served by NuGet.
using System;
using System.Reflection;
using MoonSharp.Interpreter;

namespace SharpLua
{
    public static class LuaRuntime
    {
        private static Lua lua;

        public static Lua GetLua()
        {
            if (lua == null)
            {
                lua = new Lua();
            }
            return lua;
        }

        /// <summary>
        /// Runs a chunk of Lua source in the shared state.
        /// </summary>
        public static void Run(string code)
        {
            GetLua().Script.DoString(code);
        }

        public static void SetVariable(string name, object value)
        {
            GetLua()[name] = value;
        }

        /// <summary>
        /// Makes a global table named after the type that holds each of its public static methods
        /// as a Lua function.
        /// </summary>
        public static void RegisterModule(Type type)
        {
            Script script = GetLua().Script;
            Table module = new Table(script);
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (method.IsGenericMethodDefinition || method.IsSpecialName)
                {
                    continue;
                }
                module[method.Name] = CallbackFunction.FromMethodInfo(script, method);
            }
            script.Globals[type.Name] = module;
        }
    }
}
