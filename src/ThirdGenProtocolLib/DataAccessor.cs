/*
 * Routes parameter writes, bin-file writes and read-backs for third-generation request packages to
 * controllers. Targets come either from the shared SelectedEquipmentManager selection or from a
 * list the caller supplies. Each public entry first logs the request, rejects anything that is not
 * a PackageRequestV3 or has nothing to send or read, and hands the whole call to
 * DataAccessorUServer when the manager reports UServer mode. Otherwise SendData and ReadData pass
 * targets to the private Send and Read, which pick a transport from the manager's current
 * connection mode and then apply the package's sleep, scanner-polling and after-wait delays.
 * SendBinData skips Send and issues one cabinet bin upload covering every target id.
 */
using ProtocalLibComomon;
using ProtocalLibComomon.Logic;
using System;
using System.Collections.Generic;
using ThirdGenProtocol;
using Singleton;
using SI.ControllerMode;
using SI.ControllerMode.Cabinet;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.XxController;
using SI.ControllerNetworkLayer;
using Common.Log;
using Newtonsoft.Json;

namespace ThirdGenProtocolLib
{
    /// <summary>
    /// Holds no fields of its own. The selection, the connection mode and the broadcast, UServer
    /// and multi-card flags are all read from SelectedEquipmentManager at call time, so a change in
    /// the manager takes effect on the next call.
    /// </summary>
    public class DataAccessor : Nova.SampleFrameWork.Common.AbstractService<DataAccessor>, IDataAccessor
    {
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="package">数据包</param>
        /// <param name="isPublicDevice">是否公共设备</param>
        /// <param name="listEquipment">设备集合</param>
        /// <param name="isBroadcast">是否广播模式</param>
        /// <param name="clientTimeout">超时时间（单位 毫秒）</param>
        /// <returns></returns>
        public PackageResult SendData(IPackage iPackage, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false,
            int clientTimeout = 30 * 1000, bool isSingleCardBoardCast = false)
        {
            // The whole package is serialized into the log before any validation, so rejected
            // packages are still recorded.
            LogHelper.WriteLog(new MsgInfo() { Caption = "参数下发【MX】", Content = JsonConvert.SerializeObject(iPackage), ErrLevel = ErrLevel.Info });
            DeviceLogHelper.DeviceLog.LogDevices(isPublicDevice, listEquipment);

            // Any other IPackage type falls to the final else and returns Param without writing a
            // LogResult entry.
            if (iPackage is PackageRequestV3 package)
            {
                // A null or zero-length payload is rejected before the UServer check, so the
                // UServer accessor never receives an empty payload from this method.
                if (package.DataThree == null || package.DataThree.Length == 0)
                {
                    DeviceLogHelper.DeviceLog.LogResult(PackageResult.Param);
                    return PackageResult.Param;
                }

                // Holds the result of the last Send in the loops below. Both lists are checked as
                // non-empty first, so a loop runs at least once and overwrites this value.
                PackageResult state = PackageResult.Success;

                #region UServer模式
                
                // UServer mode takes over all routing, and every argument is passed through
                // unchanged, including isPublicDevice and listEquipment.
                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsUServer)
                {
                    return NormalSingleton<DataAccessorUServer>.Instance.SendData(iPackage, isPublicDevice, listEquipment, isBroadcast, clientTimeout, isSingleCardBoardCast);
                }

                #endregion

                if (isPublicDevice)
                {
                    // In public-device mode listEquipment and the isBroadcast argument are
                    // ignored. The manager's own list and IsBroadcast flag decide the targets.
                    if (NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList == null || NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count == 0)
                    {
                        DeviceLogHelper.DeviceLog.LogResult(PackageResult.Device);
                        return PackageResult.Device;
                    }

                    // Sends once, to the first selected controller, with broadcast true and
                    // isSingleCardBoardCast false. In multi-card mode Send then sets SubCardID to
                    // 255.
                    if (NormalSingleton<SelectedEquipmentManager>.Instance.IsBroadcast)
                    {
                        //广播，只读取第一个控制器
                        return Send(package, NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList[0], true, clientTimeout, false);
                    }
                    
                    // Controllers are written one after another, and the loop stops at the first
                    // failure. With three selected controllers where the second returns
                    // ConnectionUnknow, the third is never sent and ConnectionUnknow is returned.
                    // Each Send also applies the package delays, so total time grows with the
                    // number of controllers.
                    for (int i = 0; i < NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList?.Count; i++)
                    {
                        state = Send(package, NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList[i],
                            NormalSingleton<SelectedEquipmentManager>.Instance.IsBroadcast, clientTimeout, false);
                        if (state != PackageResult.Success)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    if (listEquipment == null || listEquipment.Count == 0)
                    {
                        DeviceLogHelper.DeviceLog.LogResult(PackageResult.Device);
                        return PackageResult.Device;
                    }

                    // A caller-requested broadcast goes only to the first listed device. It passes
                    // isSingleCardBoardCast through and uses a fixed 30 000 ms timeout in place of
                    // clientTimeout.
                    if (isBroadcast)
                    {
                        //广播，只读取第一个控制器
                        return Send(package, listEquipment[0], isBroadcast, 30 * 1000, isSingleCardBoardCast);
                    }
                    // The per-device loop always passes isSingleCardBoardCast as false, so
                    // SubCardID is never forced here.
                    for (int i = 0; i < listEquipment?.Count; i++)
                    {
                        state = Send(package, listEquipment[i], isBroadcast, clientTimeout, false);
                        if (state != PackageResult.Success)
                        {
                            break;
                        }
                    }
                }
                return state;
            }
            else
            {
                return PackageResult.Param;
            }
        }

