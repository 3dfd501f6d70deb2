namespace DraraRel.Configuration.Interfaces
{
    /// <summary>
    /// Marks the option classes that are bound from the shared settings sources.
    /// </summary>
    public interface ISellalixCommonOption
    {
    }
}
