/*
 * Exercises the DataAccessor singleton against a DeviceStandIn, checking the results as well as
 * the device's memory, bins and request log. The accessor and SelectedEquipmentManager live for
 * the whole process. The constructor, which xUnit runs for each test, therefore resets the
 * selection and every manager switch, and each test then changes only what it checks.
 */
using ProtocalLibComomon;
using SI.ControllerMode;
using SI.ControllerMode.Cabinet;
using SI.ControllerMode.Equipment;
using Singleton;
using Stubs;
using System.Diagnostics;
using ThirdGenProtocolLib;
using Xunit;

public class DataAccessorTests : IDisposable
{
    /// <summary>
    /// A fresh DeviceStandIn per test, so its memory and request log start empty; Dispose closes
    /// its listener.
    /// </summary>
    private readonly DeviceStandIn device = new DeviceStandIn();
    private readonly DataAccessor accessor = NormalSingleton<DataAccessor>.Instance;
    private readonly SelectedEquipmentManager manager = NormalSingleton<SelectedEquipmentManager>.Instance;
    private readonly MxControllerEquipment first;
    private readonly MxControllerEquipment second;

    public DataAccessorTests()
    {
        // Both cards share one address and output 1 but differ in Index (0, 1) and output card (3,
        // 4), so DeviceStandIn treats them as separate cards.
        first = Card(1, 0, 3, device.Address);
        second = Card(2, 1, 4, device.Address);
        manager.SelectedEquipmentList = new List<AbstractEquipment> { first, second };
        manager.SelectedEquipmentConnectionMode = EquipmentConnectionMode.NetworkC;
        manager.IsBroadcast = manager.IsMultiCard = manager.IsUServer = false;
        manager.UServerAddress = device.Address;
    }

    public void Dispose() => device.Dispose();

    private static MxControllerEquipment Card(ulong id, uint index, int outputCardId, string ip)
    {
        return new MxControllerEquipment { Id = id, IpAddress = ip, OutputId = 1, Index = index, CabinetInfo = new CabinetInfo { OutputCardID = outputCardId } };
    }

    /// <summary>
    /// Length follows the data, so reading with the same package asks for exactly the bytes written
    /// at 0x100; Package() has no data and a length of 0.
    /// </summary>
    private static PackageRequestV3 Package(params byte[] data) => new PackageRequestV3 { ScanboardAddr = 0x100, DataThree = data, Length = data.Length };

    /// <summary>
    /// Returns a loopback address whose listener has already been closed, so requests to it get no
    /// answer.
    /// </summary>
    private static string DeadAddress()
    {
        using DeviceStandIn dead = new DeviceStandIn();
        return dead.Address;
    }

    private void AssertReadsBack(byte[] expected, AbstractEquipment card)
    {
        PackageReadResult read = accessor.ReadData(Package(expected), false, card);
        Assert.Equal(PackageResult.Success, read.State);
        Assert.Equal(expected, read.Data);
    }

    [Fact]
    public void SendData_WritesEverySelectedCard_AndReadDataReadsItBack()
    {
        Assert.Equal(PackageResult.Success, accessor.SendData(Package(1, 2, 3)));

        // One self-test write per selected card, in selection order.
        Assert.Equal(new[] { "api/v1/selftest/write", "api/v1/selftest/write" }, device.Requests.Select(r => r.Path));
        Assert.Equal(new byte[] { 1, 2, 3 }, accessor.ReadData(Package(1, 2, 3)).Data);
        AssertReadsBack(new byte[] { 1, 2, 3 }, second);
    }

    [Fact]
    public void SendDataNew_WritesOnlyTheGivenList()
    {
        Assert.Equal(PackageResult.Success, accessor.SendDataNew(Package(7, 8), false, new List<AbstractEquipment> { second }));

        AssertReadsBack(new byte[] { 7, 8 }, second);
        // first reads back zeros, which proves it got no write, since unwritten addresses read as
        // 0.
        AssertReadsBack(new byte[] { 0, 0 }, first);
    }

    [Fact]
    public void MultiCard_WritesByOutputCardId_AndBroadcastGoesOnceToTheFirstCard()
    {
        manager.IsMultiCard = true;
        Assert.Equal(PackageResult.Success, accessor.SendData(Package(5, 6)));
        // Multi-card requests are expected to carry each card's CabinetInfo.OutputCardID, 3 then
        // 4.
        Assert.Equal(new[] { 3, 4 }, device.Requests.Select(r => (int)r.Body["OutputCardId"]));
        AssertReadsBack(new byte[] { 5, 6 }, second);

        device.Requests.Clear();
        manager.IsBroadcast = true;
        accessor.SendData(Package(9));
        // Two broadcasts, each expected to write once, to the first card of its list. The
        // selection gives first (output card 3, SubCardID 255). This explicit list gives second
        // (output card 4, SubCardID 0) for the single-card broadcast.
        accessor.SendData(Package(9), false, new List<AbstractEquipment> { second, first }, true, 1000, true);

        Assert.Equal(new[] { "api/v1/selftest/card/write", "api/v1/selftest/card/write" }, device.Requests.Select(r => r.Path));
        Assert.Equal(new[] { 255, 0 }, device.Requests.Select(r => (int)r.Body["SubCardID"]));
        Assert.Equal(new[] { 3, 4 }, device.Requests.Select(r => (int)r.Body["OutputCardId"]));
        Assert.All(device.Requests, r => Assert.True((bool)r.Body["IsBroadcast"]));
    }

