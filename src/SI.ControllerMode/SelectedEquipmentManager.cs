/*
 * Shared selection that the accessors read through the singleton each time they need it, so a
 * change here applies to the next operation.
 */
using SI.ControllerMode.Equipment;

namespace SI.ControllerMode
{
    /// <summary>
    /// 连接方式
    /// </summary>
    public enum EquipmentConnectionMode
    {
        NetwrokR,
        USB,
        NetworkC,
        Mars
    }

    /// <summary>
    /// 选中的设备，由调用方设置
    /// </summary>
    public class SelectedEquipmentManager
    {
        /// <summary>
        /// May be null or empty; the UServer accessor answers Device in both cases.
        /// </summary>
        public List<AbstractEquipment> SelectedEquipmentList { get; set; }

        public EquipmentConnectionMode SelectedEquipmentConnectionMode { get; set; }

        /// <summary>
        /// The UServer accessor uses this instead of its isBroadcast argument when isPublicDevice
        /// is true.
        /// </summary>
        public bool IsBroadcast { get; set; }

        /// <summary>
        /// 多卡模式：按 OutputCardID 下发
        /// </summary>
        public bool IsMultiCard { get; set; }

        public bool IsUServer { get; set; }

        /// <summary>
        /// UServer 地址（host:port）
        /// </summary>
        public string UServerAddress { get; set; }
    }
}
