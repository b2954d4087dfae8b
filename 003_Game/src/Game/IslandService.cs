namespace Game
{
    /// <summary>
    /// What an island's grid offers to the objects on it, such as loading the objects of one of
    /// its chunks when the camera moves there.
    /// </summary>
    public interface IslandService
    {
        void LoadWorldEntitiesForGridChunk(GridChunk chunk);
    }
}
