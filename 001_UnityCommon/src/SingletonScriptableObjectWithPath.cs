/*
 * Holds one static instance per closed type T, which stays null until something assigns Instance.
 */
using UnityEngine;

public class SingletonScriptableObjectWithPath<T> : ScriptableObject
	where T : ScriptableObject, IScriptablePath
{
	protected static T instance_ = null;

	public static T Instance
	{
		get
		{
			return instance_;
		}
		set { instance_ = value; }
	}
}
