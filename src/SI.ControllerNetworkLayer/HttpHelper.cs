/*
 * Uses one shared HttpClient that has no timeout of its own. Each call's deadline comes from a
 * CancellationTokenSource set to timeout milliseconds, so calls with different limits can share
 * the client.
 */
using Newtonsoft.Json;
using System.Text;

namespace SI.ControllerNetworkLayer
{
    /// <summary>
    /// HTTP 请求：以 JSON 发送请求体，返回应答内容；失败（拒绝、超时、非 2xx）返回 null
    /// </summary>
    public static class HttpHelper
    {
        private static readonly HttpClient client = new HttpClient() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public static string Send(HttpMethod method, string address, string path, object body, int timeout)
        {
            try
            {
                using CancellationTokenSource cancel = new CancellationTokenSource(timeout);
                HttpRequestMessage request = new HttpRequestMessage(method, $"http://{address}/{path}")
                {
                    Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
                };
                using HttpResponseMessage response = client.Send(request, cancel.Token);
                // The body is read whole as text; a 2xx answer with an empty body yields "", which
                // callers count as success.
                return response.IsSuccessStatusCode ? new StreamReader(response.Content.ReadAsStream()).ReadToEnd() : null;
            }
            catch (Exception)
            {
                // Timeout cancellation, refused connections and bad addresses all end here as
                // null.
                return null;
            }
        }
    }
}
