/*
 * Backs a three-choice dialog: each action stores true, false or null in SelectedOverwriteMode,
 * then asks Caliburn.Micro to close the screen with the matching dialog result, so the caller can
 * read the choice from either.
 */
using System.ComponentModel;
using Caliburn.Micro;

namespace VALNOTEC.Client.Views
{
    public class ConfirmPatientcaseSyncViewModel : Screen
    {
        private string _message;
        private bool? _selectedOverwriteMode;

        public string Message
        {
            get { return _message; }
            set
            {
                // Ordinal comparison skips the change notification when the text is unchanged, so
                // bound views are not refreshed for nothing.
                if (string.Equals(_message, value, System.StringComparison.Ordinal))
                    return;

                _message = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Message)));
            }
        }

        public bool? SelectedOverwriteMode
        {
            get { return _selectedOverwriteMode; }
            private set
            {
                if (Equals(SelectedOverwriteMode, value))
                    return;

                _selectedOverwriteMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedOverwriteMode)));
            }
        }

        public void OverwriteLocal()
        {
            SelectedOverwriteMode = true;
            // The mode is set before closing so that it already holds the choice when the caller
            // reads it after the dialog ends.
            TryCloseAsync(true);
        }

        public void OverwriteRemote()
        {
            SelectedOverwriteMode = false;
            TryCloseAsync(false);
        }

        public void Cancel()
        {
            SelectedOverwriteMode = null;
            // With no argument the dialog result stays null, matching the cleared mode.
            TryCloseAsync();
        }
    }
}
