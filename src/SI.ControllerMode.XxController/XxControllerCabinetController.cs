/*
 * Sends the whole id list in one PUT to a single controller address, with a fixed 30-second limit
 * whatever isWait is; only a null from HttpHelper counts as refusal.
 */
using SI.ControllerNetworkLayer;

namespace SI.ControllerMode.XxController
{
    /// <summary>
    /// MX 控制器箱体接口
    /// </summary>
    public class XxControllerCabinetController
    {
        /// <summary>
        /// 下发接收卡 bin 文件（base64）到各个接收卡，控制器接受返回 true
        /// </summary>
        public bool MxPutCabinetRvCardBinAsync(string ip, List<ulong> idList, string bin, bool isWait)
        {
            return HttpHelper.Send(HttpMethod.Put, ip, "api/v1/cabinet/rvcard/bin", new { Ids = idList, Bin = bin, IsWait = isWait }, 30 * 1000) != null;
        }
    }
}
