/*
 * Client calls for the product endpoints: create, fetch, list and delete, dependency links between
 * products, and queries for a product's releases, its version ids and its current version on a
 * channel. Each method builds a RestRequest on a product/ path, sends it through
 * Utilities.ExecuteAsync with the caller's Connection, and converts the reply with ParseJSONResult
 * or ParseBoolResult. Product, dependency and channel ids travel in the URL path; only
 * CreateProduct sends a JSON body.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Installer.Models.Requests;
using Installer.Models.Responses;
using RestSharp;

namespace Installer.Client.ApiClient
{
    public static class ApiProduct
    {

        /// <summary>
        /// Fetches the full product and keeps only the result code. A 200 with no body is Empty, so
        /// it counts as absent just like a 404.
        /// </summary>
        public static async Task<bool> Exists(Guid productId, Connection conn)
        {
            var result = await GetProduct(productId, conn);
            return result.Code == ResultType.Success;
        }

        public static async Task<ApiResult<ProductResponse>> CreateProduct(CreateProductRequest product, Connection conn)
        {
            var request = new RestRequest("product/create", Method.Post);
            Utilities.AddJsonToRequest(request, product);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<ProductResponse>(result);
        }

        /// <summary>
        /// productId comes first in the path and neededId second. No body is sent, and the result
        /// is true on 200 or 202.
        /// </summary>
        public static async Task<ApiResult<bool>> RelateProduct(Guid productId, Guid neededId, Connection conn)
        {
            var request = new RestRequest($"product/relate/{productId}/{neededId}", Method.Post);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseBoolResult(result);
        }

        /// <summary>
        /// Uses the same id order as RelateProduct, on the unrelate path.
        /// </summary>
        public static async Task<ApiResult<bool>> UnrelateProduct(Guid productId, Guid neededId, Connection conn)
        {
            var request = new RestRequest($"product/unrelate/{productId}/{neededId}", Method.Post);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseBoolResult(result);
        }
        
        public static async Task<ApiResult<ProductResponse>> GetProduct(Guid productId, Connection conn)
        {
            var request = new RestRequest($"product/get/{productId}", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<ProductResponse>(result);
        }

        public static async Task<ApiResult<List<ProductResponse>>> GetAllProducts(Connection conn)
        {
            var request = new RestRequest("product/get/all", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<List<ProductResponse>>(result);
        }

        public static async Task<ApiResult<bool>> DeleteProduct(Guid productId, Connection conn)
        {
            var request = new RestRequest($"product/delete/{productId}", Method.Delete);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseBoolResult(result);
        }

        /// <summary>
        /// Lists the release records of one product. An empty 200 body gives Empty with a default
        /// Value rather than an empty list.
        /// </summary>
        public static async Task<ApiResult<List<ReleaseResponse>>> GetReleases(Guid productId, Connection conn)
        {
            var request = new RestRequest($"product/get/releases/{productId}", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<List<ReleaseResponse>>(result);
        }

        /// <summary>
        /// Only version ids come back, not version records. Details need a separate call, such as
        /// ApiVersion.GetVersion.
        /// </summary>
        public static async Task<ApiResult<IEnumerable<Guid>>> GetVersions(Guid productId, Connection conn)
        {
            var request = new RestRequest($"product/get/versions/{productId}", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<IEnumerable<Guid>>(result);
        }

        /// <summary>
        /// Asks for the one version that is current for this product on the given channel. A 200
        /// with no body gives ResultType.Empty with a default Value.
        /// </summary>
        public static async Task<ApiResult<ProductVersionResponse>> GetCurrent(Guid productId, Guid channelId, Connection conn)
        {
            var request = new RestRequest($"product/get/current/{productId}/{channelId}", Method.Get);
            var result = await Utilities.ExecuteAsync(request, conn);
            return Utilities.ParseJSONResult<ProductVersionResponse>(result);
            
        }
    }
}
