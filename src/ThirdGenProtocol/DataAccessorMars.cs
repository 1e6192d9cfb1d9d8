/*
 * Sends go card by card, in list order, to a Mars server at each card's own IpAddress. A read asks
 * one card's server and base64-decodes the answer body into the result bytes.
 */
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;
using SI.ControllerNetworkLayer;

namespace ThirdGenProtocol
{
    /// <summary>
    /// Mars 连接方式：经接收卡 IpAddress 处的 Mars 服务器下发和回读
    /// </summary>
    public class DataAccessorMars
    {
        public PackageResult SendData(PackageRequestV3 package, bool isPublicDevice, List<AbstractEquipment> listEquipment, bool isBroadcast,
            int clientTimeout, bool isSingleCardBoardCast)
        {
            // The loop stops at the first server that gives no answer and returns
            // ConnectionUnknow; earlier cards are already written and later ones are never tried.
            foreach (AbstractEquipment equipment in listEquipment)
            {
                if (HttpHelper.Send(HttpMethod.Post, equipment.IpAddress, "api/mars/write",
                    new { equipment.OutputId, equipment.Index, package.ScanboardAddr, Data = package.DataThree, IsBroadcast = isBroadcast }, clientTimeout) == null)
                {
                    return PackageResult.ConnectionUnknow;
                }
            }
            return PackageResult.Success;
        }

        public PackageReadResult ReadData(PackageRequestV3 package, bool isPublicDevice, AbstractEquipment equipment, int clientTimeout)
        {
            string data = HttpHelper.Send(HttpMethod.Post, equipment.IpAddress, "api/mars/read",
                new { equipment.OutputId, equipment.Index, package.ScanboardAddr, package.Length }, clientTimeout);
            // An empty 2xx body counts as no answer, so a successful read never has zero bytes.
            if (string.IsNullOrEmpty(data))
            {
                return new PackageReadResult() { State = PackageResult.ConnectionUnknow };
            }
            // A body that is not valid base64 makes FromBase64String throw FormatException to the
            // caller.
            return new PackageReadResult() { State = PackageResult.Success, Data = Convert.FromBase64String(data) };
        }
    }
}
