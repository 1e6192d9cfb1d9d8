/*
 * Success is 0, so a JSON answer of 0 deserializes to it; a new PackageReadResult reads as Other
 * until State is set.
 */
namespace ProtocalLibComomon
{
    /// <summary>
    /// 下发结果
    /// </summary>
    public enum PackageResult
    {
        Success,
        Param,
        Device,
        ConnectionUnknow,
        Other
    }

    /// <summary>
    /// 回读结果
    /// </summary>
    public class PackageReadResult
    {
        public PackageResult State { get; set; } = PackageResult.Other;

        public byte[] Data { get; set; }
    }
}
