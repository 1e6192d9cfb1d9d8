// 替身：MX 控制器、Mars 服务器和 UServer 都是本机没有的主机，本类在 127.0.0.1 的空闲端口上代替三者，
// 应答库调用的路由：按接收卡和地址把写入的字节存在内存，回读时返回（未写处为 0），按 id 存 bin，并记录每个请求。
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs
{
    /// <summary>
    /// MX 控制器、Mars 服务器和 UServer 的替身
    /// </summary>
    public class DeviceStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<(string Card, long Addr), byte> memory = new Dictionary<(string Card, long Addr), byte>();

        public DeviceStandIn()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://{Address}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Address { get; }

        /// <summary>
        /// 每个接收卡 id 收到的 bin
        /// </summary>
        public Dictionary<ulong, byte[]> Bins { get; } = new Dictionary<ulong, byte[]>();

        /// <summary>
        /// 收到的请求：路径和 JSON 请求体
        /// </summary>
        public List<(string Path, JObject Body)> Requests { get; } = new List<(string Path, JObject Body)>();

        public void Dispose() => listener.Close();

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                JObject body = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                Requests.Add((path, body));
                string answer = Answer(context.Request.HttpMethod + " " + path, body);
                context.Response.StatusCode = answer == null ? 404 : 200;
                byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        }

        private string Answer(string route, JObject body)
        {
            JObject package = (JObject)body["Package"];
            switch (route)
            {
                case "POST api/v1/selftest/write":
                case "POST api/v1/selftest/card/write":
                case "POST api/mars/write":
                    Write(CardKey(body), (uint)body["ScanboardAddr"], (byte[])body["Data"]);
                    return "";
                case "POST api/v1/selftest/read":
                case "POST api/v1/selftest/card/read":
                case "POST api/mars/read":
                    return Convert.ToBase64String(Read(CardKey(body), (uint)body["ScanboardAddr"], (int)body["Length"]));
                case "PUT api/v1/cabinet/rvcard/bin":
                    body["Ids"].Values<ulong>().ToList().ForEach(id => Bins[id] = (byte[])body["Bin"]);
                    return "";
                case "POST api/userver/send":
                    body["Ids"].Values<ulong>().ToList().ForEach(id => Write("id" + id, (uint)package["ScanboardAddr"], (byte[])package["DataThree"]));
                    return "0"; // PackageResult.Success
                case "POST api/userver/bin":
                    body["Ids"].Values<ulong>().ToList().ForEach(id => Bins[id] = (byte[])package["DataThree"]);
                    return "0";
                case "POST api/userver/read":
                    return JsonConvert.SerializeObject(new { State = 0, Data = Read("id" + body["Id"], (uint)package["ScanboardAddr"], (int)package["Length"]) });
                default:
                    return null;
            }
        }

        /// <summary>
        /// 接收卡：输出口、序号（MX 为 ScannerIndex，Mars 为 Index）和多卡的 OutputCardId
        /// </summary>
        private static string CardKey(JObject body) => $"{body["OutputId"]}/{body["ScannerIndex"] ?? body["Index"]}/{(int?)body["OutputCardId"] ?? 0}";

        private void Write(string card, long addr, byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                memory[(card, addr + i)] = data[i];
            }
        }

        private byte[] Read(string card, long addr, int length)
        {
            return Enumerable.Range(0, length).Select(i => memory.GetValueOrDefault((card, addr + i))).ToArray();
        }
    }
}
