/*
 * Holds process-wide settings as static properties, each settable at run time: service addresses,
 * a window title, URL templates and a DICOM temp path.
 */
namespace VALNOTEC.Client
{
    public static class Config
    {
        public static string ObvodexApi_Address { get; set; }

        public static string ValnotecApi_Address { get; set; }

        public static string CosBaseAddress { get; set; }

        public static string Record_WinTitle { get; set; }

        public static string SquareUrl { get; set; }

        /// <summary>
        /// office素材预览url模板
        /// </summary>
        public static string OfficeMaterialUrlTemplate { get; set; }

        public static string DicomTempPath { get; set; }
    }
}
