namespace TorlaBex.Library.Interfaces
{
    /// <summary>
    /// Marks the entity classes that have an identity key.
    /// </summary>
    public interface IpcIdentity
    {
    }
}
