/*
 * Parses and builds object keys of the form "mobile/fileName", exposing the two halves separately.
 * It also offers a static pattern test and a helper that builds such a key from a phone number and
 * a local path.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 文件oss访问地址
    /// <para>格式如 手机号/文件名</para>
    /// </summary>
    public class FileObjectKey
    {
        public FileObjectKey(string fileObjectKey)
        {
            ObjectKey = fileObjectKey ?? throw new ArgumentNullException(nameof(fileObjectKey));
            // Either slash counts as the separator. For example "138/a.mp4" gives Mobile "138" and
            // FileName "a.mp4", while "a/b/c" yields three parts and throws.
            var parts = fileObjectKey.Split(new[] { '/', '\\' });
            if(parts.Length != 2)
                throw new ArgumentOutOfRangeException("object key must be 【手机/文件名】");

            // An empty half is accepted here, so "/a.mp4" gives an empty Mobile.
            Mobile = parts[0];
            FileName = parts[1];
        }

        public FileObjectKey(string mobile, string fileName)
        {
            Mobile = mobile ?? throw new ArgumentNullException(nameof(mobile));
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            // Always joins with a forward slash, even though parsing also accepts a backslash.
            ObjectKey = mobile + '/' + fileName;
        }

        /// <summary>
        /// The key must start with one or more word characters, then a slash, then at least one
        /// character. The tail may contain further slashes, so "a/b/c" matches this pattern even
        /// though the constructor rejects it.
        /// </summary>
        public static readonly Regex match_file_object_key = new Regex(@"^\w+[/\\].+$");
        public static bool IsObjectKey(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;
            return match_file_object_key.IsMatch(filePath);
        }
        public static string CombineFileObjectKey(string userPhone, string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            // Only the last path segment is kept. For example "138" with @"C:\x\a.mp4" gives
            // "138/a.mp4", and a blank phone gives just "a.mp4".
            var fileName = Path.GetFileName(filePath);
            if (!string.IsNullOrWhiteSpace(userPhone))
                return userPhone + '/' + fileName;
            return fileName;
        }

        public string ObjectKey { get; }
        public string FileName { get; }
        public string Mobile { get; }
    }
}
