/*
 * View model for the login screen. It checks the phone number and password, calls the HTTP login,
 * and on success announces the new login state, saves the credentials to local storage and closes
 * itself. Saved values are loaded into the bound properties each time the screen activates. While
 * a request runs, a non-empty wait message turns Enabled off to lock the form, and clearing the
 * message turns it back on. A failed check or a failed login clears the password and the remember
 * flag but keeps the phone number.
 */
using Caliburn.Micro;
using VALNOTEC.Core.Models;
using EMC.Widgets;
using NLog;
using System;
using System.Threading.Tasks;

namespace VALNOTEC.Client
{
    public class LoginViewModel : Screen
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        private readonly HttpAccessor httpAccessor;
        private readonly IEventAggregator eventAggregator;
        private readonly IWindowManager windowManager;
        private string processWaitMessage;
        private string errorMessage;
        private string loginPhone;
        private string loginPassword;
        private bool rememberPwd = false;
        private bool isRememberAutoLogin = false;
        private bool enabled = true;
        /// <summary>
        /// Holds the last login on this machine; it is read on activation and written only after a
        /// successful login.
        /// </summary>
        private readonly LoginStorage loginStorage = new LoginStorage();
        public LoginViewModel(
            IEventAggregator eventAggregator,
            IWindowManager windowManager,
            HttpAccessor httpAccessor)
        {
            this.eventAggregator = eventAggregator;
            this.windowManager = windowManager;
            this.httpAccessor = httpAccessor;
        }
        public LoginResponse loginResponse => httpAccessor.LoginAccount;
        public string ProcessWaitMessage
        {
            get => processWaitMessage;
            set
            {
                // The comparison is ordinal and accepts null, so setting the same text again
                // raises no change notification; the other setters follow the same rule.
                if (string.Equals(processWaitMessage, value, StringComparison.Ordinal)) { return; }
                processWaitMessage = value;
                NotifyOfPropertyChange(() => ProcessWaitMessage);
            }
        }
        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                if (string.Equals(errorMessage, value, StringComparison.Ordinal)) { return; }
                errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }
        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled == value) { return; }
                enabled = value;
                NotifyOfPropertyChange(() => Enabled);
            }
        }
        public string LoginPhone
        {
            get => loginPhone;
            set
            {
                if (string.Equals(loginPhone, value, StringComparison.Ordinal)) { return; }
                loginPhone = value;
                NotifyOfPropertyChange(() => LoginPhone);
            }
        }
        public string LoginPassword
        {
            get => loginPassword;
            set
            {
                if (string.Equals(loginPassword, value, StringComparison.Ordinal)) { return; }
                loginPassword = value;
                NotifyOfPropertyChange(() => LoginPassword);
            }
        }
        public bool RememberPwd
        {
            get => rememberPwd;
            set
            {
                if (rememberPwd == value) { return; }
                rememberPwd = value;
                NotifyOfPropertyChange(() => RememberPwd);
            }
        }
        public bool IsRememberAutoLogin
        {
            get => isRememberAutoLogin;
            set
            {
                if (isRememberAutoLogin == value) { return; }
                isRememberAutoLogin = value;
                NotifyOfPropertyChange(() => IsRememberAutoLogin);
            }
        }
        /// <summary>
        /// Called from the view to log in. Exceptions from the login call are not caught here and
        /// reach the caller, but the finally block still clears the wait message, so the form never
        /// stays disabled.
        /// </summary>
        public async Task Submit()
        {
            try
            {
                if (LoginSubmitVerify())
                {
                    this.SetProcessWaitMessage("登录中...");
                    var response = await httpAccessor.LoginAsync(LoginPhone, LoginPassword);
                    // The message is cleared before the status check, so the form is enabled again
                    // whether the login succeeded or not.
                    this.SetProcessWaitMessage("");
                    if (response.StatusCode == ConstValue.SuccessCode)
                    {
                        await eventAggregator.PublishOnUIThreadAsync(new LoginStateChangedMsg(true));
                        // SaveLoginInfoStorage catches and logs its own errors, so a storage
                        // failure does not stop the window from closing.
                        Execute.OnUIThread(() => SaveLoginInfoStorage());
                        await this.TryCloseAsync();
                    }
                    else
                    {
                        SetErrorMessage(response.StatusMessage);
                        // The phone number stays filled in, so the user only has to type the
                        // password again.
                        ResetUserInfo();
                    }
                }
                else
                {
                    ResetUserInfo();
                }
            }
            finally
            {
                this.SetProcessWaitMessage("");
            }
        }
        /// <summary>
        /// Runs on the UI thread. For example, an empty or null message sets Enabled to true, and
        /// any non-empty text, such as the one Submit shows during login, sets it to false.
        /// </summary>
        public void SetProcessWaitMessage(string processMessage)
        {
            this.OnUIThread(() =>
            {
                ProcessWaitMessage = processMessage;
                if (string.IsNullOrEmpty(processMessage))
                {
                    Enabled = true;
                }
                else
                {
                    Enabled = false;
                }
            });
        }
        /// <summary>
        /// Runs on the UI thread, so callers need not be on it.
        /// </summary>
        public void SetErrorMessage(string errorInfo)
        {
            Execute.OnUIThread(() => ErrorMessage = errorInfo);
        }
        #region privates
        /// <summary>
        /// The checks run in order and stop at the first failure, each setting one error message:
        /// phone empty or whitespace, phone rejected by RegexHelper.PhoneRegex, then password empty
        /// or whitespace.
        /// </summary>
        private bool LoginSubmitVerify()
        {
            if (string.IsNullOrWhiteSpace(LoginPhone))
            {
                SetErrorMessage("手机号码不能为空");
                return false;
            }
            if (!RegexHelper.PhoneRegex(LoginPhone))
            {
                SetErrorMessage("手机号码不正确");
                return false;
            }
            if (string.IsNullOrWhiteSpace(LoginPassword))
            {
                SetErrorMessage("登录不能为空");
                return false;
            }
            return true;
        }
        /// <summary>
        /// If reading storage throws, only the exception message is logged and the form keeps its
        /// current values.
        /// </summary>
        private void LoadUserInfo()
        {
            try
            {
                var fromStorage = loginStorage.Get();
                if (fromStorage != null)
                {
                    LoginPhone = fromStorage.UserId;
                    RememberPwd = fromStorage.RememberPwd;
                    IsRememberAutoLogin = fromStorage.IsRememberAutoLogin;
                    // The stored password is applied only when remember-password was saved as
                    // true; otherwise the password field is left as it is.
                    if (fromStorage.RememberPwd == true)
                    {
                        LoginPassword = fromStorage.Password;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }
        /// <summary>
        /// Stores the current phone number and both flags with the current time; when RememberPwd
        /// is false, the password is stored as an empty string.
        /// </summary>
        private void SaveLoginInfoStorage()
        {
            try
            {
                LoginStorageData loginData = new LoginStorageData
                {
                    UserId = LoginPhone,
                    RememberPwd = RememberPwd == true,
                    IsRememberAutoLogin = IsRememberAutoLogin == true,
                    Password = RememberPwd == true ? LoginPassword : string.Empty,
                    LastLoginTime = DateTime.Now
                };
                loginStorage.Put(loginData);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }
        private void ResetUserInfo()
        {
            RememberPwd = false;
            LoginPassword = string.Empty;
        }
        /// <summary>
        /// Runs on every activation, so stored values are reloaded before the base activation runs.
        /// </summary>
        protected override Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
        {
            LoadUserInfo();
            return base.OnActivateAsync(cancellationToken);
        }
        #endregion
    }
}
