/*
 * Holds the checked state and content of a toggleable tool button for binding. DefaultContent is
 * the current content: when checked it becomes the checked content, or ExtValue if one was
 * supplied, and when unchecked it returns to the unchecked content, which also clears ExtValue.
 * Every setter raises a change notification only when the value actually changes, and strings are
 * compared ordinally.
 */
using System;
using System.ComponentModel;

namespace VALNOTEC.Client.Models
{
    public class ToggleButtonRack : Caliburn.Micro.PropertyChangedBase, ICheckable
    {
        private bool isChecked;
        private string defaultContent;
        private string checkedContent;
        private string unCheckedContent;
        private string extValue;
        private ToolButtonType toolButtonType;

        public bool IsChecked
        {
            get { return this.isChecked; }
            set
            {
                if (this.isChecked == value)
                {
                    return;
                }

                this.isChecked = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }
        public string DefaultContent
        {
            get { return this.defaultContent; }
            set
            {
                if (string.Equals(this.defaultContent, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.defaultContent = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DefaultContent)));
            }
        }
        /// <summary>
        /// CheckedContent and UnCheckedContent are private: only the constructors set them, and
        /// only SetDefaultContent reads them.
        /// </summary>
        private string CheckedContent
        {
            get { return this.checkedContent; }
            set
            {
                if (string.Equals(this.checkedContent, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.checkedContent = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CheckedContent)));
            }
        }
        private string UnCheckedContent
        {
            get { return this.unCheckedContent; }
            set
            {
                if (string.Equals(this.unCheckedContent, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.unCheckedContent = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UnCheckedContent)));
            }
        }
        public string ExtValue
        {
            get { return this.extValue; }
            set
            {
                if (string.Equals(this.extValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.extValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExtValue)));
            }
        }

        public ToolButtonType ToolButtonType
        {
            get { return this.toolButtonType; }
            set
            {
                if (this.toolButtonType == value)
                {
                    return;
                }

                this.toolButtonType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ToolButtonType)));
            }
        }

        /// <summary>
        /// Leaves every content null and ToolButtonType at its default value.
        /// </summary>
        public ToggleButtonRack() { }

        public ToggleButtonRack(ToolButtonType toolButtonType, string defaultContent)
        {
            // With one content string, the button shows the same text whether it is checked or
            // not.
            DefaultContent = CheckedContent = UnCheckedContent = defaultContent;
            ExtValue = "";
            IsChecked = false;
            this.ToolButtonType = toolButtonType;
        }
        public ToggleButtonRack(ToolButtonType toolButtonType, string defaultContent, string checkedContent)
        {
            // Unchecked shows defaultContent and checked shows checkedContent, so ("Start",
            // "Stop") gives "Stop" after the first toggle and "Start" after the second.
            DefaultContent = UnCheckedContent = defaultContent;
            CheckedContent = checkedContent;
            ExtValue = "";
            IsChecked = false;
            this.ToolButtonType = toolButtonType;
        }
        /// <summary>
        /// Flips the checked state and then refreshes DefaultContent to match it.
        /// </summary>
        public void SetCheckedStatus()
        {
            this.IsChecked = !this.IsChecked;
            SetDefaultContent();
        }

        public void SetCheckedStatus(bool status)
        {
            this.IsChecked = status;
            SetDefaultContent();
        }

        private void SetDefaultContent()
        {
            if (this.IsChecked)
            {
                // A non-empty ExtValue wins over the checked content, so ExtValue "3" with checked
                // content "Stop" shows "3".
                this.DefaultContent = string.IsNullOrEmpty(ExtValue) ? CheckedContent : ExtValue;
            }
            else
            {
                this.DefaultContent = UnCheckedContent;
                // Clearing ExtValue means a later check falls back to CheckedContent unless a new
                // value is supplied first.
                this.ExtValue = "";
            }
        }

        /// <summary>
        /// Sets ExtValue and shows it at once without changing IsChecked; a later switch to checked
        /// keeps showing it, and a switch to unchecked discards it.
        /// </summary>
        public void SetCheckedStatus(string extValue)
        {
            this.ExtValue = extValue;
            this.DefaultContent = extValue;
        }
    }
}
