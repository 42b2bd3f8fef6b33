/*
 * Carries whether a save should also sync and whether to show a toast.
 */
using Caliburn.Micro;

namespace VALNOTEC.Client
{
    public class SaveCoursewareMsg : IMessenger
    {
        public SaveCoursewareMsg(bool needSync, bool needToastMessage = false)
        {
            NeedSync = needSync;
            NeedToast = needToastMessage;
        }
        /// <summary>
        /// This constructor leaves both flags false, matching new SaveCoursewareMsg(false).
        /// </summary>
        public SaveCoursewareMsg()
        {
        }

        public bool NeedSync { get; }
        public bool NeedToast { get; }
    }
}
