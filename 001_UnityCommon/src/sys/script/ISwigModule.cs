using System;

namespace sys.script
{
    /// <summary>
    /// A set of .NET types and enums that SwigWrapper.RegisterModule exposes to Lua under the
    /// implementing class's name.
    /// </summary>
    public interface ISwigModule
    {
        Type[] RegisteredTypes { get; }

        /// <summary>
        /// Every enum in these namespaces is registered.
        /// </summary>
        string[] RegisteredEnumNamespaces { get; }

        Type[] RegisteredEnums { get; }

        /// <summary>
        /// True passes enum members to Lua as enum values, false as plain numbers.
        /// </summary>
        bool StrongEnums { get; }
    }
}
