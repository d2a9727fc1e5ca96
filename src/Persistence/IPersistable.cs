namespace Telmetra.StarDynasties.Engine.Persistence
{
    /// <summary>
    /// Marks a type whose objects the Serializer writes and the Deserializer reads back.
    /// </summary>
    public interface IPersistable
    {
    }
}
