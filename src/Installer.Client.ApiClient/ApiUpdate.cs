/*
 * Posts a GetUpdateRequest as a JSON body to the update endpoint and parses the reply into a
 * GetUpdateResponse. A 200 with no body is reported as Empty.
 */
using System;
using System.Threading.Tasks;
using Installer.Models.Requests;
using Installer.Models.Responses;
using RestSharp;

namespace Installer.Client.ApiClient
{
    public static class ApiUpdate
    {
        public static async Task<ApiResult<GetUpdateResponse>> CheckUpdate(GetUpdateRequest uReq, Connection conn)
        {
            var request = new RestRequest("update/get/update", Method.Post);
            Utilities.AddJsonToRequest(request, uReq);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<GetUpdateResponse>(result);
        }
    }
}
