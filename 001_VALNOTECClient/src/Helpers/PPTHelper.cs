/*
 * Drives PowerPoint through COM interop to show a presentation as a windowed slide show and step
 * through it. OpenPpt opens the file, starts a looping show, remembers the path and returns the
 * show window's handle. PreSlide and NextSlide then move the stored view, and ClosePpt saves the
 * presentation back to the path and closes it. OpenPpt must succeed before the other calls, since
 * they use the presentation and view it stores.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;

namespace VALNOTEC.Client.Helpers
{
    public class PPTHelper
    {
        private string PptUri;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern IntPtr SetParent(IntPtr childIntPtr, IntPtr parentIntPtr);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint = true);

        public PPTHelper()
        {
            // Creating the helper starts a PowerPoint application instance via COM.
            this.ObjApp = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
        }

        ~PPTHelper()
        {
        }

        public Presentation ObjPrs { get; private set; }
        public SlideShowView OSlideShowView { get; private set; }
        public Microsoft.Office.Interop.PowerPoint.Application ObjApp { get; private set; }

        public IntPtr OpenPpt(string uri)
        {
            try
            {
                PptUri = uri;
                // The arguments are ReadOnly, Untitled and WithWindow: the file opens read-only,
                // without a title and with no document window.
                var prs = ObjApp.Presentations.Open(uri, MsoTriState.msoTrue, MsoTriState.msoTrue, MsoTriState.msoFalse);
                return PlayPpt(prs);
            }
            catch
            {
                // Any failure while opening or starting the show is reported as IntPtr.Zero rather
                // than thrown, so callers must check for a zero handle.
                return IntPtr.Zero;
            }
        }

        public void ClosePpt()
        {
            // Uses the path stored by the last OpenPpt; before any open it is null and nothing
            // happens.
            ClosePpt(PptUri);
        }

        public void ClosePpt(string uri)
        {
            if (uri != null)
            {
                try
                {
                    // Saves back to the original path before closing; the presentation is closed
                    // even when saving fails, and any failure here is swallowed.
                    try
                    {
                        ObjPrs.SaveAs(uri, PpSaveAsFileType.ppSaveAsDefault, MsoTriState.msoTriStateMixed);
                    }
                    finally
                    {
                        ObjPrs.Close();
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// 前一张
        /// </summary>
        public void PreSlide()
        {
            // Needs a running show, because OSlideShowView stays null until OpenPpt succeeds.
            OSlideShowView.Previous();
        }

        /// <summary>
        /// 下一张
        /// </summary>
        public void NextSlide()
        {
            OSlideShowView.Next();
        }

        private IntPtr PlayPpt(Presentation objPrs)
        {
            ObjPrs = objPrs;
            Slides objSlides = objPrs.Slides;
            SlideShowSettings settings = objPrs.SlideShowSettings;
            // The show loops over every slide from 1 to Slides.Count, in a window rather than full
            // screen, with animation, narration and presenter view switched on.
            settings.LoopUntilStopped = MsoTriState.msoTrue;
            settings.StartingSlide = 1;
            settings.EndingSlide = objSlides.Count;
            settings.ShowType = PpSlideShowType.ppShowTypeWindow;
            settings.ShowWithAnimation = MsoTriState.msoTrue;
            settings.ShowWithNarration = MsoTriState.msoTrue;
            settings.ShowPresenterView = MsoTriState.msoTrue;

            SlideShowWindow showWindow = settings.Run();
            // This view is what PreSlide and NextSlide step through; the returned value is the
            // show window's native handle.
            OSlideShowView = objPrs.SlideShowWindow.View;
            return (IntPtr)showWindow.HWND;
        }
    }
}
