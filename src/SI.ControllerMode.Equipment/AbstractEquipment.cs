using SI.ControllerMode.Cabinet;

namespace SI.ControllerMode.Equipment
{
    /// <summary>
    /// 接收卡：位于 IpAddress（host 或 host:port）处控制器的 OutputId 输出口
    /// </summary>
    public abstract class AbstractEquipment
    {
        /// <summary>
        /// Id names the card to bin uploads and UServer; OutputId and Index name it on the
        /// controller.
        /// </summary>
        public ulong Id { get; set; }

        public string IpAddress { get; set; }

        public uint OutputId { get; set; }

        /// <summary>
        /// Cast to int when requests are built.
        /// </summary>
        public uint Index { get; set; }
    }

    /// <summary>
    /// MX 控制器下的接收卡
    /// </summary>
    public class MxControllerEquipment : AbstractEquipment
    {
        public CabinetInfo CabinetInfo { get; set; }
    }
}
