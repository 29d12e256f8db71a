/*
 * Wraps remote product, version and channel lookups in thin static methods. Each one takes a
 * connection from WebApi.GetConnection, calls the matching ApiClient method and turns any
 * non-Success result code into null. Callers therefore test for null instead of reading ApiResult
 * codes. Methods that take a nullable id also return null, without making a request, when the id
 * is missing.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Models.Responses;

namespace Installer.Client.Core.Api
{
    public static class Api
    {
        public static async Task<ProductResponse?> GetProduct(Guid? prodId)
        {
            // A missing id stops here, so no request is made and the caller gets the same null as
            // for a failed lookup.
            if (prodId is null) return null;
            var res = await ApiProduct.GetProduct((Guid)prodId, WebApi.GetConnection());
            if (res.Code != ApiClient.ResultType.Success) return null;
            return res.Value;
        }

        public static async Task<List<ProductResponse>?> GetProducts()
        {
            var res = await ApiProduct.GetAllProducts(WebApi.GetConnection());
            if (res.Code != ApiClient.ResultType.Success) return null;
            return res.Value;
        }

        public static async Task<ProductVersionResponse?> GetVersion(Guid? versId)
        {
            if (versId is null) return null;
            var res = await ApiVersion.GetVersion((Guid)versId, WebApi.GetConnection());
            if (res.Code != ApiClient.ResultType.Success) return null;
            return res.Value;
        }

        public static async Task<List<ProductVersionResponse>?> GetVersions()
        {
            var res = await ApiVersion.GetAllVersions(WebApi.GetConnection(), false);
            if (res.Code != ApiClient.ResultType.Success) return null;
            return res.Value;
        }

        /// <summary>
        /// Asks for the version that is current for this product on this channel. Unlike the
        /// single-item getters, both ids are required, so there is no early null return.
        /// </summary>
        public static async Task<ProductVersionResponse?> GetCurrent(Guid prodId, Guid chanId)
        {
            var res = await ApiProduct.GetCurrent(prodId, chanId, WebApi.GetConnection());
            if (res.Code != ApiClient.ResultType.Success) return null;
            return res.Value;
        }

        public static async Task<ChannelResponse?> GetChannel(Guid? chanId)
        {
            if (chanId is null) return null;
            var res = await ApiChannel.GetChannel((Guid)chanId, WebApi.GetConnection());
            if (res.Code != ApiClient.ResultType.Success) return null;
            return res.Value;
        }

        public static async Task<List<ChannelResponse>?> GetChannels()
        {
            var res = await ApiChannel.GetAllChannels(WebApi.GetConnection());
            if (res.Code != ApiClient.ResultType.Success) return null;
            return res.Value;
        }
    }
}
