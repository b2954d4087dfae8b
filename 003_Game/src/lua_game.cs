/*
 * Script module that exposes UI types to Lua, plus a print helper and GetComponent lookup by type
 * name. The lookup builds a generic GetComponent method for each name through reflection and
 * caches it in a static dictionary.
 */
using U = UnityEngine;
using UnityEngine.Assertions;
using S = System;
using System.Collections.Generic;
using Game;
using Game.Shared;
using Game.Shared.Command;

[SharpLua.LuaFunction()]
[SharpLua.LuaModule()]
public class lua_game : sys.script.ISwigModule
{
	/// <summary>
	/// Builds a new array on each read.
	/// </summary>
	public System.Type[] RegisteredTypes
	{
		get
		{
			return new S.Type[] { 
				typeof(UIManager), 
				typeof(ContextBarScript), 
				typeof(Context),
				typeof(ContextBarButtonScript),
				typeof(ContextButton),
				typeof(UIGameEntity),
				typeof(U.Screen),
				typeof(UIRoot)
			};
		}
	}

	public string[] RegisteredEnumNamespaces
	{
		get { return new string[]{}; }
	}

	public S.Type[] RegisteredEnums
	{
		get { return new S.Type[]{}; }
	}

	public bool StrongEnums
	{
		get { return true; }
	}

	public static void Print(string text)
	{
		U.SOLVEDEXDebug.Log( text );
	}

	/// <summary>
	/// Empty argument list passed to the parameterless generic GetComponent.
	/// </summary>
	private static object[]	GetComponentParameters = new object[0];
	public static Dictionary< string, S.Reflection.MethodInfo > ComponentTypes =
		new Dictionary<string,S.Reflection.MethodInfo>();

	/// <summary>
	/// On a cache miss, finds the generic GetComponent on GameObject and the first type in the
	/// executing assembly whose simple name equals name. Types outside that assembly are not found.
	/// A failed lookup returns null and caches nothing, so each later call repeats the search.
	/// </summary>
	private static U.Component GetComponent( U.GameObject go, string name )
	{
		S.Reflection.MethodInfo method ;
		if( ComponentTypes.TryGetValue( name, out method ) == false )
		{
			S.Reflection.MethodInfo baseMethod = null;
			foreach (var m in typeof(U.GameObject).GetMethods(S.Reflection.BindingFlags.Public | S.Reflection.BindingFlags.Instance))
			{
				if (m.Name.CompareTo("GetComponent") == 0 && m.IsGenericMethod)
				{
					baseMethod = m; break;
				}
			}

			S.Type t = null;
			foreach (var type in S.Reflection.Assembly.GetExecutingAssembly().GetTypes())
			{
				if ( type.Name.CompareTo(name) == 0 ) { t = type; break; }
			}

			if (baseMethod != null && t != null)
			{
				method = baseMethod.MakeGenericMethod(new S.Type[] {t});
				ComponentTypes.Add(name, method);
			}
			else
			{
				return null;
			}
		}
		return method.Invoke( go, GetComponentParameters ) as U.Component;
	}

	/// <summary>
	/// Accepts a GameObject, or a Component whose GameObject is used; any other object gives null.
	/// </summary>
	public static U.Component GetComponent( U.Object o, string name )
	{
		if ( o is U.GameObject ) return GetComponent( o as U.GameObject, name );
		else if ( o is U.Component ) return GetComponent( (o as U.Component).gameObject, name );
		return null;
	}

}
