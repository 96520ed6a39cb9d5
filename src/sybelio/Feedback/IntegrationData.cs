namespace sybelio.Feedback
{
    /// <summary>
    /// The integration the user picked for the report, with the version and renderer entered for it.
    /// </summary>
    internal class IntegrationData
    {
        public IntegrationInfo Integration { get; set; }
        public string Version { get; set; }
        public string Renderer { get; set; }
    }
}
