/*
 * Stores per-key bool, string, int and float settings in a ScriptableObject asset and looks them
 * up with typed defaults. UserSettings and GlobalSettings load the assets named
 * ProjectUserSettings and ProjectGlobalSettings from Resources on every access. The typed
 * getSetting and setSetting overloads read and write the dictionary that matches the value's type.
 */
using AdvancedInspector;
using UnityEngine;

public class ProjectSettings : ScriptableObject
{
	/// <summary>
	/// Concrete subclasses give Unity a non-generic serializable type for each dictionary field.
	/// </summary>
	[System.Serializable]
	public class BoolDictionary : UDictionary<string,bool>
	{

	}

	[System.Serializable]
	public class StringDictionary : UDictionary<string,string>
	{

	}

	[System.Serializable]
	public class IntDictionary : UDictionary<string,int>
	{
		
	}

	[System.Serializable]
	public class FloatDictionary : UDictionary<string,float>
	{
		
	}

	protected static ProjectSettings instance_ = null;

	public BoolDictionary boolValues = new BoolDictionary();
	public StringDictionary stringValues = new StringDictionary();
	public IntDictionary intValues = new IntDictionary();
	public FloatDictionary floatValues = new FloatDictionary();

    /// <summary>
    /// Resources.Load returns null when no asset of that name and type exists in a Resources
    /// folder, and that null is passed straight back.
    /// </summary>
    protected static ProjectSettings GetInstance(string name)
    {
        ProjectSettings instance = Resources.Load<ProjectSettings>(name);
        return instance;
    }

    public static ProjectSettings UserSettings
    {
        get
        {
            return GetInstance("ProjectUserSettings");
        }
    }

    public static ProjectSettings GlobalSettings
    {
        get
        {
			return GetInstance( "ProjectGlobalSettings" );
		}
    }

	/// <summary>
	/// The overload is picked by the default's type, e.g. getSetting(k, 0) reads intValues and
	/// getSetting(k, 0f) reads floatValues; a call with only the key matches all four overloads and
	/// does not compile.
	/// </summary>
	public bool getSetting( string key, bool defaultValue = false )
	{
		bool result;
		if( !boolValues.TryGetValue( key, out result ) )
		{
			result = defaultValue;
		}
		return result;
	}
	
	public string getSetting( string key, string defaultValue = "" )
	{
		string result;
		if( !stringValues.TryGetValue( key, out result ) )
		{
			result = defaultValue;
		}
		return result;
	}
	
	public int getSetting( string key, int defaultValue = 0 )
	{
		int result;
		if( !intValues.TryGetValue( key, out result ) )
		{
			result = defaultValue;
		}
		return result;
	}

	public float getSetting( string key, float defaultValue = 0 )
	{
		float result;
		if( !floatValues.TryGetValue( key, out result ) )
		{
			result = defaultValue;
		}
		return result;
	}

	/// <summary>
	/// An existing equal value is left untouched; otherwise the indexer adds the key or overwrites
	/// it.
	/// </summary>
	public void setSetting( string key, bool value )
	{
		if( boolValues.ContainsKey( key ) )
		{
			if( boolValues[key] == value )
			{
				return;
			}
		}
		boolValues[key] = value;
	}

	public void setSetting( string key, string value )
	{
		if( stringValues.ContainsKey( key ) )
		{
			if( stringValues[key] == value )
			{
				return;
			}
		}
		stringValues[key] = value;
	}

	public void setSetting( string key, int value )
	{
		if( intValues.ContainsKey( key ) )
		{
			if( intValues[key] == value )
			{
				return;
			}
		}
		intValues[key] = value;
	}

	/// <summary>
	/// Floats are compared for exact equality, so any tiny difference in the stored value counts as
	/// a change and is written.
	/// </summary>
	public void setSetting( string key, float value )
	{
		if( floatValues.ContainsKey( key ) )
		{
			if( floatValues[key] == value )
			{
				return;
			}
		}
		floatValues[key] = value;
	}
}
