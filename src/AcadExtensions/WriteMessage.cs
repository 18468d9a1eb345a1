namespace obvaRex
{
    /// <summary>
    /// Writes a message, formatted as <see cref="string.Format(string, object[])"/> does: the shape of the editor's WriteMessage.
    /// </summary>
    /// <param name="message">the message, with its format items</param>
    /// <param name="parameter">the values of the format items</param>
    public delegate void WriteMessage(string message, params object[] parameter);
}
