/*
 * Wraps the server's access-code endpoints. Each method builds a RestRequest for a path under
 * access/, sends it through Utilities.ExecuteAsync with the caller's Connection, and converts the
 * reply with one of the Utilities parsers. Reads and creates return parsed AccessCodeResponse
 * data. Delete returns a bool result that is true on 200 or 202. The access-code id travels in the
 * URL path, and only CreateAccessCode sends a JSON body.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Installer.Models.Responses;
using RestSharp;

namespace Installer.Client.ApiClient
{
    public static class ApiAccess
    {
        /// <summary>
        /// True only for ResultType.Success. A 200 with an empty body (Empty), a 404 or any other
        /// error status all give false.
        /// </summary>
        public static async Task<bool> Exists(Guid accessCodeId, Connection conn)
        {
            var result = await GetAccessCode(accessCodeId, conn);
            return result.Code == ResultType.Success;
        }

        public static async Task<ApiResult<AccessCodeResponse>> GetAccessCode(Guid accessCodeId, Connection conn)
        {
            var request = new RestRequest($"access/get/{accessCodeId}", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<AccessCodeResponse>(result);
        }

        public static async Task<ApiResult<List<AccessCodeResponse>>> GetAllAccessCodes(Connection conn)
        {
            var request = new RestRequest("access/get/all", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<List<AccessCodeResponse>>(result);
        }

        public static async Task<ApiResult<AccessCodeResponse>> CreateAccessCode(AccessCodeResponse code, Connection conn)
        {
            var request = new RestRequest("access/create", Method.Post);
            Utilities.AddJsonToRequest(request, code);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<AccessCodeResponse>(result);
        }

        /// <summary>
        /// A 204 or any status other than 200 or 202 gives Value false, with a Code taken from
        /// Utilities.GetError.
        /// </summary>
        public static async Task<ApiResult<bool>> DeleteAccessCode(Guid accessCodeId, Connection conn)
        {
            var request = new RestRequest($"access/delete/{accessCodeId}", Method.Delete);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseBoolResult(result);
        }
    }
}
