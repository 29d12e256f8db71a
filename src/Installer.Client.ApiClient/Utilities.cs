/*
 * Shared plumbing for the Api* classes. A RestClient is created per call from a Connection, with
 * the API key as a default header. Requests are sent synchronously or asynchronously, responses
 * are converted into ApiResult values, and files are streamed to disk. The Sharpunits Json
 * serializer handles both request bodies and response parsing. One download path uses HttpClient
 * directly so it can report progress while copying, and GetApiKey reads a key from the environment
 * independently of Connection.
 */
using Sharpunits.Serialization;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RestSharp;
using Installer.Models;
using Installer.Models.Responses;

namespace Installer.Client.ApiClient
{
    public static class Utilities
    {
        private const string ApiKeyName = "apiKey";

        /// <summary>
        /// Builds a fresh client for each call, and callers dispose it with using, so no connection
        /// state carries over between requests. The key goes out under the header name apiKey.
        /// </summary>
        public static RestClient GetClient(Connection conn)
        {
            var client = new RestClient(conn.Url);
            client.AddDefaultHeader(ApiKeyName, conn.ApiKey);
            return client;
        }
        
        public static void AddJsonToRequest<T>(RestRequest req, T obj)
        {
            var json = Json.Serialize(obj);
            req.AddStringBody(json, DataFormat.Json);
        }

        /// <summary>
        /// Blocks the calling thread until the async send completes. It returns the raw response
        /// with no status checks.
        /// </summary>
        public static RestResponse Execute(RestRequest request, Connection conn)
        {
            using var client = GetClient(conn);
            var task = client.ExecuteAsync(request);
            return task.GetAwaiter().GetResult();
        }
        
        /// <summary>
        /// The await must finish before the using scope disposes the client, which is why the task
        /// is awaited here rather than returned directly.
        /// </summary>
        public static async Task<RestResponse> ExecuteAsync(RestRequest request, Connection conn)
        {
            using var client = GetClient(conn);
            return await client.ExecuteAsync(request);
        }

        public static void DownloadFile(string path, RestRequest request, Connection conn)
        {
            using var client = GetClient(conn);
            using var stream = client.DownloadStreamAsync(request).GetAwaiter().GetResult();
            // A null stream returns before File.Create, so no empty file is left behind. Otherwise
            // any existing file at path is overwritten.
            if (stream == null) return;
            using var writer = System.IO.File.Create(path);
            stream.CopyTo(writer);
            writer.Flush();
            writer.Close();
        }
        
        public static async Task DownloadFileAsync(string path, RestRequest request, Connection conn)
        {
            using var client = GetClient(conn);
            // Same steps as DownloadFile, but awaited. The file is created only when a stream
            // arrives.
            using var stream = await client.DownloadStreamAsync(request);
            if (stream != null)
            {
                using var writer = System.IO.File.Create(path);
                stream.CopyTo(writer);
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Unlike the RestSharp helpers, this prefixes the uri with api/ relative to conn.Url.
        /// ResponseHeadersRead lets the body stream in chunks instead of being buffered whole. The
        /// result is true only for a success status with the file present after writing.
        /// </summary>
        public static async Task<bool> DownloadWithProgressAsync(string uri, string path, Connection conn, IProgress<ProgressData> progress)
        {
            using var httpClient = new HttpClient()
            {
                BaseAddress = new Uri(conn.Url)
            };
            
            httpClient.DefaultRequestHeaders.Add(ApiKeyName, conn.ApiKey);
            
            // The target file is created before the request is sent, so the failure branch must
            // close it and then delete it.
            using var writer = System.IO.File.Create(path);
            using var httpResponse = await httpClient.GetAsync("api/" + uri, HttpCompletionOption.ResponseHeadersRead);
            var length = httpResponse.Content.Headers.ContentLength;
            if (httpResponse.IsSuccessStatusCode)
            {
                using var stream = await httpResponse.Content.ReadAsStreamAsync();
                // Copies in 65,536-byte chunks. The loop ends when Read returns 0 at the end of
                // the stream.
                var chunks = new byte[0x10000];
                int count;
                long totalReceived = 0;

                while ((count = stream.Read(chunks, 0, chunks.Length)) > 0)
                {
                    totalReceived += count;
                    // Progress is reported in whole units of 1,000,000 bytes, truncated: after
                    // 2,500,000 of 10,000,000 bytes it reports 2 of 10. A missing Content-Length
                    // reports a total of 0, and each chunk is reported before it is written.
                    progress.Report(new ProgressData((int)(totalReceived / 1000000), (int)((length ?? 0) / 1000000), ""));
                    writer.Write(chunks,0,count);
                }

                writer.Flush();
                writer.Close();

                return System.IO.File.Exists(path);
            }
            else
            {
                // The file must be closed before File.Delete can remove it.
                writer.Close();
                System.IO.File.Delete(path);
            
                return false;
            }
        }
        
        /// <summary>
        /// Only 200 and 202 count as true. Any other status, such as 204, yields Value false with
        /// Code from GetError, which in that case is Error.
        /// </summary>
        public static ApiResult<bool> ParseBoolResult(RestResponse response)
        {
            if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Accepted)
            {
                return ApiResult.Create(true);
            }
            else
            {
                return ApiResult.CreateFromHttp<bool>(response.StatusCode);
            }
        }
        
        /// <summary>
        /// There are three outcomes. A 200 with a zero Content-Length gives Empty with a default
        /// value; any other 200 deserializes the body; every other status gives a default value and
        /// a code from GetError.
        /// </summary>
        public static ApiResult<T> ParseJSONResult<T>(RestResponse response)
        {
            // A null ContentLength does not match is 0, so that response falls through to
            // deserialization.
            if (response.StatusCode == HttpStatusCode.OK && response.ContentLength is 0)
            {
                return ApiResult.Create<T>(default, ResultType.Empty);
            }
            
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return ApiResult.Create(Json.Deserialize<T>(response.Content));
            }
            else
            {
                return ApiResult.CreateFromHttp<T>(response.StatusCode);
            }
        }

        /// <summary>
        /// Only 401 and 404 get their own codes. Everything else, including success statuses such
        /// as 200, maps to Error.
        /// </summary>
        public static ResultType GetError(HttpStatusCode statusCode)
        {
            return statusCode switch
            {
                HttpStatusCode.Unauthorized => ResultType.Unauthenticated,
                HttpStatusCode.NotFound => ResultType.NotFound,
                _ => ResultType.Error
            };
        }

        /// <summary>
        /// Checks the user scope, then the process scope, then the machine scope, and takes the
        /// first non-null value. Returns an empty string when none is set.
        /// </summary>
        public static string GetApiKey()
        {
            return GetEnvKey(System.EnvironmentVariableTarget.User)
                   ?? GetEnvKey(System.EnvironmentVariableTarget.Process)
                   ?? GetEnvKey(System.EnvironmentVariableTarget.Machine)
                   ?? "";
        }

        private static string? GetEnvKey(System.EnvironmentVariableTarget target)
        {
            return System.Environment.GetEnvironmentVariable("UPDATECTL_API_KEY", target);
        }
        

    }
}
