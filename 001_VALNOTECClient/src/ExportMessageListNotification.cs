/*
 * Carries an ExportInfo in a notification whose export property is set by the constructor and
 * read-only afterwards. ExportInfo is a plain settable bag of counters, an id, paths and a
 * playback material.
 */
using VALNOTEC.Core.Models;

namespace VALNOTEC.Client
{
    public class ExportMessageListNotification
    {
        public ExportMessageListNotification(ExportInfo exportInfo)
        {
            export = exportInfo;
        }
        public ExportInfo export { get; }
    }

    public class ExportInfo
    {
        public int downHandler { get; set; }
        public int downloadHikBackAllCount { get; set; }
        public int downloadCount { get; set; }
        public System.Guid Id { get; set; }
        public string NewValnotecPath { get; set; }
        public string ebsfile { get; set; }
        public VideoBackPlayMaterial videoBackPlay { get; set; }
    }
}
