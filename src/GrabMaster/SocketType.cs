namespace GrabMaster
{
    /// <summary>
    /// Kinds of socket; an item snaps only into a socket whose acceptedSocketType is its type.
    /// </summary>
    public enum SocketType
    {
        Default,
        Cube,
        Sphere
    }
}
