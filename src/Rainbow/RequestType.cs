namespace Rainbow
{
    /// <summary>
    /// Kind of an app request; the name travels as the request's data.
    /// </summary>
    public enum RequestType
    {
        ASKFOR,
        SEND,
        SENDLIFE
    }
}
