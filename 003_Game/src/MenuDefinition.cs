using UnityEngine;

/// <summary>
/// Base of menus whose behaviour was first a Lua script. luaReplacement holds the C# functions
/// that took the script's place; it is made when the menu wakes, so subclasses call base.Awake()
/// before using it.
/// </summary>
public class MenuDefinition : MonoBehaviour
{
    public ContextbarFunctions luaReplacement;

    protected virtual void Awake()
    {
        luaReplacement = new ContextbarFunctions();
    }
}
