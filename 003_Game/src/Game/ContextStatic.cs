using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class ContextStatic : ScriptableObject
    {
    }
}
