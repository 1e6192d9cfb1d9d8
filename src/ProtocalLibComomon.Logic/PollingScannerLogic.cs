/*
 * Uses any non-null answer from the self-test read as proof that the card is alive; the returned
 * bytes are never inspected.
 */
using Nova.SampleFrameWork.Common;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.XxController;
using SI.ControllerNetworkLayer;

namespace ProtocalLibComomon.Logic
{
    /// <summary>
    /// 轮询接收卡状态
    /// </summary>
    public class PollingScannerLogic
    {
        /// <summary>
        /// 发送异步状态帧，等待接收卡应答：最多 count 次回读地址 0 的 1 个字节，有应答即返回 true
        /// </summary>
        public bool CheckOneScannerState(int count, int interval, int timeout, AbstractEquipment equipment)
        {
            for (int i = 0; i < count; i++)
            {
                if (NormalSingleton<XxControllerSelfTestToolController>.Instance.GetV1(equipment.IpAddress,
                    new SelfTestReadRequestV1((int)equipment.OutputId, (int)equipment.Index, 0, 1, 0, 0), timeout) != null)
                {
                    return true;
                }
                // The sleep follows every failed attempt, including the last one. With count 3 and
                // interval 100, a silent card costs three timeouts plus 300 ms. A count of 0
                // returns false at once.
                Thread.Sleep(interval);
            }
            return false;
        }
    }
}
