/*
 * View model for a modal message box that either shows an alert or asks for confirmation. Callers
 * set it up with Alert or Confirm, show it, and read MessageResult after it closes. OkOrCancel
 * stores the result of the button that was pressed and closes the screen.
 */
using System.Threading.Tasks;
using Caliburn.Micro;

namespace VALNOTEC.Client
{
    public class MessageViewModel : Screen
    {
        /// <summary>
        /// 消息框文字内容
        /// </summary>
        private string text;
        public string Text
        {
            get { return text; }
            set
            {
                if (string.Equals(text, value, System.StringComparison.Ordinal))
                    return;
                text = value;
                NotifyOfPropertyChange(() => Text);
            }
        }

        /// <summary>
        /// 消息类型属性
        /// 默认是提示
        /// </summary>
        private MessageType messageType = MessageType.Alert;
        public MessageType MessageType
        {
            get { return messageType; }
            set
            {
                if (messageType == value)
                    return;
                messageType = value;
                NotifyOfPropertyChange(() => MessageType);
            }
        }

        /// <summary>
        /// 用户确定后返回的结果
        /// </summary>
        private MessageResult messageResult;
        public MessageResult MessageResult
        {
            get { return messageResult; }
            set
            {
                if (messageResult == value)
                    return;
                messageResult = value;
                NotifyOfPropertyChange(() => MessageResult);
            }
        }
        public MessageViewModel()
        {
            DisplayName = string.Empty;
        }
        public void Confirm(string messageBoxText, string caption = "")
        {
            // Alert never sets MessageType, so after Confirm the instance keeps the confirmation
            // type for later Alert calls.
            this.MessageType = MessageType.Confirm;
            DisplayName = caption;
            Text = messageBoxText;
        }

        public void Alert(string messageBoxText, string caption = "")
        {
            // If the caption is left out, the title is empty.
            DisplayName = caption;
            Text = messageBoxText;
        }
        /// <summary>
        /// 确定 或者 取消
        /// </summary>
        /// <returns></returns>
        public async Task OkOrCancel(MessageResult result)
        {
            // The result is stored before closing, so it can be read once the dialog has closed.
            this.MessageResult = result;
            await TryCloseAsync();
        }
    }
}
