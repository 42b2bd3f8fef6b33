/*
 * Calls the VALNOTEC data API over HTTP. Each request creates a fresh HttpClient against the
 * shared base address, adds the bearer token and the tenant and client headers, and decodes the
 * JSON body into a ValnotecResponse envelope. PostDataAsync and GetDataAsync never throw: they
 * turn error statuses and exceptions into a failed envelope with a code and message. GetAsync and
 * PostAsync instead unwrap Data and let failures surface as exceptions. LoginAccount and UserInfo
 * have protected setters, so only derived code fills them, and BuildClientHeader adds
 * Authorization only once LoginAccount holds an access token.
 */
using VALNOTEC.Client.Properties;
using VALNOTEC.Core.Models;
using NLog;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VALNOTEC.Client.Accessors
{
    /// <summary>
    /// http 基类
    /// </summary>
    public class HttpClientBase
    {
        protected static readonly ILogger logger =
            LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read once from configuration when the type is first used; every client built below
        /// resolves relative request URLs against it.
        /// </summary>
        protected static Uri DataApiAddress = new(Config.ValnotecApi_Address);
        public LoginResponse LoginAccount { get; protected set; }
        public ProfileInfoResponse UserInfo { get; protected set; }
        public ConfigValnotecDto ConfigValnotec { get; protected set; }
        /// <summary>
        /// A session counts as logged in once the profile has been loaded, not merely once a token
        /// exists.
        /// </summary>
        public bool IsLogin => UserInfo != null;

        /// <summary>
        /// 构造url 请求参数
        /// </summary>
        /// <param name="url"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        protected string BuildUrlQueryParams(string url, object queryParams)
        {
            // With no parameter object the URL is returned unchanged, even when it is null.
            if (queryParams is null)
            {
                return url;
            }
            var urlBuilder = new StringBuilder();
            if (url != null)
            {
                urlBuilder.Append(url);
            }

            // Add query parameters
            var first = true;
            // Each public instance property of the parameter object becomes one name=value pair,
            // in the order reflection returns them; for url "list" and new { page = 2, key = "a b"
            // } the result is "list?page=2&key=a%20b".
            foreach (var property in queryParams.GetType().GetProperties())
            {
                // The first pair is introduced with '?' and later ones with '&', so url must not
                // already carry a query string.
                urlBuilder.Append(first ? '?' : '&');
                urlBuilder.Append(property.Name);
                urlBuilder.Append('=');
                // Only values are escaped, not names, and a null value becomes an empty one,
                // giving "name=".
                urlBuilder.Append(Uri.EscapeDataString(property.GetValue(queryParams)?.ToString() ?? ""));

                first = false;
            }

            return urlBuilder.ToString();
        }

        /// <summary>
        /// Posts request as JSON and never throws: success returns the decoded envelope, an error
        /// status returns the server's error body as a failed envelope, and any exception (network,
        /// cancellation, unreadable body) is logged and returned as a failed envelope with its
        /// message.
        /// </summary>
        protected async Task<ValnotecResponse<T>> PostDataAsync<T>(string url, object request, CancellationToken token = default)
        {
            try
            {
                // A new client per call keeps the headers added by BuildClientHeader from piling
                // up across requests.
                using (var client = new HttpClient() { BaseAddress = DataApiAddress })
                {
                    BuildClientHeader(client);
                    var response = await client.PostAsJsonAsync(url, request, token).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsAsync<ValnotecResponse<T>>(token).ConfigureAwait(false);
                    }

                    // A non-success status is expected to carry a ValnotecBadResponseError body;
                    // if that decodes to null, the generic failure code is used instead.
                    var errRes = await response.Content.ReadAsAsync<ValnotecBadResponseError>(token).ConfigureAwait(false);
                    if (errRes != null)
                    {
                        return new ValnotecResponse<T>(errRes.StatusCode, errRes.StatusMessage);
                    }
                    return new ValnotecResponse<T>(ConstValue.FailedCode, "系统异常");

                }
            }
            catch (Exception ex)
            {
                logger.Error($"PostDataAsync:===url:{url}====requestData:{request.ToJsonString()}====Exception:{ex.Message}");
                return new ValnotecResponse<T>(ConstValue.FailedCode, ex.Message);
            }
        }

        /// <summary>
        /// Same contract as PostDataAsync but for a GET: failures come back as a failed envelope
        /// rather than an exception.
        /// </summary>
        protected async Task<ValnotecResponse<T>> GetDataAsync<T>(string url, CancellationToken token = default)
        {
            try
            {
                using (var client = new HttpClient() { BaseAddress = DataApiAddress })
                {
                    BuildClientHeader(client);
                    var response = await client.GetAsync(url, token).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsAsync<ValnotecResponse<T>>(token).ConfigureAwait(false);
                    }
                    var errRes = await response.Content.ReadAsAsync<ValnotecBadResponseError>(token).ConfigureAwait(false);
                    if (errRes != null)
                    {
                        return new ValnotecResponse<T>(errRes.StatusCode, errRes.StatusMessage);
                    }
                    return new ValnotecResponse<T>(ConstValue.FailedCode, "系统异常");
                }
            }
            catch (Exception ex)
            {
                logger.Error($"PostDataAsync:===url:{url}====Exception:{ex.Message}");
                return new ValnotecResponse<T>(ConstValue.FailedCode, ex.Message);
            }
        }

        /// <summary>
        /// Throwing variant that returns only the envelope's Data, after the envelope's own
        /// EnsureSuccessStatusCode has been called on it.
        /// </summary>
        protected async Task<T> GetAsync<T>(string url, CancellationToken token = default)
        {
            using (var client = new HttpClient() { BaseAddress = DataApiAddress })
            {
                BuildClientHeader(client);
                var response = await client.GetAsync(url, token).ConfigureAwait(false);
                // Any non-2xx status throws HttpRequestException here, before the body is read.
                response.EnsureSuccessStatusCode();
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsAsync<ValnotecResponse<T>>(token).ConfigureAwait(false);
                    result.EnsureSuccessStatusCode();
                    return result.Data;
                }
                var errRes = await response.Content.ReadAsAsync<ValnotecBadResponseError>(token).ConfigureAwait(false);
                throw new HttpResposeStatusException(errRes.StatusCode, errRes.StatusMessage);
            }
        }

        /// <summary>
        /// POST counterpart of GetAsync: body is sent as JSON and the unwrapped Data is returned,
        /// with failures surfacing as exceptions.
        /// </summary>
        protected async Task<T> PostAsync<T>(string url, object body, CancellationToken token = default)
        {
            using (var client = new HttpClient() { BaseAddress = DataApiAddress })
            {
                BuildClientHeader(client);
                var response = await client.PostAsJsonAsync(url, body, token).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsAsync<ValnotecResponse<T>>(token).ConfigureAwait(false);
                    result.EnsureSuccessStatusCode();
                    return result.Data;
                }
                var errRes = await response.Content.ReadAsAsync<ValnotecBadResponseError>(token).ConfigureAwait(false);
                throw new HttpResposeStatusException(errRes.StatusCode, errRes.StatusMessage);
            }
        }

        /// <summary>
        /// Sends one file as multipart form data under the field name "files", with the file's own
        /// name and the given MIME type; a non-2xx status throws, and the response body is not
        /// read.
        /// </summary>
        public async Task UploadFileAsync(string requestUrl, string localFilePath, string mime = "text/plain")
        {
            using (var client = new HttpClient() { BaseAddress = DataApiAddress })
            {
                BuildClientHeader(client);
                // Opened read-only while sharing read, write and delete, so a file another process
                // still holds open can be uploaded.
                using (var fileStream = new FileStream(localFilePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                using (var fileContent = new StreamContent(fileStream))
                {
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue(mime);
                    using (var content = new MultipartFormDataContent
                    {
                        { fileContent, "files", Path.GetFileName(localFilePath) }
                    })
                    {
                        var response = await client.PostAsync(requestUrl, content);
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each freshly created client before its single request is sent.
        /// </summary>
        private void BuildClientHeader(HttpClient client)
        {
            var accessToken = LoginAccount?.AccessToken;
            if (accessToken != null)
            {
                // Calls made before LoginAccount holds a token go out without an Authorization
                // header.
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {accessToken}");
            }
            // The tenant sent depends on NeedAuth: AuthTenantId when it is true, otherwise
            // TenantId.
            client.DefaultRequestHeaders.Add("TenantId", Settings.Default.NeedAuth ? Settings.Default.AuthTenantId : Settings.Default.TenantId);
            client.DefaultRequestHeaders.Add("ClientName", "valnotec");
            client.DefaultRequestHeaders.Add("ClientVersion", Settings.Default.AppVersion);
            client.DefaultRequestHeaders.Add("ClientPlatform", "pc");
        }
    }
}
