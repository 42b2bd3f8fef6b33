using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using VALNOTEC.Core.Models;

namespace VALNOTEC.Widgets
{
    /// <summary>
    /// 云存储访问：按对象key查询、上传、下载文件。
    /// 对象地址是配置的访问地址后接对象key（如 手机号/文件名），用HTTP的HEAD、PUT、GET访问。
    /// </summary>
    public class CosAccessor
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        private static readonly HttpClient client = new HttpClient();

        private CosOptions options;

        /// <summary>
        /// 更新云存储配置（登录后由服务端下发）
        /// </summary>
        public void UpdateConfig(CosOptions options)
        {
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// 对象的访问地址
        /// </summary>
        public string GetAbsoluteUrl(string key)
        {
            var baseUrl = options?.BaseUrl ?? throw new InvalidOperationException("云存储未配置");
            return baseUrl.TrimEnd('/') + "/" + key.TrimStart('/', '\\').Replace('\\', '/');
        }

        /// <summary>
        /// 已经是完整地址的原样返回，对象key转成访问地址，空值原样返回
        /// </summary>
        public string CorrectAbsoluteUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return url;
            }
            return GetAbsoluteUrl(url);
        }

        /// <summary>
        /// 查询对象，返回对象的ETag；对象不存在时返回null
        /// </summary>
        public string HeadObject(string key)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Head, GetAbsoluteUrl(key)))
            using (var response = client.Send(request))
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }
                response.EnsureSuccessStatusCode();
                return response.Headers.ETag?.Tag ?? string.Empty;
            }
        }

        /// <summary>
        /// 上传文件到对象key，progress报告已上传的百分比；失败返回false
        /// </summary>
        public async Task<bool> UploadObjectAsync(string path, string key, IProgress<double> progress = null)
        {
            try
            {
                using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var content = new ProgressStreamContent(file, progress))
                using (var response = await client.PutAsync(GetAbsoluteUrl(key), content).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error($"UploadObjectAsync:===file:{path}====key:{key}====Exception:{ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 下载对象到目录下的文件，失败时抛出异常
        /// </summary>
        public async Task DownloadObjectAsync(string key, string folder, string name)
        {
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, name);
            var temp = file + ".download";
            using (var response = await client.GetAsync(GetAbsoluteUrl(key), HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                using (var fs = new FileStream(temp, FileMode.Create, FileAccess.Write))
                {
                    await response.Content.CopyToAsync(fs).ConfigureAwait(false);
                }
            }
            File.Move(temp, file, true);
        }

        /// <summary>
        /// 按块写出文件并报告进度的上传内容
        /// </summary>
        private class ProgressStreamContent : HttpContent
        {
            private readonly Stream source;
            private readonly IProgress<double> progress;

            public ProgressStreamContent(Stream source, IProgress<double> progress)
            {
                this.source = source;
                this.progress = progress;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                var buffer = new byte[81920];
                long sent = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                    sent += read;
                    progress?.Report(source.Length == 0 ? 100 : sent * 100.0 / source.Length);
                }
                if (sent == 0)
                {
                    progress?.Report(100);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = source.Length;
                return true;
            }
        }
    }
}
