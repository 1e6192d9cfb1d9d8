/*
 * Contract for sending a package to several cards, sending a bin, and reading one card, each
 * giving a PackageResult. In the shown UServer accessor, isPublicDevice swaps the passed cards for
 * the shared selection. SendDataNew adds a deviceType byte.
 */
using SI.ControllerMode.Equipment;

namespace ProtocalLibComomon
{
    /// <summary>
    /// 数据访问：下发、下发 bin 文件、回读
    /// </summary>
    public interface IDataAccessor
    {
        PackageResult SendData(IPackage iPackage, bool isPublicDevice, List<AbstractEquipment> listEquipment, bool isBroadcast, int clientTimeout, bool isSingleCardBoardCast);

        PackageResult SendBinData(IPackage iPackage, bool isPublicDevice, List<AbstractEquipment> listEquipment, bool isBroadcast);

        PackageReadResult ReadData(IPackage iPackage, bool isPublicDevice, AbstractEquipment Equipment, int clientTimeout);

        PackageResult SendDataNew(IPackage package, bool isPublicDevice, List<AbstractEquipment> listEquipment, bool isBroadcast, int clientTimeout, bool isSingleCardBoardcast, byte deviceType);
    }
}
