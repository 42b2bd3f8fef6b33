/*
 * Extends Caliburn.Micro's window manager with helpers for user prompts and for the Windows file
 * and folder dialogs. Message prompts come from one of two places: a MessageViewModel resolved
 * from the injected Autofac lifetime scope and shown as a dialog, or the standard WPF message box
 * run on the UI thread. The dialog helpers return the user's choice directly, and a null, empty or
 * false result means the user cancelled. The folder picker keeps the last chosen folder in a
 * static field, so every instance reopens at that folder.
 */
using Autofac;
using VALNOTEC.Client;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Effects;

namespace Caliburn.Micro
{
    public class WindowAccessor : WindowManager,ISingleInstanceModule
    {
        /// <summary>
        /// The async prompts log their errors here instead of throwing them.
        /// </summary>
        protected static readonly ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Scope from which each prompt's message view model is resolved.
        /// </summary>
        readonly ILifetimeScope lifetimeScope;

        public WindowAccessor(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;
        }
        
        public void Toast(string message)
        {
            // WPF windows must be created on the UI thread, and callers may be on another thread.
            Execute.OnUIThread(() =>
            {
                MessageWindow.Show(message);
            });
        }

        public async Task AlertAsync(string messageBoxText, string caption = "", MessageBoxImage image = MessageBoxImage.None)
        {
            try
            {
                // If no MessageViewModel can be resolved, nothing is shown. Exceptions are logged
                // and swallowed, so callers see no error.
                if (lifetimeScope.TryResolve(out MessageViewModel messageWindow))
                {
                    messageWindow.Alert(messageBoxText, caption);
                    await ShowDialogAsync(messageWindow);
                }
            }catch(Exception e)
            {
                logger.Error(e);
            }
        }

        public async Task<bool> ConfirmAsync(string messageBoxText, string caption = "", MessageBoxImage image = MessageBoxImage.None, Window ownerWindow = null)
        {
            try
            {
                if (lifetimeScope.TryResolve(out MessageViewModel messageWindow))
                {
                    messageWindow.Confirm(messageBoxText, caption);
                    await ShowDialogAsync(messageWindow);
                    // Only an OK result counts as confirmed. Any other result gives false, and so
                    // do a failed resolve and an exception.
                    return messageWindow.MessageResult == VALNOTEC.Client.MessageResult.OK;
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            return false;
        }
        /// <summary>
        /// Stays null until a folder has been picked once; after that, the folder dialog starts
        /// there.
        /// </summary>
        static string lastBrowsedFolder = null;

        public Task<Nullable<bool>> ConfirmAsync(string messageBoxText, string caption, MessageBoxButton buttons, MessageBoxImage image = MessageBoxImage.None, Window ownerWindow = null)
        {
            // The lambda assigns this value and it is read after OnUIThread returns. Yes or OK
            // gives true, No gives false, and Cancel or a closed box gives null.
            Nullable<bool> result = null;
            Execute.OnUIThread(() =>
            {
                var mbResult = ownerWindow == null ? System.Windows.MessageBox.Show(messageBoxText, caption, buttons, image) : System.Windows.MessageBox.Show(ownerWindow, messageBoxText, caption, buttons, image);
                switch (mbResult)
                {
                    case MessageBoxResult.OK:
                    case MessageBoxResult.Yes:
                        result = true;
                        break;
                    case MessageBoxResult.No:
                        result = false;
                        break;
                    default:
                        result = null;
                        break;
                }
            });
            return Task.FromResult(result);
        }
        #region OpenFileDialog
        
        /// <summary>
        /// The filter uses the WPF "label|patterns" format. The method returns every selected path,
        /// or null when the dialog is cancelled; with single selection it returns a one-element
        /// array.
        /// </summary>
        public string[] OpenFileDialog(string filter = "",bool multiSelect = false)
        {
            string[] filenames = null;
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = filter,
                Multiselect = multiSelect
            };

            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                filenames = dlg.FileNames;
            }
            return filenames;
        }

        public string[] OpenPictureFilesDialog(bool multiSelect = false)
        {
            string filter = "图片格式|*.BMP;*.JPG;*.GIF;*.PNG";
            return OpenFileDialog(filter, multiSelect);
        }

        public string[] OpenVideoFilesDialog(bool multiSelect = false)
        {
            string filter = "视频格式|*.AVI;*.WMV;*.MPG;*.MPEG;*.M1V;*.M3U;*.MOV;*.MP4;*.M4A;*.M4V;*.MP4V;*.3GP;*.IVF";
            return OpenFileDialog(filter, multiSelect);
        }

        public string[] OpenAllFilesDialog(bool multiSelect = false)
        {
            string filter = "所有|*.*";
            return OpenFileDialog(filter, multiSelect);
        }
        #endregion
        #region FolderBrowserDialog
        public bool FolderBrowserDialog(out string folder)
        {
            var dlg = new FolderBrowserDialog();
            if(!string.IsNullOrEmpty(lastBrowsedFolder))
            {
                // The root is widened to My Computer so the previously chosen path lies under it
                // and can be preselected.
                dlg.RootFolder = Environment.SpecialFolder.MyComputer;
                dlg.SelectedPath = lastBrowsedFolder;
            }
            var dialogResult = dlg.ShowDialog();
            // Either OK or Yes counts as acceptance.
            var OK = dialogResult == DialogResult.OK || dialogResult == DialogResult.Yes;
            if (OK)
            {
                folder = dlg.SelectedPath;
                // The folder is remembered only on success, so cancelling keeps the earlier start
                // folder.
                lastBrowsedFolder = folder;
                return OK;
            }
            else
            {
                // The out parameter must be assigned, and an empty string marks a cancelled pick.
                folder = string.Empty;
                return OK;
            }

        }
        #endregion
        #region SaveFileDialog
        public bool SaveFileDialog(string fileName,string filter)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = fileName;
            // A null or empty filter leaves the dialog's default filter in place.
            if (!string.IsNullOrEmpty(filter))
            {
                dlg.Filter = filter;
            }
            // ShowDialog returns a nullable bool, and null is treated as false. The caller learns
            // only whether the user confirmed, not which path was chosen.
            return dlg.ShowDialog().GetValueOrDefault();
        }
        #endregion
    }
}
