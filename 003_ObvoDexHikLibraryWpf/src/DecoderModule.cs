namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// Resolved as one shared instance; the constructor takes no services.
    /// </summary>
    public class DecoderModule : IDecoderModule

    {
        public DecoderModule()
        {
        }
    }
}
