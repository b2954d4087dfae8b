namespace Game.Shared
{
    /// <summary>
    /// Something the player holds a number of; Collect quest goals compare this count with their
    /// target.
    /// </summary>
    public interface ICountable
    {
        long getCount();
    }
}
