// Stands in for SharpLua's LuaModuleAttribute and LuaFunctionAttribute, markers on classes whose
// members are exposed to Lua scripts.
using System;

namespace SharpLua
{
    [AttributeUsage(AttributeTargets.Class)]
    public class LuaModuleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class LuaFunctionAttribute : Attribute
    {
    }
}
