using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class SelectionContextStatic : ScriptableObject
    {
    }
}
