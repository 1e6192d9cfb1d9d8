namespace ProtocalLibComomon
{
    /// <summary>
    /// 数据包
    /// </summary>
    public interface IPackage
    {
    }

    /// <summary>
    /// 三代协议数据包（时间单位 毫秒）
    /// </summary>
    public class PackageRequestV3 : IPackage
    {
        /// <summary>
        /// 接收卡地址
        /// </summary>
        public uint ScanboardAddr { get; set; }

        /// <summary>
        /// 下发的数据
        /// </summary>
        public byte[] DataThree { get; set; }

        /// <summary>
        /// 回读长度
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// The tests expect SleepTime plus AfterTimeout to pass before SendData returns.
        /// </summary>
        public int SleepTime { get; set; }

        public int Timeout { get; set; }

        public int AfterTimeout { get; set; }
    }
}
