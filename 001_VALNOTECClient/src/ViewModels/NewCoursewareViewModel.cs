/*
 * Collects a storage folder and a name for a new case, checks them, creates the case's directory
 * and then runs a caller-supplied submit delegate. On activation Folder is filled from the saved
 * configuration, and BrowseFolder can replace it. Changes to Folder or CoursewareName also raise
 * CanSubmit, the Caliburn.Micro guard paired with Submit by name. Submit sets IsBusy, calls
 * ValidateSubmit to fill ValnotecFilePath, awaits SubmitTask, and closes the screen with a true
 * result only when that delegate returns true. ValnotecFilePath is set before SubmitTask runs, so
 * the delegate can read it.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Core.Properties;
using VALNOTEC.Models;
using System.Windows;
using Newtonsoft.Json;

namespace VALNOTEC.Client.ViewModels
{
    public class NewCoursewareViewModel : Screen
    {
        private readonly ILifetimeScope lifetimeScope;
        readonly WindowAccessor windowAccessor;

        public NewCoursewareViewModel(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;
            // Resolved once here so that Submit can show error alerts.
            this.windowAccessor = lifetimeScope.Resolve<WindowAccessor>();
            DisplayName = "新建病例";
        }

        #region Properties

        bool isBusy;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                    return;
                isBusy = value;
                NotifyOfPropertyChange(nameof(IsBusy));
            }
        }

        string folder;

        public string Folder
        {
            get { return folder; }
            set
            {
                if (string.Equals(folder, value))
                    return;
                folder = value;
                // CanSubmit is raised as well because it is computed from Folder.
                NotifyOfPropertyChange(nameof(CanSubmit));
                NotifyOfPropertyChange(nameof(Folder));
            }
        }

        string coursewareName;

        public string CoursewareName
        {
            get { return coursewareName; }
            set
            {
                if (string.Equals(coursewareName, value))
                    return;
                coursewareName = value;
                NotifyOfPropertyChange(nameof(CanSubmit));
                NotifyOfPropertyChange(nameof(CoursewareName));
            }
        }

        string valnotecFilePath;

        public string ValnotecFilePath
        {
            get { return valnotecFilePath; }
            private set
            {
                if (string.Equals(valnotecFilePath, value))
                    return;
                valnotecFilePath = value;
                NotifyOfPropertyChange(nameof(ValnotecFilePath));
            }
        }

        private Func<Task<bool>> submitTask;
        public Func<Task<bool>> SubmitTask
        {
            get => submitTask;
            set
            {
                if (object.Equals(SubmitTask, value))
                    return;
                submitTask = value;
                NotifyOfPropertyChange(nameof(SubmitTask));
            }
        }
        #endregion

        #region Commands

        public void BrowseFolder()
        {
            if (FileDialogExtension.FolderBrowserDialog(out string dirPath))
                Folder = dirPath;
        }

        /// <summary>
        /// Example: an existing folder with the name "A" gives true, while a missing folder or an
        /// empty name gives false.
        /// </summary>
        public bool CanSubmit => Directory.Exists(Folder) && !string.IsNullOrEmpty(CoursewareName);

        public async Task Submit()
        {
            try
            {
                // Set before validation, so the busy state also covers the file checks. The
                // finally block clears it after success, failure or close.
                IsBusy = true;
                ValidateSubmit();
                // A false result leaves the screen open for another attempt.
                var result = await SubmitTask();
                if (result)
                {
                    await this.TryCloseAsync(true);
                }
            }
            catch (Exception ex)
            {
                // Every failure is traced and then shown, including validation errors and errors
                // from the delegate.
                Trace.TraceError(ex.Message);
                await windowAccessor.AlertAsync(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        private void ValidateSubmit()
        {
            // Example: Folder "D:\Cases" and name "A" give the directory D:\Cases\A and the file
            // D:\Cases\A\A followed by the resource extension.
            var dirPath = Path.Combine(Folder, CoursewareName);
            var filePath = Path.Combine(dirPath, $"{CoursewareName}{Resources.valnotec_file_extension}");
            // Checked again because the folder may have gone since CanSubmit was evaluated.
            if (!Directory.Exists(Folder))
                throw new DirectoryNotFoundException("指定的存储位置不可用。");
            // Only an existing case file blocks creation. An existing directory without that file
            // is reused, since CreateDirectory does nothing when the directory exists.
            if (File.Exists(filePath))
                throw new InvalidOperationException("病例已存在，请更换存储位置或病例名称后重试。");

            Directory.CreateDirectory(dirPath);

            // Assigned only after every check passes, so a failed attempt keeps the previous path.
            ValnotecFilePath = filePath;
        }

        protected override System.Threading.Tasks.Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
        {
            // Runs on each activation, so it overwrites any folder picked earlier with
            // BrowseFolder.
            Folder = Setting.Config.PatientcaseSaveDir;
            return base.OnActivateAsync(cancellationToken);
        }

        protected override System.Threading.Tasks.Task OnDeactivateAsync(bool close, System.Threading.CancellationToken cancellationToken)
        {
            return base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
