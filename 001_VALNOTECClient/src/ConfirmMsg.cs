/*
 * An immutable message carrying a confirmation's text and caption, and the callback that receives
 * the user's answer.
 */
namespace VALNOTEC.Client
{
    /// <summary>
    /// 请外壳窗口弹出确认框，用户的选择（是为true）交给ContinueWith
    /// </summary>
    public class ConfirmMsg : IMessenger
    {
        public ConfirmMsg(string content, string caption, Func<bool, Task> continueWith)
        {
            this.Content = content;
            this.Caption = caption;
            this.ContinueWith = continueWith;
        }

        public string Content { get; }

        public string Caption { get; }

        public Func<bool, Task> ContinueWith { get; }
    }
}
