/*
 * Wraps the backend's HTTP API for the client. Each method builds a relative route, a query string
 * or an anonymous request body and passes it to the inherited GetDataAsync, PostDataAsync,
 * GetAsync or PostAsync helpers. The *DataAsync helpers return a ValnotecResponse that carries a
 * status code and message, while GetAsync and PostAsync return the payload type directly.
 * LoginAsync must run first: it stores LoginAccount, UserInfo and ConfigValnotec, and
 * CombineFileObjectKey later reads UserInfo from that state. Logout, and any exception during
 * login, clear the account and profile fields. A few methods catch exceptions and return fallback
 * values instead of throwing.
 */
using System.Threading.Tasks;
using VALNOTEC.Core.Models;
using VALNOTEC.Core.Models.Dto;
using VALNOTEC.Core;
using Caliburn.Micro;
using Autofac;
using System.IO;
using System.Collections.Generic;
using System;
using EMC.Elder;
using VALNOTEC.Client.Models.Dto;
using System.Threading;
using VALNOTEC.Client.Shared.Models;
using VALNOTEC.Client.Properties;
using VALNOTEC.Client.Accessors;
using VALNOTEC.Client.Views;
using VALNOTEC.Models;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 使用http协议，以及api/oss/方式访问的后台服务
    /// </summary>
    public class HttpAccessor : HttpClientBase, ISingleInstanceModule
    {
        /// <summary>
        /// Signs in with three sequential requests: credentials, then profile, then configuration.
        /// The caller gets the profile response, so it reports success only when both login and
        /// profile succeeded.
        /// </summary>
        public async Task<ValnotecResponse<ProfileInfoResponse>> LoginAsync(string userPhone, string password, CancellationToken token = default)
        {
            try
            {

                // The password is sent only after it passes through MD5Helper.MakeSign, never as
                // typed. Platform, loginType, code and clientType are fixed values sent on every
                // login.
                var login = new { phone = userPhone, password = MD5Helper.MakeSign(password), platform = "pc", loginType = 1, code = "", clientType = 1 };

                var path = $"api/server/account/login";
                var loginResult = await this.PostDataAsync<LoginResponse>(path, login, token);

                // Only a success code stores the account. Any other code returns at once with the
                // login's own code and message, and LoginAccount and UserInfo keep whatever values
                // they already held.
                if (loginResult.StatusCode == ConstValue.SuccessCode)
                {
                    LoginAccount = loginResult.Data;
                }
                else
                {
                    return new ValnotecResponse<ProfileInfoResponse>(loginResult.StatusCode, loginResult.StatusMessage);
                }

                path = $"/api/server/profile/info";
                var userInfoResult = await this.GetDataAsync<ProfileInfoResponse>(path, token);
                // A non-success profile status leaves UserInfo untouched but does not stop the
                // method. Configuration is still fetched, and the failing profile response is what
                // the caller receives.
                if(userInfoResult.StatusCode == ConstValue.SuccessCode)
                {
                    UserInfo = userInfoResult.Data;
                }

                // GetConfigAsync has no try of its own, so an error here lands in the catch below
                // and clears the session even after login and profile have succeeded.
                ConfigValnotec = await GetConfigAsync();

                return userInfoResult;
            }
            catch (Exception ex)
            {
                // Any exception from the three requests is caught here, including one raised when
                // token is cancelled. It clears both session fields and is reported as FailedCode
                // with the exception message, so callers get a response instead of a thrown error.
                logger.Error("Login error: " + ex.Message);
                LoginAccount = null;
                UserInfo = null;

                return new ValnotecResponse<ProfileInfoResponse>(ConstValue.FailedCode, ex.Message);
            }

        }

        /// <summary>
        /// Clears only the in-memory session fields. No request is sent to the server, and
        /// ConfigValnotec keeps its last value.
        /// </summary>
        public void Logout()
        {
            LoginAccount = null;
            UserInfo = null;
        }

        /// <summary>
        /// Returns the configuration payload unwrapped, and LoginAsync awaits it after every login.
        /// It catches nothing, so anything GetAsync throws reaches the caller.
        /// </summary>
        public async Task<ConfigValnotecDto> GetConfigAsync()
        {
            var path = $"/api/server/console/conf/valnotec";
            return await this.GetAsync<ConfigValnotecDto>(path);
        }

        public async Task<ValnotecResponse<VALNOTEC.Models.ObvoDexSignalInfo[]>> GetSignalListAsync(string userPhone, bool isPlayback)
        {
            // Convert.ToInt32 turns the flag into sourceType: true gives 1 and false gives 0.
            var request = new { phone = userPhone, sourceType = Convert.ToInt32(isPlayback) };
            var path = $"api/server/obvodex/device/list";
            return await this.PostDataAsync<VALNOTEC.Models.ObvoDexSignalInfo[]>(path, request);
        }

        /// <summary>
        /// Builds file object keys under the signed-in user's mobile number. It only works after
        /// LoginAsync has stored a UserInfo with a non-empty Mobile.
        /// </summary>
        internal string CombineFileObjectKey(string file)
        {
            // A null UserInfo, a null Mobile and an empty Mobile are all rejected here with
            // NullReferenceException. FileObjectKey is therefore only ever called with a non-empty
            // mobile.
            if (string.IsNullOrEmpty(UserInfo?.Mobile))
            {
                throw new NullReferenceException("用户未登录，或者用户手机为空");
            }
            return FileObjectKey.CombineFileObjectKey(UserInfo?.Mobile, file);
        }

        /// <summary>
        /// Asks for the latest version record for a fixed platform and client id pair.
        /// </summary>
        public async Task<ValnotecResponse<ValnotecVersions>> GetValnotecVersions()
        {
            try
            {
                // The collection expression creates an empty dictionary, and its two entries
                // become the request body.
                Dictionary<string, object> data = [];
                data["platform"] = "pc";
                data["clientId"] = "valnotec";

                var path = "/api/server/version/last";

                return await this.PostDataAsync<ValnotecVersions>(path, data);
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into null rather than a response object, so
                // callers must check for null as well as the status code.
                logger.Error("GetValnotecVersions:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 获取病例列表
        /// </summary>
        /// <returns></returns>
        [Obsolete("已弃用，获取当前登录者的所有云端病例")]
        public async Task<ValnotecResponse<PatientcaseDto[]>> GetPatientcasesAsync()
        {
            var path = $"/api/server/valnotec/patientcase/all";
            return await this.GetDataAsync<PatientcaseDto[]>(path);
        }

        /// <summary>
        /// 获取病例
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<PatientcaseDto> GetPatientcaseAsync(Guid id)
        {
            // The id is interpolated in Guid's default hyphenated form, and the case comes back
            // unwrapped, without a status code.
            var path = $"/api/server/valnotec/patientcase?patientcaseId={id}";
            return await this.GetAsync<PatientcaseDto>(path);
        }

        /// <summary>
        /// 创建病例
        /// </summary>
        /// <param name="name"></param>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public async Task<PatientcaseDto> InsertPatientcaseAsync(string name, Guid? folderId = null)
        {
            var path = $"/api/server/valnotec/patientcase";

            // The cast to object lets the two anonymous types share one conditional expression,
            // which would not compile without it. With no folder, the body leaves out directoryId
            // entirely instead of sending it as null.
            var data = folderId == null ? (object)new { name = name } : new { directoryId = folderId, name = name };

            return await PostAsync<PatientcaseDto>(path, data);
        }
        /// <summary>
        /// 更新病例
        /// </summary>
        /// <param name="patientcase"></param>
        /// <returns></returns>
        [Obsolete("更新病例")]
        public async Task<ValnotecResponse> UpdatePatientcaseAsync(PatientcaseDto patientcase)
        {
            // Null is rejected before any request is built, and the whole DTO is posted as the
            // body.
            if (patientcase == null) throw new ArgumentNullException(nameof(patientcase));

            var path = $"/api/server/valnotec/patientcase/update";
            return await PostDataAsync<object>(path, patientcase);
        }

        /// <summary>
        /// 删除病例
        /// </summary>
        /// <param name="patientcase"></param>
        /// <returns></returns>
        [Obsolete("删除病例")]
        public async Task<ValnotecResponse> DeletePatientcaseAsync(PatientcaseDto patientcase)
        {
            if (patientcase == null) throw new ArgumentNullException(nameof(patientcase));

            var path = $"/api/server/valnotec/patientcase/delete";
            // Only the Id property of the DTO is sent; its other fields do not reach the server.
            var data = new { id = patientcase.Id };
            return await PostDataAsync<object>(path, data);
        }
        /// <summary>
        /// 删除病例
        /// </summary>
        /// <param name="patientcaseId"></param>
        /// <returns></returns>
        public async Task<ValnotecResponse> DeletePatientcaseAsync(Guid patientcaseId)
        {
            // Uses the same route and body shape as the DTO overload, for callers that hold only
            // the id.
            var path = $"/api/server/valnotec/patientcase/delete";
            var data = new { id = patientcaseId };
            return await PostDataAsync<object>(path, data);
        }

        #region  病例详情

        /// <summary>
        /// 病例详等
        /// </summary>
        /// <param name="patientcaseId"></param>
        /// <returns></returns>
        public async Task<ValnotecResponse<PatientcaseDetailDto>> GetPatientcaseDetailAsync(Guid patientcaseId)
        {
            var path = $"/api/server/valnotec/patientcasedetail?patientcaseId={patientcaseId}";
            return await this.GetDataAsync<PatientcaseDetailDto>(path);
        }

        /// <summary>
        /// 保存病例详情
        /// </summary>
        /// <param name="patient"></param>
        internal async Task<ValnotecResponse<PatientcaseDto>> PutPatientcaseDetailAsync(PatientcaseDetailPutRequest patient)
        {
            // The saved detail goes out as the body, and the response is read as a PatientcaseDto
            // rather than as a detail DTO.
            var path = $"/api/server/valnotec/patientcasedetail";
            return await this.PostDataAsync<PatientcaseDto>(path, patient);
        }

        #endregion

        #region 病例目录

        /// <summary>
        /// 获取病例目录
        /// </summary>
        /// <param name="ancestorId">获取它下属一级的病例目录，为空则获取根目录下一级的病例目录</param>
        /// <returns></returns>
        public async Task<ValnotecResponse<PatientDirDto>> GetPatientcaseDirectoryAsync(PatientDirType dirType, Guid? ancestorId, CancellationToken token = default)
        {
            // The enum is sent as its number. For example, a dirType whose value is 1 gives
            // directory?caseType=1, and a non-null ancestorId then adds &directoryId= followed by
            // the id.
            var casetype = (int)dirType;
            var directoryPath = $"/api/server/valnotec/patientcase/directory?caseType={casetype}";
            if(ancestorId != null)
            {
                // This parameter is joined with & because caseType has already opened the query
                // string.
                directoryPath += $"&directoryId={ancestorId}";
            }
            return await this.GetDataAsync<PatientDirDto>(directoryPath, token);
        }
        /// <summary>
        /// 创建一个病例目录
        /// </summary>
        /// <param name="ancestorId"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public async Task<ValnotecResponse<PatientDirDto>> CreatePatientcaseDirectory(Guid ancestorId, string name, CancellationToken token = default)
        {

            // Only null is rejected here; an empty or blank name still goes to the server.
            if (name == null) throw new ArgumentNullException(nameof(name), "目录名称不能为空");

            // ancestorId is not nullable, so every directory created through this method has an
            // explicit parent.
            var data = new { name = name, parentDirectoryId = ancestorId };

            var path = "/api/server/valnotec/patientcase/directory";

            return await this.PostDataAsync<PatientDirDto>(path, data, token);
        }
        /// <summary>
        /// 删除一个病例目录
        /// </summary>
        /// <param name="directoryId"></param>
        /// <returns></returns>
        public async Task<ValnotecResponse> DeletePatientcaseDirectory(Guid directoryId, CancellationToken token = default)
        {

            // The single id is wrapped in a one-element array so the batch-delete route can serve
            // a single delete.
            var data = new { ids = new Guid[] { directoryId } };

            var path = "/api/server/valnotec/patientcase/directory/batchdelete";

            return await this.PostDataAsync<object>(path, data, token);
        }
        /// <summary>
        /// 编辑病例目录信息（目录名称，父目录id，目录Id）
        /// </summary>
        /// <param name="patientDir"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<ValnotecResponse> UpdatePatientDirAsync(PatientDirDto patientDir, CancellationToken token = default)
        {
            var path = "/api/server/valnotec/patientcase/directory/update";
            // All three fields are sent on every update, so a rename also resends the parent and a
            // move also resends the name. A null patientDir throws NullReferenceException when
            // Name is read, before any request is made.
            var data = new { name = patientDir.Name, parentDirectoryId = patientDir.ParentDirectoryId, directoryId = patientDir.DirectoryId };
            return await this.PostDataAsync<object>(path, data, token);
        }
        #endregion

        #region 病例资源库

        /// <summary>
        /// 获取病例资源目录
        /// </summary>
        /// <param name="ancestorId">获取它下属一级的病例目录，为空则获取根目录下一级的病例目录</param>
        /// <returns></returns>
        [Obsolete("获取资源目录")]
        public async Task<ValnotecResponse<PatientDirDto>> GetAssetDirectoryAsync(Guid? ancestorId, CancellationToken token = default)
        {
            string directoryPath = "/api/server/valnotec/file/directory";
            if (ancestorId != null)
            {
                // Joined with ? because directoryId is the only query parameter this route
                // receives.
                directoryPath += $"?directoryId={ancestorId}";
            }
            return await this.GetDataAsync<PatientDirDto>(directoryPath, token);
        }
        /// <summary>
        /// 创建一个病例资源库目录
        /// </summary>
        /// <param name="ancestorId"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        [Obsolete("创建资源目录")]
        public async Task<ValnotecResponse<PatientDirDto>> CreateAssetDirectoryAsync(Guid ancestorId, string name, CancellationToken token = default)
        {

            if (name == null) throw new ArgumentNullException(nameof(name), "目录名称不能为空");

            var data = new { name = name, parentDirectoryId = ancestorId };

            var path = "/api/server/valnotec/file/directory";

            return await this.PostDataAsync<PatientDirDto>(path, data, token);
        }

        #endregion

        /// <summary>
        /// 给病例重命名（只能通过病例Id修改病例名称）
        /// </summary>
        /// <param name="caseId">病例Id</param>
        /// <param name="name">病例名称</param>
        public async Task<ValnotecResponse> CaseRenameAsync(Guid caseId, string name, CancellationToken token = default)
        {
            // The case is addressed only by its id. The new name is sent as given, with no null or
            // empty check.
            var request = new { id = caseId, name = name };
            var path = "/api/server/valnotec/patientcase/rename";
            return await this.PostDataAsync<object>(path, request, token);
        }
        /// <summary>
        /// 搜索病例
        /// </summary>
        /// <param name="pcType">病例库类型（0-病例，1-会诊)</param>
        /// <param name="searchText">病例名称</param>
        public async Task<ValnotecResponse<PatientDirPatientcase[]>> SearchPatientcase(PatientDirType pcType, string searchText)
        {
            var casetype = (int)pcType;
            // The free-text name is escaped with Uri.EscapeDataString, so spaces, ampersands and
            // non-ASCII characters survive the query string. A null searchText throws
            // ArgumentNullException there, before any request.
            var path = $"/api/server/valnotec/patientcase/name?caseType={casetype}&name={Uri.EscapeDataString(searchText)}";

            return await this.GetDataAsync<PatientDirPatientcase[]>(path);
        }
        /// <summary>
        /// 获取病例资源目录
        /// </summary>
        /// <param name="dirType"></param>
        /// <returns></returns>
        public async Task<ValnotecResponse<VALNOTEC.Client.Models.RemoteDirNodeResponse>> GetRemoteDirectoryAsync(RemoteDirType dirType)
        {
            var directoryType = (int)dirType;
            // Loads the whole directory tree of one type in a single request, with the enum again
            // sent as its number.
            var path = $"/api/server/valnotec/file/directory/all?directoryType={directoryType}";
            return await this.GetDataAsync<Client.Models.RemoteDirNodeResponse>(path);
        }

        public async Task<ValnotecResponse> MovePatientDirAsync(Guid caseId, Guid dirId)
        {
            // Moves the case into the given directory by posting both ids together.
            var data = new { caseId = caseId, directoryId = dirId };
            var path = "/api/server/valnotec/patientcase/move";
            return await this.PostDataAsync<object>(path, data);

        }


        /// <summary>
        /// 根据资源文件类型查询病例资源
        /// </summary>
        /// <param name="fileType">资源类型(0-病例，1-视频，2-图片）</param>
        /// 
        public async Task<ValnotecResponse<List<AssetFileInfo>>> SearchMaterialAssetByFileType(AssetResourceType fileType, CancellationToken token = default)
        {
            var path = $"/api/server/valnotec/resource/fileType?fileType={(int)fileType}";
            return await this.GetDataAsync<List<AssetFileInfo>>(path, token);
        }
        /// <summary>
        /// 根据资源文件名称查询病例资源
        /// </summary>
        /// <param name="fileName">资源名称</param>
        /// 
        public async Task<ValnotecResponse<List<AssetFileInfo>>> SearchMaterialAssetByFileName(string fileName, CancellationToken token = default)
        {
            // Built by concatenation with the escaped name, so a null fileName throws
            // ArgumentNullException before the request is sent.
            var path = "/api/server/valnotec/resource/name?name=" + Uri.EscapeDataString(fileName);
            return await this.GetDataAsync<List<AssetFileInfo>>(path, token);
        }

        /// <summary>
        /// 获取病例资源库目录
        /// </summary>
        /// <param name="directoryId">资源库目录id，id为空时获取顶层目录</param>
        /// <returns></returns>
        public async Task<ValnotecResponse<AssetLibraryDirDto>> GetMaterialLibraryDirectory(Guid? directoryId = null, CancellationToken token = default)
        {
            // The parameter is always present. A null directoryId interpolates as nothing, so the
            // query then ends in directoryId= with no value.
            var path = $"/api/server/valnotec/file/directory?directoryId={directoryId}";
            return await this.GetDataAsync<AssetLibraryDirDto>(path, token);
        }

        /// <summary>
        /// 创建资源库目录
        /// </summary>
        /// <param name="name">创建资源库目录名称</param>
        /// <param name="parentDirectoryId">父目录ID 不为空时在指定的父目录下创建，否则创建顶层目录</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<ValnotecResponse<AssetLibraryDirDto>> CreateMaterialLibraryDir(string name, Guid? parentDirectoryId = null, CancellationToken token = default)
        {
            var path = "/api/server/valnotec/file/directory";
            // parentDirectoryId stays a property of the body even when it is null.
            var data = new { name = name, parentDirectoryId = parentDirectoryId };
            return await this.PostDataAsync<AssetLibraryDirDto>(path, data, token);
        }

        /// <summary>
        /// 批量删除资源库目录
        /// </summary>
        /// <param name="guids">资源库目录ID</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<ValnotecResponse<AssetLibraryDirDto>> DelMaterialLibraryDir(Guid[] guids, CancellationToken token = default)
        {
            var path = "/api/server/valnotec/file/directory/batchdelete";
            // All ids go in one request under the ids key, the same body shape
            // DeletePatientcaseDirectory builds for a single id.
            var data = new { ids = guids };
            return await this.PostDataAsync<AssetLibraryDirDto>(path, data, token);
        }

        /// <summary>
        /// 修改资源库目录名称
        /// </summary>
        /// <param name="name">资源库目录名名称</param>
        /// <param name="parentDirectoryId">父目录ID 不为空时在指定的父目录下创建，否则创建顶层目录</param>
        /// <param name="directoryId">修改资源库目录ID</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<ValnotecResponse<AssetLibraryDirDto>> RenameMaterialLibraryDir(string name, Guid? parentDirectoryId, Guid directoryId, CancellationToken token = default)
        {
            var path = "/api/server/valnotec/file/directory/update";
            // Name, parent and id are always sent together, as in UpdatePatientDirAsync, so the
            // parent is sent on every rename, null included.
            var data = new { name = name, parentDirectoryId = parentDirectoryId, directoryId = directoryId };
            return await this.PostDataAsync<AssetLibraryDirDto>(path, data, token);
        }

        /// <summary>
        /// 获取病例资源文件
        /// </summary>
        /// <param name="resourceId">资源文件id</param>
        /// <returns></returns>
        public async Task<List<AssetFileInfo>> GetMaterialAssetFile(Guid resourceId, CancellationToken token = default)
        {
            var path = $"/api/server/valnotec/resource?resourceId={resourceId}";
            // Returns the list unwrapped, with no status code to inspect.
            return await this.GetAsync<List<AssetFileInfo>>(path, token);
        }

        /// <summary>
        /// 获取资源库目录下的资源
        /// </summary>
        /// <param name="fileDirectoryId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<AssetLibraryDirDto[]> GetMaterialAssets(Guid? fileDirectoryId = null, CancellationToken token = default)
        {
            // As in GetMaterialLibraryDirectory, a null fileDirectoryId leaves the query parameter
            // without a value.
            var path = $"api/server/valnotec/resource/directoryid?fileDirectoryId={fileDirectoryId}";
            return await this.GetAsync<AssetLibraryDirDto[]>(path, token);
        }

        /// <summary>
        /// 创建 病例素材资源文件
        /// </summary>
        /// <param name="fileCosKey"></param>
        /// <param name="name"></param>
        /// <param name="assetResourceType"></param>
        /// <param name="fileSize"></param>
        /// <param name="directoryId"></param>
        /// <param name="duration"></param>
        /// <param name="thumbnailCosKey"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<ValnotecResponse<AssetFileInfo>> CreateMaterialAssetFile(string fileCosKey, string name, AssetResourceType assetResourceType, int? fileSize, Guid directoryId, double? duration, string? thumbnailCosKey = null, CancellationToken token = default)
        {

            var path = "/api/server/valnotec/resource";
            // The enum is sent as its integer under resourceType. fileSize, duration and
            // thumbnailCosKey are properties of the body whether or not they have values.
            var data = new { fileCosKey = fileCosKey, name = name, resourceType = (int)assetResourceType, fileSize = fileSize, directoryId = directoryId, duration = duration, thumbnailCosKey = thumbnailCosKey };
            return await this.PostDataAsync<AssetFileInfo>(path, data, token);
        }

        /// <summary>
        /// 修改解挂病例素材
        /// </summary>
        /// <param name="fileUrl"></param>
        /// <param name="name"></param>
        /// <param name="assetType"></param>
        /// <param name="fileSize"></param>
        /// <param name="directoryId"></param>
        /// <param name="resourceId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<ValnotecResponse<AssetLibraryDirDto>> UpdateMaterialAssetFile(string fileUrl, string name, AssetResourceType assetType, int? fileSize, Guid directoryId, Guid resourceId, CancellationToken token = default)
        {
            var path = "/api/server/valnotec/resource/update";
            // The fileUrl argument is sent under the fileCosKey name, the same key
            // CreateMaterialAssetFile uses. The fileSize projection takes its name from the
            // parameter.
            var data = new { fileCosKey = fileUrl, name = name, resourceType = (int)assetType, fileSize, directoryId = directoryId, resourceId = resourceId };
            return await this.PostDataAsync<AssetLibraryDirDto>(path, data, token);
        }

        /// <summary>
        /// 删除病例素材资源文件
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<ValnotecResponse<AssetLibraryDirDto>> DelMaterialAssetFile(Guid? guid, CancellationToken token = default)
        {
            var path = "/api/server/valnotec/resource/delete";
            // The nullable id is sent exactly as given, under the id key.
            var data = new { id = guid };
            return await this.PostDataAsync<AssetLibraryDirDto>(path, data, token);
        }

        public async Task<ValnotecResponse> CreateRemotePackPatientcaseAsync(Guid? dirId, Guid caseId, string caseName)
        {

            // Posts the case id, its name and a target directory id, which may be null.
            var data = new { directoryId = dirId, caseId = caseId, name = caseName };
            var path = "/api/server/valnotec/patientcase/download";

            return await this.PostDataAsync<object>(path, data);
        }
        /// <summary>
        /// 获取病例的评论数据
        /// </summary>
        /// <param name="patientcaseId"></param>
        /// <returns></returns>
        public async Task<ValnotecResponse<PatientcaseCommentDto>> GetCaseCommentAsync(Guid patientcaseId, Guid? thumbtackId)
        {
            // Requests one fixed page of up to 999 comments starting at index 0. No later pages
            // are ever requested.
            var path = $"/api/server/valnotec/comment/page?patientcaseId={patientcaseId}&pageIndex=0&pageSize=999";
            if (thumbtackId != null)
            {
                // The thumbtack filter is added only when an id is given. Its key is spelled
                // thunmbtackId, the same key PostCaseCommentAsync sends.
                path += $"&thunmbtackId={thumbtackId}";
            }
            return await this.GetDataAsync<PatientcaseCommentDto>(path);
        }
        /// <summary>
        /// 新增病例评论
        /// </summary>
        /// <param name="content"></param>
        public async Task<ValnotecResponse<CommentItem>> PostCaseCommentAsync(Guid patientcaseId, string content, Guid? thumbTackId)
        {
            var path = $"/api/server/valnotec/comment";
            // As in InsertPatientcaseAsync, the object cast joins two anonymous types. A null
            // thumbTackId leaves the key out of the body rather than sending null.
            var data = thumbTackId == null ? (object)new { patientcaseId = patientcaseId, contentText = content } : new { patientcaseId = patientcaseId, contentText = content, thunmbtackId = thumbTackId };
            return await this.PostDataAsync<CommentItem>(path, data);
        }

        #region 处理器

        public async Task<ValnotecResponse<IEnumerable<ProcessorDto>>> QueryProcessorsAsync()
        {
            var path = $"/api/server/valnotec/processor/all";
            return await this.GetDataAsync<IEnumerable<ProcessorDto>>(path);
        }

        public async Task<ValnotecResponse> DeleteProcessorAsync(Guid id)
        {
            var path = $"/api/server/valnotec/processor/delete";
            // new { id } takes its property name from the parameter, so the body carries a single
            // id property.
            var data = new { id };
            return await this.PostDataAsync<ValnotecResponse>(path, data);
        }

        /// <summary>
        /// 上传数据采集
        /// </summary>
        /// <returns></returns>
        public async Task UploadDataCaptureFile()
        {
            //1. 上传文件
            string uploadUrl = $"/api/server/metric/upload";
            // The path comes from Bag.AppDataCaptureFile, and the file is sent as text/plain.
            string filePath = Bag.AppDataCaptureFile;
            // The delete that follows runs only after this await completes without throwing, so a
            // failed upload leaves the local file on disk.
            await this.UploadFileAsync(uploadUrl, filePath, "text/plain");
            //2. 上传成功后，删除本地文件
            File.Delete(filePath);
        }
        #endregion

        #region 瞬间
        /// <summary>
        /// 创建瞬间
        /// </summary>
        /// <returns></returns>
        public async Task CreateMomentAsync(string video, string title, string content, FileInfo videoFile, string? thumbnail = null, Guid? patientcaseId = null,int videoDuration=30)
        {

            // The video size is read from the local file rather than passed in. A missing file or
            // a null videoFile throws here, before any request.
            var data = new
            {
                thumbnail = thumbnail,
                video = video,
                content = content,
                title = title,
                videoSize = videoFile.Length,
                patientcaseId = patientcaseId?.ToString(),
                videoDuration = videoDuration
        };
            // The response is read as object and discarded, so the method reports nothing beyond
            // completing or throwing.
            await this.PostAsync<object>($"/api/server/moment", data);
        }

        #endregion

        #region 软件授权和版本更新

        /// <summary>
        /// 检查应用授权
        /// </summary>
        /// <param name="token"></param>
        /// <returns>授权失败返回空对象，服务器错误返回原对象</returns>
        public async Task<AppAuthResponse> CheckAppAuth(CancellationToken token = default)
        {
            try
            {
                await Task.CompletedTask;
                // AppVersion and AuthAppKey come from application settings and are interpolated as
                // they are. Use and Platform are fixed values.
                var authUri = $"/api/server/auth/app-manage?Version={Properties.Settings.Default.AppVersion}&Firm={Properties.Settings.Default.AuthAppKey}&Use=VALNOTEC&Platform=1";

                return await this.GetAsync<AppAuthResponse>(authUri, token);
            }
            catch (Exception)
            {
                // Any exception, including one raised on cancellation, produces a response with
                // both AppAuth and LogoAuth set to true instead of being rethrown.
                return new AppAuthResponse() { AppAuth = true, LogoAuth = true };
            }
        }

        /// <summary>
        /// 检测是否有新版
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<VersionResponse?> CheckAppUpdate(CancellationToken token = default)
        {
            try
            {
                var versionUri = "/api/server/console/version/lastest";
                // The request identifies the app by AppKey and AppCode from settings, with
                // platform fixed at 1.
                var data = new
                {
                    appKey = Properties.Settings.Default.AppKey,
                    appCode = Properties.Settings.Default.AppCode,
                    platform = 1
                };

                return await this.PostAsync<VersionResponse>(versionUri, data, token);
            }
            catch
            {
                // Every exception, cancellation included, becomes null, so callers must test for
                // null before using the result.
                return null;
            }
        }
        #endregion
    }
}
