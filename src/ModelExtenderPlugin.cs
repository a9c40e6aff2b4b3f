namespace ModelExtenderPlugin
{
    /// <summary>
    /// How a model answers a job status or device error; the names are the Response values of
    /// ELBETO.xml.
    /// </summary>
    public enum ResponseType
    {
        Success,
        Error,
        Warning,
        Inform,
        UserPrompt
    }
}
