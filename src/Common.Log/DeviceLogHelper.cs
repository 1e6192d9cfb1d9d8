/*
 * Turns equipment and results into JSON and hands each to LogHelper as an Info entry captioned 设备
 * or 结果; StringEnumConverter writes enum values by name. DeviceLog is the shared instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Nova.SampleFrameWork.Common;
using ProtocalLibComomon;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;

namespace Common.Log
{
    /// <summary>
    /// 设备日志：记录下发的设备和结果
    /// </summary>
    public class DeviceLogHelper
    {
        public static DeviceLogHelper DeviceLog => NormalSingleton<DeviceLogHelper>.Instance;

        public void LogDevices(bool isPublicDevice, List<AbstractEquipment> listEquipment)
        {
            // With isPublicDevice true, the passed list is ignored and the manager's whole current
            // selection is logged instead.
            Write("设备", isPublicDevice ? NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList : listEquipment);
        }

        public void LogDevice(bool isPublicDevice, AbstractEquipment equipment)
        {
            // In the public case this logs the full selected list, not the single device.
            Write("设备", isPublicDevice ? NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList : equipment);
        }

        public void LogResult(PackageResult result) => Write("结果", result);

        public void LogResult(bool result) => Write("结果", result);

        public void LogResult(PackageReadResult result) => Write("结果", result);

        private static void Write(string caption, object content)
        {
            LogHelper.WriteLog(new MsgInfo() { Caption = caption, Content = JsonConvert.SerializeObject(content, new StringEnumConverter()), ErrLevel = ErrLevel.Info });
        }
    }
}
