/*
 * Wraps three calls to a remote management API: importing a proxy bundle, reading a proxy's
 * revision list, and deploying one revision to an environment. Every call goes through Send, which
 * appends an org-relative path to the shared base URL and adds a Basic authorization header built
 * from environment variables. The upload and deploy calls block on the task and report only
 * whether the status code was a success. The read call returns null on failure.
 */
using ApiAccessLayer.Models;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;

namespace ApiAccessLayer
{
    public static class ApiCalls
    {
        static readonly string baseUrl = (Environment.GetEnvironmentVariable("APIGEE_URL") ?? "https://api.enterprise.apigee.com/v1") + "/organizations/";
        /// <summary>
        /// One client is shared by all calls, so per-request headers go on each request and not on
        /// the client.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        static Task<HttpResponseMessage> Send(HttpMethod method, string url, HttpContent content)
        {
            var request = new HttpRequestMessage(method, baseUrl + url) { Content = content };
            // The credentials are read again on every request, and an unset variable concatenates
            // as an empty string.
            var credentials = Environment.GetEnvironmentVariable("APIGEE_USERNAME") + ":" + Environment.GetEnvironmentVariable("APIGEE_PASSWORD");
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
            return client.SendAsync(request);
        }

        public static bool UploadApiProxyBundleToApigee(string org, string apiProxyName, string apiProxyZipPath)
        {
            var bundle = new ByteArrayContent(File.ReadAllBytes(apiProxyZipPath));
            bundle.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return Send(HttpMethod.Post, org + "/apis?action=import&name=" + apiProxyName, bundle).GetAwaiter().GetResult().IsSuccessStatusCode;
        }

        public static async Task<ApiProxyWithMetadata> GetApiProxyAsync(string org, string apiProxyName)
        {
            var response = await Send(HttpMethod.Get, org + "/apis/" + apiProxyName, null);
            // A failed status returns null instead of throwing, so callers must check for null.
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ApiProxyWithMetadata>() : null;
        }

        public static bool DeployApiProxy(string org, string env, string apiProxyName, string revision)
        {
            var url = org + "/environments/" + env + "/apis/" + apiProxyName + "/revisions/" + revision + "/deployments";
            return Send(HttpMethod.Post, url, null).GetAwaiter().GetResult().IsSuccessStatusCode;
        }
    }
}
