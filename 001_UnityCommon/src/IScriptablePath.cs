/// <summary>
/// Marks a ScriptableObject that is kept as a single asset and reached through
/// SingletonScriptableObjectWithPath.
/// </summary>
public interface IScriptablePath
{
}
