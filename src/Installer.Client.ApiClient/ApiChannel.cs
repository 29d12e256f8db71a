/*
 * Client calls for release channels: an existence check, fetch, list, create, delete, and the
 * current product versions on one channel or on all channels. Every method builds a RestRequest
 * under channel/, sends it through Utilities.ExecuteAsync with the caller's Connection, and turns
 * the reply into an ApiResult through the Utilities parsers. Callers therefore inspect
 * ApiResult.Code rather than HTTP statuses. Channel ids travel in the URL path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Installer.Models.Requests;
using Installer.Models.Responses;
using RestSharp;
using Sharpunits.Serialization;

namespace Installer.Client.ApiClient
{
    public static class ApiChannel
    {
        /// <summary>
        /// True only for ResultType.Success, so an empty 200 or any error status reads as a missing
        /// channel.
        /// </summary>
        public static async Task<bool> Exists(Guid channelId, Connection conn)
        {
            var result = await GetChannel(channelId, conn);
            return result.Code == ResultType.Success;
        }
       
        public static async Task<ApiResult<ChannelResponse>> GetChannel(Guid channelId, Connection conn)
        {
            var request = new RestRequest($"channel/get/{channelId}", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<ChannelResponse>(result);
        }

        public static async Task<ApiResult<List<ChannelResponse>>> GetAllChannels(Connection conn)
        {
            var request = new RestRequest("channel/get/all", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<List<ChannelResponse>>(result);
        }

        public static async Task<ApiResult<ChannelResponse>> CreateChannel(CreateChannelRequest channel, Connection conn)
        {
            // The request model is serialized with the same Json helper, and the resulting text is
            // handed to AddJsonBody. The other create calls use Utilities.AddJsonToRequest
            // instead.
            var request = new RestRequest("channel/create", Method.Post)
                .AddJsonBody(Json.Serialize(channel));
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<ChannelResponse>(result);
        }

        /// <summary>
        /// The result is true on 200 or 202. Otherwise Value is false and Code comes from GetError,
        /// for example NotFound for a 404.
        /// </summary>
        public static async Task<ApiResult<bool>> DeleteChannel(Guid channelId, Connection conn)
        {
            var request = new RestRequest($"channel/delete/{channelId}", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseBoolResult(result);
        }

        /// <summary>
        /// Returns current versions across every channel, whereas GetCurrentVersions narrows the
        /// list to one channel id in the path.
        /// </summary>
        public static async Task<ApiResult<List<ProductVersionResponse>>> GetAllCurrentVersions(Connection conn)
        {
            var request = new RestRequest("channel/get/versions/all", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<List<ProductVersionResponse>>(result);
        }

        public static async Task<ApiResult<List<ProductVersionResponse>>> GetCurrentVersions(Guid channelId, Connection conn)
        {
            var request = new RestRequest($"channel/get/versions/{channelId}", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<List<ProductVersionResponse>>(result);
        }

    }
}
