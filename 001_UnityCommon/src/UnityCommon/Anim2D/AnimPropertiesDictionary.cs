namespace UnityCommon.Anim2D
{
    using System;
    using UnityCommon.Util;

    /// <summary>
    /// Free-form string properties exported with an animation, such as "BPM".
    /// </summary>
    [Serializable]
    public class AnimPropertiesDictionary : UDictionary<string, string>
    {
    }
}
