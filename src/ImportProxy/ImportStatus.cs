namespace Velletra.Holo.ImportProxy
{
    /// <summary>
    /// The state of one importer run.
    /// </summary>
    public enum ImportStatusEnum
    {
        Ready,
        Initializing,
        Failed,
        Complete,
    }

    /// <summary>
    /// A runner of the external model importer.
    /// </summary>
    public interface IImporterProxy
    {
    }
}