    [Fact]
    public void SendBinData_SendsTheBinToEveryCardThroughTheFirstCardsController()
    {
        // second's controller has no listener, yet both ids must get the bin, so the bin is
        // expected to travel through first's controller only.
        second.IpAddress = DeadAddress();

        Assert.Equal(PackageResult.Success, accessor.SendBinData(Package(0xB1, 0x2)));

        Assert.Equal(new byte[] { 0xB1, 0x2 }, device.Bins[1]);
        Assert.Equal(new byte[] { 0xB1, 0x2 }, device.Bins[2]);
    }

    [Fact]
    public void Send_WaitsSleepTimeAndAfterTimeout_AndPollsTheCardOnTimeout()
    {
        PackageRequestV3 package = Package(1);
        package.SleepTime = 150;
        package.Timeout = 300;
        package.AfterTimeout = 150;
        Stopwatch watch = Stopwatch.StartNew();

        accessor.SendData(package, false, new List<AbstractEquipment> { first });

        // SleepTime 150 plus AfterTimeout 150 sets the 300 ms floor; the 5000 limit only catches a
        // hang.
        Assert.InRange(watch.ElapsedMilliseconds, 300, 5000);
        // Requests[0] is the write; the next request is expected to be a one-byte self-test read,
        // the same probe that PollingScannerLogic sends.
        Assert.Equal("api/v1/selftest/read", device.Requests[1].Path);
        Assert.Equal(1, (int)device.Requests[1].Body["Length"]);
    }

    [Fact]
    public void Mars_SendsAndReadsThroughTheMarsServer()
    {
        manager.SelectedEquipmentConnectionMode = EquipmentConnectionMode.Mars;
        // EquipmentMode is expected to follow the manager's connection mode immediately.
        Assert.Equal(EquipmentConnectionMode.Mars, accessor.EquipmentMode);

        Assert.Equal(PackageResult.Success, accessor.SendData(Package(4, 2)));

        Assert.Equal(new[] { "api/mars/write", "api/mars/write" }, device.Requests.Select(r => r.Path));
        AssertReadsBack(new byte[] { 4, 2 }, first);
        AssertReadsBack(new byte[] { 4, 2 }, second);
    }

    [Fact]
    public void UServer_RelaysSendReadAndBin()
    {
        manager.IsUServer = true;
        // With both card addresses dead, success can only come through the UServer at
        // device.Address.
        first.IpAddress = second.IpAddress = DeadAddress();

        Assert.Equal(PackageResult.Success, accessor.SendData(Package(6, 1)));
        AssertReadsBack(new byte[] { 6, 1 }, second);
        Assert.Equal(PackageResult.Success, accessor.SendBinData(Package(0xB2)));
        Assert.Equal(new byte[] { 0xB2 }, device.Bins[1]);

        manager.SelectedEquipmentList = new List<AbstractEquipment>();
        Assert.Equal(PackageResult.Device, accessor.SendData(Package(6, 1)));
        Assert.Equal(PackageResult.Device, accessor.ReadData(Package(6, 1)).State);
        manager.UServerAddress = DeadAddress();
        // The UServer address is now dead, so the relay gets no answer.
        Assert.Equal(PackageResult.ConnectionUnknow, accessor.SendBinData(Package(6), false, new List<AbstractEquipment> { first }));
    }

    private class OtherPackage : IPackage
    {
    }

    [Fact]
    public void ErrorPaths_AnswerParamAndDevice()
    {
        // Param is expected for a package that is not a PackageRequestV3 and for an empty package.
        Assert.Equal(PackageResult.Param, accessor.SendData(new OtherPackage()));
        Assert.Equal(PackageResult.Param, accessor.SendBinData(Package()));
        Assert.Equal(PackageResult.Param, accessor.ReadData(Package()).State);

        // A null explicit list or card gives Device.
        Assert.Equal(PackageResult.Device, accessor.SendData(Package(1), false, null));
        Assert.Equal(PackageResult.Device, accessor.ReadData(Package(1), false, null).State);
        manager.SelectedEquipmentList = null;
        Assert.Equal(PackageResult.Device, accessor.SendBinData(Package(1)));
        // None of these paths may reach the device.
        Assert.Empty(device.Requests);
    }

    [Fact]
    public void ErrorPaths_ControllerThatDoesNotAnswer_IsConnectionUnknow_AndUsbIsOther()
    {
        first.IpAddress = DeadAddress();
        manager.SelectedEquipmentList = new List<AbstractEquipment> { first, second };

        Assert.Equal(PackageResult.ConnectionUnknow, accessor.SendData(Package(1)));
        // An empty log means the failure on first stops the send before the live second card is
        // tried.
        Assert.Empty(device.Requests);
        Assert.Equal(PackageResult.ConnectionUnknow, accessor.ReadData(Package(1)).State);
        Assert.Equal(PackageResult.ConnectionUnknow, accessor.SendBinData(Package(1)));
        manager.SelectedEquipmentConnectionMode = EquipmentConnectionMode.Mars;
        Assert.Equal(PackageResult.ConnectionUnknow, accessor.SendData(Package(1)));
        Assert.Equal(PackageResult.ConnectionUnknow, accessor.ReadData(Package(1)).State);

        // USB is expected to answer Other even for a live card.
        manager.SelectedEquipmentConnectionMode = EquipmentConnectionMode.USB;
        Assert.Equal(PackageResult.Other, accessor.SendData(Package(1), false, new List<AbstractEquipment> { second }));
    }
}
