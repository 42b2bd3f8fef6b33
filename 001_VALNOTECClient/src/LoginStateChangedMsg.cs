/*
 * Reports whether the user is now logged in, as a single read-only flag.
 */
namespace VALNOTEC.Client
{
    public class LoginStateChangedMsg : IMessenger
    {
        public LoginStateChangedMsg(bool isLogin)
        {
            IsLogin = isLogin;
        }

        public bool IsLogin { get; }
    }
}
