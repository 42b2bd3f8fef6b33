// Stand-in for fo-dicom's DicomException (fo-dicom is not served). Thrown when a file is not a
// DICOM Part 10 file or holds what this stand-in does not read.
using System;

namespace FellowOakDicom
{
    /// <summary>
    /// A DICOM file could not be read.
    /// </summary>
    public class DicomException : Exception
    {
        public DicomException(string message) : base(message)
        {
        }
    }
}
