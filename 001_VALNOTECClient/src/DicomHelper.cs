using FellowOakDicom;
using FellowOakDicom.Imaging;
using System;


namespace VALNOTEC.Client
{
    public static class DicomHelper
    {
        public static bool IsDicomFile(string filePath)
        {
            try
            {
                // Any exception while loading the file, or a height of 0, means the file is not
                // treated as DICOM.
                var image = new DicomImage(filePath);
                return image.Height > 0 ;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static IImage NextFrame(this DicomImage di, bool disableCyclic = false)
        {
            // Wraps forward: with 5 frames, frame 4 steps to 0, or stays at 4 when cyclic stepping
            // is disabled.
            int frame = di.CurrentFrame + 1 < di.NumberOfFrames ? (di.CurrentFrame + 1) : (disableCyclic ? di.CurrentFrame : 0);            
            return di.RenderImage(frame);
        }

        public static IImage PrevFrame(this DicomImage di, bool disableCyclic = false)
        {
            // Wraps backward: with 5 frames, frame 0 steps to 4, or stays at 0 when cyclic stepping
            // is disabled.
            int frame = di.CurrentFrame != 0 ? (di.CurrentFrame - 1) : (disableCyclic ? 0 : di.NumberOfFrames - 1);           
            return di.RenderImage(frame);
        }
    }
}
