/*
 * Caliburn.Micro screen for a dialog that asks for one line of text. The view binds Text and
 * OkText, and Submit closes the screen with a true result only when the SubmitContinue check
 * passes. By default the check only requires non-blank text, and callers may replace it with their
 * own asynchronous check before the dialog is shown.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace VALNOTEC.Client
{
    public class EntryViewModel : Screen
    {
        private string text;
        private string okText = "确定(_S)";
        private Func<Task<bool>> submitContinue;

        public EntryViewModel()
        {
            // Default rule: null or whitespace-only text fails, e.g. "  " gives false.
            this.SubmitContinue = () => Task.FromResult(!string.IsNullOrWhiteSpace(this.Text));
        }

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

        public string OkText
        {
            get { return okText; }
            set
            {
                if (string.Equals(okText, value, System.StringComparison.Ordinal))
                    return;
                okText = value;
                NotifyOfPropertyChange(() => OkText);
            }
        }

        public Func<Task<bool>> SubmitContinue
        {
            get { return submitContinue; }
            set
            {
                if (Equals(SubmitContinue, value))
                    return;
                submitContinue = value;
                NotifyOfPropertyChange(() => SubmitContinue);
            }
        }

        public async Task Submit()
        {
            // A false result leaves the dialog open with its text kept.
            if (await this.SubmitContinue())
            {
                await this.TryCloseAsync(true);
            }
        }
    }
}
