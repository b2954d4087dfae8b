using UnityEngine;

/// <summary>
/// Base of menus whose behaviour was first a Lua script. luaReplacement holds the C# functions
/// that took the script's place; it is made with the menu, so other objects' Awake may already
/// call into the menu. Subclasses call base.Awake().
/// </summary>
public class MenuDefinition : MonoBehaviour
{
    public ContextbarFunctions luaReplacement = new ContextbarFunctions();

    protected virtual void Awake()
    {
    }
}
