namespace PELDEBEX.ServerCluster.Object
{
    public enum ItemType
    {
        Mail,
        IM,
        Talk
    }

    public enum ItemDirection
    {
        None
    }

    public enum EntityLevel
    {
        None
    }

    /// <summary>
    /// An entity that a query is made for; QueryParam compares it by reference.
    /// </summary>
    public class Entity
    {
    }
}
