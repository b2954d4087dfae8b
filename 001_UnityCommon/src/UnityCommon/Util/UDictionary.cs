using System;

namespace UnityCommon.Util
{
    /// <summary>
    /// A Dictionary that Unity can serialize; subclass it with concrete types to use it as a field.
    /// It is the AdvancedInspector serializable dictionary under this namespace.
    /// </summary>
    [Serializable]
    public class UDictionary<TKey, TValue> : AdvancedInspector.UDictionary<TKey, TValue>
    {
    }
}
