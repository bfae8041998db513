namespace TorlaBex.Library.Interfaces
{
    /// <summary>
    /// Marks the entity classes that carry a row Version.
    /// </summary>
    public interface IVersionTracking
    {
    }
}
