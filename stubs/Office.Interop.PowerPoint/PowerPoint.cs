// Stand-in for the PowerPoint interop (Microsoft.Office.Interop.PowerPoint is not served), with only
// the members PPTHelper calls. There is no PowerPoint here: ApplicationClass can be created, but
// Presentations.Open always fails with a COMException (as interop does when PowerPoint cannot open
// the file), so no presentation, slide show or window is ever returned. The other types are the
// interop's interfaces, declared so that code using them compiles.
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSaveAsFileType
    {
        ppSaveAsDefault = 11,
    }

    public enum PpSlideShowType
    {
        ppShowTypeWindow = 2,
    }

    /// <summary>
    /// The PowerPoint application.
    /// </summary>
    public interface Application
    {
        Presentations Presentations { get; }
    }

    /// <summary>
    /// The PowerPoint application object; it opens nothing here.
    /// </summary>
    public class ApplicationClass : Application
    {
        public Presentations Presentations { get; } = new Presentations();
    }

    /// <summary>
    /// The open presentations.
    /// </summary>
    public class Presentations
    {
        /// <summary>
        /// Always throws: PowerPoint is not available.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            throw new COMException($"PowerPoint is not available to open {FileName}.");
        }
    }

    public interface Presentation
    {
        Slides Slides { get; }

        SlideShowSettings SlideShowSettings { get; }

        SlideShowWindow SlideShowWindow { get; }

        void SaveAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsDefault, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoTriStateMixed);

        void Close();
    }

    public interface Slides
    {
        int Count { get; }
    }

    public interface SlideShowSettings
    {
        MsoTriState LoopUntilStopped { get; set; }

        int StartingSlide { get; set; }

        int EndingSlide { get; set; }

        PpSlideShowType ShowType { get; set; }

        MsoTriState ShowWithAnimation { get; set; }

        MsoTriState ShowWithNarration { get; set; }

        MsoTriState ShowPresenterView { get; set; }

        SlideShowWindow Run();
    }

    public interface SlideShowWindow
    {
        SlideShowView View { get; }

        int HWND { get; }
    }

    public interface SlideShowView
    {
        void Previous();

        void Next();
    }
}
