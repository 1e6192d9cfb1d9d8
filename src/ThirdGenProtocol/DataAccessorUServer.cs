/*
 * Relays each operation to the single UServer at the manager's UServerAddress rather than to the
 * cards. Requests name cards by Id and carry the package as JSON with its runtime properties. The
 * UServer's JSON answer becomes the result object directly.
 */
using Newtonsoft.Json;
using Nova.SampleFrameWork.Common;
using ProtocalLibComomon;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using SI.ControllerNetworkLayer;

namespace ThirdGenProtocol
{
    /// <summary>
    /// UServer 模式：经 UServerAddress 处的 UServer 转发到它管理的设备
    /// </summary>
    public class DataAccessorUServer
    {
        /// <summary>
        /// Read on every use, so changes to the selection or the address reach the next call.
        /// </summary>
        private static SelectedEquipmentManager Manager => NormalSingleton<SelectedEquipmentManager>.Instance;

        public PackageResult SendData(IPackage iPackage, bool isPublicDevice, List<AbstractEquipment> listEquipment, bool isBroadcast,
            int clientTimeout, bool isSingleCardBoardCast)
        {
            List<AbstractEquipment> list = isPublicDevice ? Manager.SelectedEquipmentList : listEquipment;
            // A null or empty list fails as Device before any request is made.
            if (list == null || list.Count == 0)
            {
                return PackageResult.Device;
            }
            // In the public case the manager's IsBroadcast replaces the argument; Newtonsoft
            // enumerates the lazy Select into a JSON array of ids.
            return Post("api/userver/send", new { Ids = list.Select(c => c.Id), IsBroadcast = isPublicDevice ? Manager.IsBroadcast : isBroadcast,
                IsSingleCardBoardCast = isSingleCardBoardCast, Package = iPackage }, clientTimeout, PackageResult.ConnectionUnknow);
        }

        public PackageResult SendBinData(IPackage iPackage, bool isPublicDevice, List<AbstractEquipment> listEquipment, bool isBroadcast)
        {
            List<AbstractEquipment> list = isPublicDevice ? Manager.SelectedEquipmentList : listEquipment;
            if (list == null || list.Count == 0)
            {
                return PackageResult.Device;
            }
            // Bin relays use a fixed 30-second limit; no caller timeout applies here.
            return Post("api/userver/bin", new { Ids = list.Select(c => c.Id), Package = iPackage }, 30 * 1000, PackageResult.ConnectionUnknow);
        }

        public PackageReadResult ReadData(IPackage iPackage, bool isPublicDevice, AbstractEquipment Equipment, int clientTimeout)
        {
            // The public case takes the first selected card; a null or empty selection gives null,
            // and so Device.
            AbstractEquipment equipment = isPublicDevice ? Manager.SelectedEquipmentList?.FirstOrDefault() : Equipment;
            if (equipment == null)
            {
                return new PackageReadResult() { State = PackageResult.Device };
            }
            return Post("api/userver/read", new { equipment.Id, Package = iPackage }, clientTimeout,
                new PackageReadResult() { State = PackageResult.ConnectionUnknow });
        }

        /// <summary>
        /// 发给 UServer，无应答时返回 failed
        /// </summary>
        private static T Post<T>(string path, object body, int timeout, T failed)
        {
            string answer = HttpHelper.Send(HttpMethod.Post, Manager.UServerAddress, path, body, timeout);
            // A 2xx body is parsed as T: "0" becomes PackageResult.Success, and
            // {"State":0,"Data":...} becomes a read result with State Success.
            return answer == null ? failed : JsonConvert.DeserializeObject<T>(answer);
        }
    }
}
