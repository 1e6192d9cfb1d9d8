/*
 * Order matters: the selection and NetworkC mode go into the shared SelectedEquipmentManager
 * before any DataAccessor call, because those calls pass only the package and leave the choice of
 * cards to that shared state.
 */
using ProtocalLibComomon;
using SI.ControllerMode;
using SI.ControllerMode.Cabinet;
using SI.ControllerMode.Equipment;
using Singleton;
using Stubs;
using ThirdGenProtocolLib;

// 示例：替身 DeviceStandIn 代替 MX 控制器，选中两张接收卡，下发一包参数，再从第一张回读
using DeviceStandIn device = new DeviceStandIn();
SelectedEquipmentManager manager = NormalSingleton<SelectedEquipmentManager>.Instance;
manager.SelectedEquipmentConnectionMode = EquipmentConnectionMode.NetworkC;
manager.SelectedEquipmentList = new List<AbstractEquipment>
{
    new MxControllerEquipment { Id = 1, IpAddress = device.Address, OutputId = 1, Index = 0, CabinetInfo = new CabinetInfo() },
    new MxControllerEquipment { Id = 2, IpAddress = device.Address, OutputId = 1, Index = 1, CabinetInfo = new CabinetInfo() }
};

// Length equals the three data bytes, so the read asks for exactly what was written at 0x100.
PackageRequestV3 package = new PackageRequestV3 { ScanboardAddr = 0x100, DataThree = new byte[] { 0x11, 0x22, 0x33 }, Length = 3 };
Console.WriteLine($"SendData: {NormalSingleton<DataAccessor>.Instance.SendData(package)}");
PackageReadResult read = NormalSingleton<DataAccessor>.Instance.ReadData(package);
Console.WriteLine($"ReadData: {read.State} {BitConverter.ToString(read.Data)}");
