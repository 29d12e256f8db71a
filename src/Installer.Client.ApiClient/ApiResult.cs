/*
 * Represents each API call's outcome as an optional value plus a ResultType. The result is built
 * either from a parsed value, which defaults to Success, or from an HTTP status mapped by
 * Utilities.GetError.
 */
using System.Net;

namespace Installer.Client.ApiClient
{
    public class ApiResult<T>
    {
        public T? Value { get; set; }
        public ResultType Code { get; set; }
    }

    public static class ApiResult
    {
        /// <summary>
        /// With no argument the status is OK, which GetError maps to Error, so this factory never
        /// yields Success.
        /// </summary>
        public static ApiResult<T> CreateFromHttp<T>(HttpStatusCode status = HttpStatusCode.OK)
        {
            return new ApiResult<T>()
            {
                Value = default,
                Code = Utilities.GetError(status)
            };
        }

        public static ApiResult<T> Create<T>(T? obj, ResultType type = ResultType.Success)
        {
            return new ApiResult<T>()
            {
                Value = obj,
                Code = type
            };
        }

    }

    /// <summary>
    /// Empty, Unauthenticated and NotFound share their numbers with HTTP 200, 401 and 404, but
    /// statuses are converted through GetError, not by cast.
    /// </summary>
    public enum ResultType
    {
        Success     = 0,
        Error       = 1,
        Empty       = 200,
        Unauthenticated = 401,
        NotFound    = 404,
    }
}
