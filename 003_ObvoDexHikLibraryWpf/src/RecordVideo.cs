using System.IO;

namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// 录制视频
    /// </summary>
    public class RecordVideo
    {
        /// <summary>
        /// 录制视频文件名
        /// </summary>
        public string recordFileName { get; set; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="filePathName">录制视频路径</param>
        public RecordVideo(string filePathName)
        {
            recordFileName = filePathName;
        }

        /// <summary>
        /// Closes the file; a later write would reuse the closed stream and throw, so a new
        /// instance is needed per recording.
        /// </summary>
        internal void StopRecordVideo()
        {
            if (fileStream != null)
            {
                fileStream.Close();
                fileStream.Dispose();
            }
        }

        FileStream fileStream { get; set; }

        /// <summary>
        /// 录制视频
        /// </summary>
        /// <param name="recordVideo">码流数据</param>
        /// <remarks>
        /// A file that cannot be opened or written (bad path, no rights, full disk) throws to the
        /// caller, so a recording never loses its data unnoticed.
        /// </remarks>
        public void WriteRecordVideo(byte[] recordVideo)
        {
            if (fileStream == null)
            {
                // Opened lazily on the first write; FileMode.Create overwrites an existing
                // file, and readers may open it meanwhile.
                fileStream = new FileStream(recordFileName, FileMode.Create, FileAccess.Write, System.IO.FileShare.Read);
            }
            fileStream.Write(recordVideo, 0, recordVideo.Length);
        }


    }
}
