using System;

namespace VALNOTEC.Client.Models
{
    /// <summary>
    /// One history entry pointing at an ValnotecFile.
    /// </summary>
    public class HistoryInfo
    {
        public Guid Id { get; set; }
        public string ValnotecFile { get; set; }
    }
}
