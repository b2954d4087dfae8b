using javax.json;

namespace Game.Shared
{
    /// <summary>
    /// Static data that fills itself from its JSON object in the given data format.
    /// </summary>
    public interface IFromJson
    {
        void fromJson(int dataFormat, JsonObject obj);
    }
}
