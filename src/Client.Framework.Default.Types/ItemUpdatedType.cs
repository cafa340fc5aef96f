/*
 * Names the one kind of change that an ItemUpdatedEventArgs reports for its items.
 */
namespace PELDEBEX.Client.Framework.Default.Types
{
    public enum ItemUpdatedType
    {
        FileDownloaded,
        Read,
        Known
    }
}
