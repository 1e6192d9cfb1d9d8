/*
 * Holds the bodies that the self-test routes receive. Each primary-constructor argument is copied
 * once into a get-only property, so a request is fixed once built, and Newtonsoft writes those
 * properties under their own names. The card variants inherit every field; the write variant adds
 * a settable SubCardID that stays 0 unless set.
 */
namespace SI.ControllerNetworkLayer
{
    /// <summary>
    /// 自测写请求（单卡），属性即发送的 JSON
    /// </summary>
    public class SelfTestWriteRequestV1(int outputId, int scannerIndex, uint scanboardAddr, byte[] data, int senderIndex, bool isBroadcast, int outputCardId)
    {
        public int OutputId { get; } = outputId;

        public int ScannerIndex { get; } = scannerIndex;

        public uint ScanboardAddr { get; } = scanboardAddr;

        /// <summary>
        /// Newtonsoft writes a byte array as one base64 string, not as a JSON array of numbers.
        /// </summary>
        public byte[] Data { get; } = data;

        public int SenderIndex { get; } = senderIndex;

        public bool IsBroadcast { get; } = isBroadcast;

        public int OutputCardId { get; } = outputCardId;
    }

    /// <summary>
    /// 自测写请求（多卡）
    /// </summary>
    public class SelfTestWriteRequestCard(int outputId, int scannerIndex, uint scanboardAddr, byte[] data, int senderIndex, bool isBroadcast, int outputCardId)
        : SelfTestWriteRequestV1(outputId, scannerIndex, scanboardAddr, data, senderIndex, isBroadcast, outputCardId)
    {
        /// <summary>
        /// 子卡号，255 为全部子卡
        /// </summary>
        public int SubCardID { get; set; }
    }

    /// <summary>
    /// 自测读请求（单卡）
    /// </summary>
    public class SelfTestReadRequestV1(int outputId, int scannerIndex, uint scanboardAddr, int length, int senderIndex, int outputCardId)
    {
        public int OutputId { get; } = outputId;

        public int ScannerIndex { get; } = scannerIndex;

        public uint ScanboardAddr { get; } = scanboardAddr;

        /// <summary>
        /// PollingScannerLogic passes 1 here, with ScanboardAddr 0, as its liveness probe.
        /// </summary>
        public int Length { get; } = length;

        public int SenderIndex { get; } = senderIndex;

        /// <summary>
        /// PollingScannerLogic passes 0 here and for SenderIndex.
        /// </summary>
        public int OutputCardId { get; } = outputCardId;
    }

    /// <summary>
    /// 自测读请求（多卡）
    /// </summary>
    public class SelfTestReadRequestCard(int outputId, int scannerIndex, uint scanboardAddr, int length, int senderIndex, int outputCardId)
        : SelfTestReadRequestV1(outputId, scannerIndex, scanboardAddr, length, senderIndex, outputCardId)
    {
    }
}
