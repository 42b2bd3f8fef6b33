namespace VALNOTEC.Client
{
    /// <summary>
    /// Message carrying a short notice to show to the user.
    /// </summary>
    public class ToastMsg : IMessenger
    {
        public ToastMsg(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
