namespace Ozeki
{
    /// <summary>
    /// How a connection takes part in messaging: it chats (answers commands), is online (takes
    /// commands), or both sends and takes messages.
    /// </summary>
    public enum OzConnectionMode
    {
        Chat,
        Online,
        ActivePassive
    }
}
