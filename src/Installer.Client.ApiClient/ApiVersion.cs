/*
 * Client calls for the version endpoints, grouped into core records, per-version files, and
 * comparison plus downloads. Each call builds a RestRequest, sends it with Utilities.ExecuteAsync
 * over the given Connection, and converts the reply with ParseJSONResult or ParseBoolResult, so
 * callers inspect ApiResult.Code rather than catching HTTP errors. Version and channel ids go in
 * the URL path, while file names, directories, hashes and logging ids go as request parameters.
 * Downloads bypass the parsers: single files stream to disk through RestSharp, and the
 * whole-version archive goes through the HttpClient progress path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Installer.Models;
using Installer.Models.Requests;
using Installer.Models.Responses;
using RestSharp;
using Sharpunits.Serialization;

namespace Installer.Client.ApiClient
{
    public static class ApiVersion
    {
        /// <summary>
        /// Success only. A 200 with an empty body is Empty and therefore false, like any error
        /// code.
        /// </summary>
        public static async Task<bool> Exists(Guid versionId, Connection conn)
        {
            var response = await GetVersion(versionId, conn);
            return response.Code == ResultType.Success;
        }
        
        #region core

        public static async Task<ApiResult<ProductVersionResponse>> GetVersion(Guid versionId, Connection conn)
        {
            var request = new RestRequest($"version/get/{versionId}", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<ProductVersionResponse>(result);
        }

        /// <summary>
        /// Resolves the product that owns a version, parsed as a ProductResponse from a 200.
        /// </summary>
        public static async Task<ApiResult<ProductResponse>> GetVersionProduct(Guid versionId, Connection conn)
        {
            var request = new RestRequest($"version/get/{versionId}/product", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<ProductResponse>(result);
        }

        /// <summary>
        /// archived is always added as a query parameter, so the default false is sent explicitly
        /// rather than omitted.
        /// </summary>
        public static async Task<ApiResult<List<ProductVersionResponse>>> GetAllVersions(Connection conn, bool archived = false)
        {
            var request = new RestRequest("version/get/all", Method.Get)
                .AddQueryParameter("archived", archived);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<List<ProductVersionResponse>>(result);
        }

        /// <summary>
        /// The three ids go as query parameters and no body is sent. The response is discarded, so
        /// the caller gets no indication of whether the server recorded the installation.
        /// </summary>
        public static async Task LogInstallation(Guid versionId, Guid channelId, Guid machineId, Connection conn)
        {
            var request = new RestRequest("version/log/install", Method.Post)
                .AddQueryParameter("versionId", versionId)
                .AddQueryParameter("channelId", channelId)
                .AddQueryParameter("machineId", machineId);
            await Utilities.ExecuteAsync(request, conn);
        }

        /// <summary>
        /// Records a move from currVersionId to newVersionId on one channel for one machine. As in
        /// LogInstallation, the reply is ignored.
        /// </summary>
        public static async Task LogUpdate(Guid currVersionId, Guid newVersionId, Guid channelId, Guid machineId, Connection conn)
        {
            var request = new RestRequest("version/log/update", Method.Post)
                .AddQueryParameter("currVersionId", currVersionId)
                .AddQueryParameter("newVersionId", newVersionId)
                .AddQueryParameter("channelId", channelId)
                .AddQueryParameter("machineId", machineId);
            await Utilities.ExecuteAsync(request, conn);
        }
        
        /// <summary>
        /// The request model is serialized into a JSON string body. A 200 reply is parsed as the
        /// created version.
        /// </summary>
        public static async Task<ApiResult<ProductVersionResponse>> CreateVersion(CreateVersionRequest version, Connection conn)
        {
            var request = new RestRequest("version/create", Method.Post);
            Utilities.AddJsonToRequest(request, version);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<ProductVersionResponse>(result);
        }

        /// <summary>
        /// Sends a DELETE for the version id. The result is true on 200 or 202; otherwise Value is
        /// false and the code comes from GetError.
        /// </summary>
        public static async Task<ApiResult<bool>> DeleteVersion(Guid versionId, Connection conn)
        {
            var request = new RestRequest($"version/delete/{versionId}", Method.Delete);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseBoolResult(result);
        }


        public static async Task<ApiResult<List<ReleaseResponse>>> GetReleases(Guid versionId, Connection conn)
        {
            var request = new RestRequest($"version/get/releases/{versionId}", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<List<ReleaseResponse>>(result);
        }

        /// <summary>
        /// Posts with no body; the version and channel ids in the path fully describe the release.
        /// The server's ReleaseResponse is parsed from a 200.
        /// </summary>
        public static async Task<ApiResult<ReleaseResponse>> Release(Guid versionId, Guid channelId, Connection conn)
        {
            var request = new RestRequest($"version/release/{versionId}/{channelId}", Method.Post);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<ReleaseResponse>(result);
        }

        /// <summary>
        /// Lists the channels linked to a version. An empty 200 body gives Empty rather than an
        /// empty list.
        /// </summary>
        public static async Task<ApiResult<List<ChannelResponse>>> GetChannels(Guid versionId, Connection conn)
        {
            var request = new RestRequest($"version/get/channels/{versionId}", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<List<ChannelResponse>>(result);
        }
        #endregion
        
        #region files

        /// <summary>
        /// directory and name together identify the file within the version. Both are always added,
        /// even when empty.
        /// </summary>
        public static async Task<ApiResult<FileResponse>> GetFile(Guid versionId, string dir, string name, Connection conn)
        {
            var request = new RestRequest($"version/file/get/{versionId}", Method.Get)
                .AddParameter("directory", dir)
                .AddParameter("name", name);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<FileResponse>(result);
        }

        public static async Task<ApiResult<List<FileResponse>>> GetAllFiles(Guid versionId, Connection conn)
        {
            var request = new RestRequest($"version/file/get/all/{versionId}", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<List<FileResponse>>(result);
        }

        /// <summary>
        /// Asks the server to copy one file from version fromId to version toId. name, directory
        /// and hash go as query parameters, and success means a 200 or 202.
        /// </summary>
        public static async Task<ApiResult<bool>> CopyFile(Guid fromId, Guid toId, string directory, string name, string hash, Connection conn)
        {
            var request = new RestRequest($"version/file/copy/{fromId}/{toId}", Method.Post)
                .AddQueryParameter("name", name)
                .AddQueryParameter("directory", directory)
                .AddQueryParameter("hash", hash);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseBoolResult(result);
        }
        
        /// <summary>
        /// file is a local path that RestSharp attaches as the multipart field named file. The
        /// reply is parsed as a JSON string, and a 200 with an empty body yields Empty.
        /// </summary>
        public static async Task<ApiResult<string>> AddFile(Guid versionId, string directory, string file, Connection conn)
        {
            var request = new RestRequest($"version/file/upload/{versionId}", Method.Post)
                .AddFile("file", file)
                .AddQueryParameter("directory", directory);
            var response = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<string>(response);
        }
        
        /// <summary>
        /// Posts with no body and reports only whether the server answered 200 or 202.
        /// </summary>
        public static async Task<ApiResult<bool>> CreateVersionArchive(Guid versionId, Connection conn) 
        {
            var request = new RestRequest($"version/file/create/archive/{versionId}", Method.Post);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseBoolResult(result);
        }
        
        /// <summary>
        /// Sends a DELETE to the purge path for the version; the result is true on 200 or 202.
        /// </summary>
        public static async Task<ApiResult<bool>> PurgeFiles(Guid versionId, Connection conn)
        {
            var request = new RestRequest($"version/file/purge/{versionId}", Method.Delete);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseBoolResult(result);
        }
        
        public static async Task<ApiResult<bool>> PurgeFilesAsync(Guid versionId, Connection conn)
        {
            var request = new RestRequest($"version/file/purge/{versionId}", Method.Delete);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseBoolResult(result);
        }
        
        /// <summary>
        /// Targets the delete/all path for the version, which is separate from the purge path. The
        /// result is true on 200 or 202.
        /// </summary>
        public static async Task<ApiResult<bool>> DeleteFiles(Guid versionId, Connection conn)
        {
            var request = new RestRequest($"version/file/delete/all/{versionId}", Method.Delete);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseBoolResult(result);
        }
        
        /// <summary>
        /// The file name goes under the parameter key file, not name as in GetFile. Keep the keys
        /// matched to the server when editing.
        /// </summary>
        public static async Task<ApiResult<bool>> DeleteFile(Guid versionId, string dir, string name, Connection conn)
        {
            var request = new RestRequest($"version/file/delete/{versionId}", Method.Delete)
                .AddParameter("file", name)
                .AddParameter("directory", dir);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseBoolResult(result);
        }

        #endregion
        
        #region advanced

        /// <summary>
        /// Ids appear in the path in the order old then new. The reply is parsed as the
        /// FileResponse list the server returns for the pair.
        /// </summary>
        public static async Task<ApiResult<List<FileResponse>>> Compare(Guid oldVersionId, Guid newVersionId, Connection conn)
        {
            var request = new RestRequest($"version/compare/{oldVersionId}/{newVersionId}", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<List<FileResponse>>(result);
        }

        /// <summary>
        /// Streams one file to path through Utilities.DownloadFileAsync. Nothing is parsed, and a
        /// null stream leaves no file behind.
        /// </summary>
        public static async Task DownloadFileAsync(Guid versionId, FileResponse file, string path, Connection conn)
        {
            var request = new RestRequest($"version/file/download/{versionId}", Method.Get)
                .AddParameter("name", file.Name);
            // An empty Directory is not sent, so only name reaches the server in that case.
            if (file.Directory != "")
                request.AddParameter("dir", file.Directory);
            await Utilities.DownloadFileAsync(path, request, conn);
        }

        /// <summary>
        /// Downloads the whole version archive with progress reports. The result is true only when
        /// the HTTP status is a success and the file exists afterwards.
        /// </summary>
        public static async Task<bool> DownloadVersionAsync(Guid versionId, string path, Connection conn, IProgress<ProgressData> progress)
        {
            return await Utilities.DownloadWithProgressAsync($"version/file/download/archive/{versionId}", path, conn, progress);

        }
        #endregion
    }
}
