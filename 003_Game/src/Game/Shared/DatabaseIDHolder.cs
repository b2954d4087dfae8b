namespace Game.Shared
{
    /// <summary>
    /// Anything stored in the static data under a database ID; lookups such as
    /// GameStaticStateBase.findInList and DbRef compare or cache by this ID.
    /// </summary>
    public interface DatabaseIDHolder
    {
        int getDatabaseID();
    }
}