        /// <summary>
        /// 发送数据 下发bin文件
        /// </summary>
        /// <param name="package">数据包</param>
        /// <param name="isPublicDevice">是否公共设备</param>
        /// <param name="listEquipment">设备集合</param>
        /// <param name="isBroadcast">是否广播模式</param>
        /// <returns></returns>
        public PackageResult SendBinData(IPackage iPackage, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false)
        {
            // Only a caption is logged here; the bin payload is not serialized into the log.
            LogHelper.WriteLog(new MsgInfo() { Caption = "参数下发【MX】【Bin】", ErrLevel = ErrLevel.Info });
            DeviceLogHelper.DeviceLog.LogDevices(isPublicDevice, listEquipment);

            if (iPackage is PackageRequestV3 package)
            {
                if (package.DataThree == null || package.DataThree.Length == 0)
                {
                    DeviceLogHelper.DeviceLog.LogResult(PackageResult.Param);
                    return PackageResult.Param;
                }

                PackageResult state = PackageResult.Success;

                #region UServer模式
                
                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsUServer)
                {
                    return  NormalSingleton<DataAccessorUServer>.Instance.SendBinData(iPackage, isPublicDevice, listEquipment, isBroadcast);
                }

                #endregion

                bool isTrue = false;
                if (isPublicDevice)
                {
                    if (NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList == null || NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count == 0)
                    {
                        DeviceLogHelper.DeviceLog.LogResult(PackageResult.Device);
                        return PackageResult.Device;
                    }

                    // Ids come from every selected controller, but only the first controller's IP
                    // address is used. With three selected controllers, one request goes to the
                    // first one's address and names all three ids.
                    List<ulong> idList = new List<ulong>();
                    NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.ForEach(c => idList.Add(c.Id));

                    // The payload is sent as Base64 text, and the boolean reply becomes Success or
                    // ConnectionUnknow. Bin uploads do not go through Send, so SleepTime, Timeout
                    // and AfterTimeout are not applied here.
                    isTrue = NormalSingleton<XxControllerCabinetController>.Instance.MxPutCabinetRvCardBinAsync(NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList[0].IpAddress,
                        idList, Convert.ToBase64String(package.DataThree), true);
                    DeviceLogHelper.DeviceLog.LogResult(isTrue);
                    if (isTrue)
                    {
                        state = PackageResult.Success;
                    }
                    else
                    {
                        state = PackageResult.ConnectionUnknow;
                    }
                }
                else
                {
                    if (listEquipment == null || listEquipment.Count == 0)
                    {
                        DeviceLogHelper.DeviceLog.LogResult(PackageResult.Device);
                        return PackageResult.Device;
                    }

                    // Same single-request upload as the public branch, using the first listed
                    // device's address for all listed ids.
                    List<ulong> idList = new List<ulong>();
                    listEquipment.ForEach(c => idList.Add(c.Id));

                    isTrue = NormalSingleton<XxControllerCabinetController>.Instance.MxPutCabinetRvCardBinAsync(listEquipment[0].IpAddress,
                        idList, Convert.ToBase64String(package.DataThree), true);
                    DeviceLogHelper.DeviceLog.LogResult(isTrue);
                    if (isTrue)
                    {
                        state = PackageResult.Success;
                    }
                    else
                    {
                        state = PackageResult.ConnectionUnknow;
                    }
                }
                return state;
            }
            else
            {
                return PackageResult.Param;
            }
        }

