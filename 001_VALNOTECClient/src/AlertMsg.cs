namespace VALNOTEC.Client
{
    /// <summary>
    /// Message asking the shell to show an alert box.
    /// </summary>
    public class AlertMsg : IMessenger
    {
        public AlertMsg(string content, string caption)
        {
            Content = content;
            Caption = caption;
        }

        public string Content { get; }

        public string Caption { get; }
    }
}
