// Stands in for SharpLua's LuaModuleAttribute and LuaFunctionAttribute, markers on classes whose
// members are exposed to Lua scripts.
using System;

namespace SharpLua
{
    public class LuaModuleAttribute : Attribute
    {
    }

    public class LuaFunctionAttribute : Attribute
    {
    }
}