        /// <summary>
        /// 回读数据
        /// </summary>
        /// <param name="package">数据包</param>
        /// <param name="isPublicDevice">是否公共设备</param>
        /// <param name="Equipment">设备</param>
        /// <param name="clientTimeout"> 超时时间</param>
        /// <returns></returns>
        public PackageReadResult ReadData(IPackage iPackage, bool isPublicDevice = true, AbstractEquipment Equipment = null, int clientTimeout = 30 * 1000)
        {
            // The package is logged before validation, as in SendData.
            LogHelper.WriteLog(new MsgInfo() { Caption = "参数回读【MX】", Content = JsonConvert.SerializeObject(iPackage), ErrLevel = ErrLevel.Info });
            DeviceLogHelper.DeviceLog.LogDevice(isPublicDevice, Equipment);
            if (iPackage is PackageRequestV3 package)
            {
                PackageReadResult result = new PackageReadResult();

                // For reads, Length is the byte count requested, so it is checked in place of
                // DataThree.
                if (package.Length == 0)
                {
                    result.State = PackageResult.Param;
                    DeviceLogHelper.DeviceLog.LogResult(result);
                    return result;
                }

                #region UServer模式

                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsUServer)
                {
                    return NormalSingleton<DataAccessorUServer>.Instance.ReadData(iPackage, isPublicDevice, Equipment, clientTimeout);
                }

                #endregion

                if (isPublicDevice)
                {
                    if (NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList == null || NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count == 0)
                    {
                        result.State = PackageResult.Device;
                        DeviceLogHelper.DeviceLog.LogResult(result);
                        return result;
                    }

                    // A public read uses only the first selected controller; the other selected
                    // controllers are not read.
                    result = Read(package, NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList[0], clientTimeout);
                }
                else
                {
                    // The caller path needs a non-null Equipment; there is no list to fall back
                    // on.
                    if (Equipment == null)
                    {
                        result.State = PackageResult.Device;
                        DeviceLogHelper.DeviceLog.LogResult(result);
                        return result;
                    }
                    result = Read(package, Equipment, clientTimeout);
                }
                return result;
            }
            else
            {
                // Unlike SendData, a non-V3 package here logs a Param result before returning a
                // fresh instance.
                DeviceLogHelper.DeviceLog.LogResult(new PackageReadResult() { State = PackageResult.Param });
                return new PackageReadResult() { State = PackageResult.Param };
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="package"></param>
        /// <param name="equipment"></param>
        /// <param name="isBroadcast"></param>
        /// <param name="clientTimeout"></param>
        /// <returns></returns>
        private PackageResult Send(PackageRequestV3 package, AbstractEquipment equipment, bool isBroadcast = false, int clientTimeout = 30 * 1000, bool isSingleCardBoardCast = false)
        {
            // Stays Other for NetwrokR and USB, which transmit nothing, but the delays below still
            // run for those modes.
            PackageResult state = PackageResult.Other;

            switch (this.EquipmentMode)
            {
                case EquipmentConnectionMode.NetwrokR:
                    break;
                case EquipmentConnectionMode.USB:
                    break;
                case EquipmentConnectionMode.NetworkC:
                    // In multi-card mode the equipment must be an MxControllerEquipment, or the
                    // cast throws InvalidCastException. Its cabinet's OutputCardID selects the
                    // output card.
                    if (NormalSingleton<SelectedEquipmentManager>.Instance.IsMultiCard)
                    {
                        SelfTestWriteRequestCard testWriteRequest = new SelfTestWriteRequestCard((int)equipment.OutputId,
                            (int)equipment.Index, package.ScanboardAddr, package.DataThree, 0, isBroadcast, ((MxControllerEquipment)equipment).CabinetInfo.OutputCardID);
                        // SubCardID is forced to 255 only for a broadcast that is not single-card.
                        // isBroadcast true with isSingleCardBoardCast false gives 255, while both
                        // true keeps the constructor's value. The non-short-circuit & gives the
                        // same result as && for these two bools.
                        if (!isSingleCardBoardCast & isBroadcast)
                        {
                             testWriteRequest.SubCardID = 255;
                        }
                        if (NormalSingleton<XxControllerSelfTestToolController>.Instance.WriteCardV1(equipment.IpAddress, testWriteRequest, clientTimeout))
                        {
                            state = PackageResult.Success;
                        }
                        else
                        {
                            state = PackageResult.ConnectionUnknow;
                        }
                    }
                    else
                    {
                        SelfTestWriteRequestV1 testWriteRequest = new SelfTestWriteRequestV1((int)equipment.OutputId,
                            (int)equipment.Index, package.ScanboardAddr, package.DataThree, 0, isBroadcast, 0);
                        // The single-card path reports the same way: true from WriteV1 gives
                        // Success, false gives ConnectionUnknow.
                        if (NormalSingleton<XxControllerSelfTestToolController>.Instance.WriteV1(equipment.IpAddress, testWriteRequest, clientTimeout))
                        {
                            state = PackageResult.Success;
                        }
                        else
                        {
                            state = PackageResult.ConnectionUnknow;
                        }
                    }
                    break;
                case EquipmentConnectionMode.Mars:
                    // Mars mode delegates to DataAccessorMars with this one device as a list, a
                    // fixed 30 000 ms timeout and single-card broadcast off. Its result becomes
                    // this method's state.
                    state = Nova.SampleFrameWork.Common.NormalSingleton<ThirdGenProtocol.DataAccessorMars>.Instance.SendData(package, false, new List<AbstractEquipment> { equipment }, isBroadcast, 30 * 1000, false);
                    break;
            }

            //发送数据后的等待时间
            if (package.SleepTime > 0)
            {
                // Blocks the calling thread, and runs whether the send succeeded or not.
                System.Threading.Thread.Sleep(package.SleepTime);
            }

            // The first argument is Timeout / 100 + 1 using integer division. A Timeout of 2500
            // gives 26, and a Timeout of 50 gives 1. Polling also runs after a failed send.
            if (package.Timeout > 0)
            {
                //发送异步状态帧包，等待控制卡回刷
                Nova.SampleFrameWork.Common.NormalSingleton<PollingScannerLogic>.Instance.CheckOneScannerState(package.Timeout / 100 + 1, 100, 100, equipment);
            }

            //发送数据后之后的等待时间
            if (package.AfterTimeout > 0)
            {
                // A second blocking wait, applied after any polling.
                System.Threading.Thread.Sleep(package.AfterTimeout);
            }

            // The result is logged only after all waits, so the log entry follows the delays.
            DeviceLogHelper.DeviceLog.LogResult(state);
            return state;
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="package"></param>
        /// <param name="equipment"></param>
        /// <param name="clientTimeout"></param>
        /// <returns></returns>
        private PackageReadResult Read(PackageRequestV3 package, AbstractEquipment equipment, int clientTimeout = 30 * 1000)
        {
            // Returned as this fresh instance for NetwrokR and USB, where nothing is read.
            PackageReadResult result = new PackageReadResult();

            switch (this.EquipmentMode)
            {
                case EquipmentConnectionMode.NetwrokR:
                    break;
                case EquipmentConnectionMode.USB:
                    break;
                case EquipmentConnectionMode.NetworkC:
                    if (NormalSingleton<SelectedEquipmentManager>.Instance.IsMultiCard)
                    {
                        // Requests package.Length bytes. As in Send, the equipment must be an
                        // MxControllerEquipment in multi-card mode.
                        SelfTestReadRequestCard testReadRequest = new SelfTestReadRequestCard((int)equipment.OutputId,
                            (int)equipment.Index, package.ScanboardAddr, package.Length, 0, ((MxControllerEquipment)equipment).CabinetInfo.OutputCardID);

                        string testReadData = NormalSingleton<XxControllerSelfTestToolController>.Instance.GetCardV1(equipment.IpAddress, testReadRequest, clientTimeout);
                        // An empty or null reply maps to ConnectionUnknow with null Data. A
                        // non-empty reply must be valid Base64, or Convert.FromBase64String throws
                        // FormatException.
                        if (!string.IsNullOrEmpty(testReadData))
                        {
                            result.State = PackageResult.Success;
                            result.Data = Convert.FromBase64String(testReadData);
                        }
                        else
                        {
                            result.State = PackageResult.ConnectionUnknow;
                            result.Data = null;
                        }
                    }
                    else
                    {
                        SelfTestReadRequestV1 testReadRequest = new SelfTestReadRequestV1((int)equipment.OutputId,
                            (int)equipment.Index, package.ScanboardAddr, package.Length, 0, 0);
                        // The single-card read uses a request without an output card id and
                        // handles the reply the same way.
                        string testReadData = NormalSingleton<XxControllerSelfTestToolController>.Instance.GetV1(equipment.IpAddress, testReadRequest, clientTimeout);
                        if (!string.IsNullOrEmpty(testReadData))
                        {
                            result.State = PackageResult.Success;
                            result.Data = Convert.FromBase64String(testReadData);
                        }
                        else
                        {
                            result.State = PackageResult.ConnectionUnknow;
                            result.Data = null;
                        }
                    }
                    break;
                case EquipmentConnectionMode.Mars:
                    // Mars mode delegates to DataAccessorMars with a fixed 30 000 ms timeout and
                    // takes its result object wholesale.
                    result = Nova.SampleFrameWork.Common.NormalSingleton<ThirdGenProtocol.DataAccessorMars>.Instance.ReadData(package, false, equipment, 30 * 1000);
                    break;
            }

            //发送数据后的等待时间
            if (package.SleepTime > 0)
            {
                // The read result is already held, so these waits only delay the return to the
                // caller.
                System.Threading.Thread.Sleep(package.SleepTime);
            }

            // Uses the same poll count as Send, Timeout / 100 + 1, so a Timeout of 1000 gives 11.
            if (package.Timeout > 0)
            {
                //发送异步状态帧包，等待控制卡回刷
                Nova.SampleFrameWork.Common.NormalSingleton<PollingScannerLogic>.Instance.CheckOneScannerState(package.Timeout / 100 + 1, 100, 100, equipment);
            }

            //发送数据后之后的等待时间
            if (package.AfterTimeout > 0)
            {
                System.Threading.Thread.Sleep(package.AfterTimeout);
            }

            // Logged after every wait, as in Send.
            DeviceLogHelper.DeviceLog.LogResult(result);
            return result;
        }
        /// <summary>
        /// Read on every call and not cached, so Send and Read switch transport as soon as the
        /// manager's connection mode changes.
        /// </summary>
        public EquipmentConnectionMode EquipmentMode => NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentConnectionMode;

        /// <summary>
        /// Delegates to SendData with the same package, target, broadcast, timeout and single-card
        /// broadcast arguments, so validation and routing are identical.
        /// </summary>
        public PackageResult SendDataNew(IPackage package, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false,
            int clientTimeout = 30 * 1000, bool isSingleCardBoardcast = false, byte deviceType = 1)
        {
            return SendData(package, isPublicDevice, listEquipment, isBroadcast, clientTimeout, isSingleCardBoardcast);
        }
    }
}
