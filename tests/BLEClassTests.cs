using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;
using Xunit;

namespace BLEClass
{
    public class BLEClassTests
    {
        private const string IsConnectedKey = "System.Devices.Aep.IsConnected";
        private const string SignalStrengthKey = "System.Devices.Aep.SignalStrength";

        private readonly GattCharacteristic write = new GattCharacteristic(Guid.NewGuid(), GattCharacteristicProperties.Write);
        private readonly GattCharacteristic notify = new GattCharacteristic(Guid.NewGuid(), GattCharacteristicProperties.Notify);
        private readonly List<byte[]> received = new List<byte[]>();
        private BluetoothLEDevice robot;

        private static Dictionary<string, object> Properties(bool isConnected, int signalStrength)
        {
            return new Dictionary<string, object> { [IsConnectedKey] = isConnected, [SignalStrengthKey] = signalStrength };
        }

        /// <summary>
        /// Puts a peripheral with these services (by default one with write and notify) in range
        /// under a new Id, and describes it as the system discovered it.
        /// </summary>
        private BluetoothLEDeviceDisplay Robot(params GattDeviceService[] services)
        {
            // The peripherals in range are held in one static dictionary shared by all tests, so
            // each call takes a fresh Id; reusing one would let a test's PutInRange replace
            // another test's peripheral.
            var id = "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-" + Guid.NewGuid().ToString("N");
            // The default service holds the write and notify fields, so tests can inspect what the
            // peripheral saw.
            robot = new BluetoothLEDevice(id, services.Length > 0 ? services : new[] { new GattDeviceService(Guid.NewGuid(), write, notify) });
            robot.PutInRange();
            var display = new BluetoothLEDeviceDisplay(new DeviceInformation(id, "Robot", Properties(false, -70)));
            display.ReceiveDataEvent += (device, bytes) =>
            {
                // This runs inside Notify, while the notification is raised, and checks that the
                // event names the display it came from.
                Assert.Same(display, device);
                received.Add(bytes);
            };
            return display;
        }

        [Fact]
        public void DescribesADiscoveredDevice()
        {
            var display = new BluetoothLEDeviceDisplay(new DeviceInformation("BluetoothLE#BluetoothLE00:1a:7d:da:71:13-c8:fd:19:4a:2b:01", "Robot", Properties(true, -42)));

            // From the Id ending in -c8:fd:19:4a:2b:01, BDA becomes c8:fd:19:4a:2b:01, and the two
            // properties give true and -42.
            Assert.Equal(("BluetoothLE#BluetoothLE00:1a:7d:da:71:13-c8:fd:19:4a:2b:01", "Robot", "c8:fd:19:4a:2b:01", true, -42),
                (display.Id, display.Name, display.BDA, display.IsConnected, display.SignalStrength));
        }

        [Fact]
        public void UpdateSetsBothPropertiesAndAnAbsentOneGivesFalseOrZero()
        {
            var display = Robot();
            var changed = new List<string>();
            display.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);

            display.Update(new DeviceInfoUpdate(new DeviceInformationUpdate(display.Id, Properties(true, -55))));
            Assert.Equal((true, -55), (display.IsConnected, display.SignalStrength));
            // A single Update raises PropertyChanged once per property, IsConnected first.
            Assert.Equal(new[] { "IsConnected", "SignalStrength" }, changed);

            // An update carrying neither key gives false and 0, not the earlier true and -55.
            display.Update(new DeviceInfoUpdate(new DeviceInformationUpdate(display.Id, new Dictionary<string, object>())));
            Assert.Equal((false, 0), (display.IsConnected, display.SignalStrength));
        }

        [Fact]
        public async Task ConnectSubscribesToTheNotifyCharacteristic()
        {
            Assert.True(await Robot().Connect());
            Assert.Equal(GattClientCharacteristicConfigurationDescriptorValue.Notify, notify.ClientCharacteristicConfigurationDescriptor);
        }

        [Fact]
        public async Task ConnectPicksTheFirstServiceWithWriteAndNotifyAndPrefersIndicate()
        {
            var both = new GattCharacteristic(Guid.NewGuid(), GattCharacteristicProperties.Notify | GattCharacteristicProperties.Indicate);
            // The first service has no notify characteristic and is skipped, so the second is
            // chosen and the third is never touched.
            var display = Robot(
                new GattDeviceService(Guid.NewGuid(), write),
                new GattDeviceService(Guid.NewGuid(), new GattCharacteristic(Guid.NewGuid(), GattCharacteristicProperties.Write), both),
                new GattDeviceService(Guid.NewGuid(), new GattCharacteristic(Guid.NewGuid(), GattCharacteristicProperties.Write), notify));

            Assert.True(await display.Connect());
            // A characteristic offering both Notify and Indicate is subscribed with Indicate.
            Assert.Equal(GattClientCharacteristicConfigurationDescriptorValue.Indicate, both.ClientCharacteristicConfigurationDescriptor);
            Assert.Equal(GattClientCharacteristicConfigurationDescriptorValue.None, notify.ClientCharacteristicConfigurationDescriptor);
            Assert.True(await display.WriteBufferAsync(new byte[] { 1 }));
            // The write went to the second service's own write characteristic, so the shared write
            // field recorded nothing.
            Assert.Empty(write.WrittenValues);
        }

        [Fact]
        public async Task ConnectIsFalseForADeviceOutOfRangeOrWithoutAWriteAndNotifyService()
        {
            var display = Robot();
            // Out of range, the display's Connect gives false.
            robot.TakeOutOfRange();
            Assert.False(await display.Connect());

            // Write and notify sit in separate services, so no single service qualifies and
            // Connect gives false.
            Assert.False(await Robot(new GattDeviceService(Guid.NewGuid(), write), new GattDeviceService(Guid.NewGuid(), notify)).Connect());
        }

        [Fact]
        public async Task WriteBufferAsyncSendsTheBytesToTheWriteCharacteristic()
        {
            var display = Robot();
            // Before Connect there is no characteristic to write to, so this gives false.
            Assert.False(await display.WriteBufferAsync(new byte[] { 1 }));

            await display.Connect();
            Assert.True(await display.WriteBufferAsync(new byte[] { 0x52, 0x00, 0xFF }));
            // All three bytes come back unchanged, including 0x00 and 0xFF, as the one recorded
            // write.
            Assert.Equal(new byte[] { 0x52, 0x00, 0xFF }, Utilities.ReadBufferToBytes(Assert.Single(write.WrittenValues)));

            robot.TakeOutOfRange();
            // Once out of range the write answers Unreachable, gives false and is not recorded.
            Assert.False(await display.WriteBufferAsync(new byte[] { 2 }));
        }

        [Fact]
        public async Task WriteBufferAsyncIsFalseOnlyOnTheErrorsItCatches()
        {
            var display = Robot();
            await display.Connect();
            // The stub throws a COMException with each of these HRESULTs, and WriteBufferAsync
            // turns each into false.
            foreach (var hresult in new[] { unchecked((int)0x80650003), unchecked((int)0x80650004), unchecked((int)0x80070005) })
            {
                write.WriteErrorHResult = hresult;
                Assert.False(await display.WriteBufferAsync(new byte[] { 1 }));
            }

            write.WriteErrorHResult = unchecked((int)0x800710df);
            // Any other HRESULT passes through WriteBufferAsync as the COMException itself.
            await Assert.ThrowsAsync<COMException>(() => display.WriteBufferAsync(new byte[] { 1 }));
        }

        [Fact]
        public async Task ANotificationRaisesReceiveDataEventWithItsBytes()
        {
            await Robot().Connect();

            // Connect set the CCCD and the peripheral is in range, so Notify sends the bytes and
            // they reach received once.
            Assert.True(notify.Notify(new byte[] { 0x4F, 0x4B, 0x0A }));
            Assert.Equal(new byte[] { 0x4F, 0x4B, 0x0A }, Assert.Single(received));
        }

        [Fact]
        public async Task CloseConnectStopsReceivingAndConnectWorksAgain()
        {
            var display = Robot();
            await display.Connect();

            Assert.True(await display.CloseConnect());
            notify.Notify(new byte[] { 1 });
            // After CloseConnect a notification no longer reaches ReceiveDataEvent, and the
            // peripheral reports Disconnected.
            Assert.Empty(received);
            Assert.Equal(BluetoothConnectionStatus.Disconnected, robot.ConnectionStatus);

            // Connecting again marks the peripheral Connected; only the second notification
            // arrives, so received holds just { 2 }.
            Assert.True(await display.Connect());
            Assert.Equal(BluetoothConnectionStatus.Connected, robot.ConnectionStatus);
            notify.Notify(new byte[] { 2 });
            Assert.Equal(new byte[] { 2 }, Assert.Single(received));
        }

        [Fact]
        public void NamesSigDefinedPartsElseByDescriptionElseByUuid()
        {
            var custom = Guid.NewGuid();

            // A UUID in the Bluetooth base form 0000xxxx-0000-1000-8000-00805F9B34FB is named from
            // its 16-bit part; here 0x180D gives HeartRate.
            Assert.Equal("HeartRate", DisplayHelpers.GetServiceName(new GattDeviceService(new Guid("0000180D-0000-1000-8000-00805F9B34FB"))));
            Assert.Equal("Custom Service: " + custom, DisplayHelpers.GetServiceName(new GattDeviceService(custom)));
            Assert.Equal("HeartRateMeasurement", DisplayHelpers.GetCharacteristicName(new GattCharacteristic(new Guid("00002A37-0000-1000-8000-00805F9B34FB"), GattCharacteristicProperties.Notify)));
            // For a UUID that is not SIG-defined, the user description is used, and when that is
            // empty the name falls back to "Custom Characteristic: " plus the UUID.
            Assert.Equal("Motor speed", DisplayHelpers.GetCharacteristicName(new GattCharacteristic(custom, GattCharacteristicProperties.Write, "Motor speed")));
            Assert.Equal("Custom Characteristic: " + custom, DisplayHelpers.GetCharacteristicName(new GattCharacteristic(custom, GattCharacteristicProperties.Write)));
        }

        [Fact]
        public void ReadsABufferAndAShortId()
        {
            var writer = new DataWriter();
            writer.WriteBytes(new byte[] { 7, 8, 9 });

            Assert.Equal(new byte[] { 7, 8, 9 }, Utilities.ReadBufferToBytes(writer.DetachBuffer()));
            // The short Id is the 16-bit part of the base-form UUID: 00002A37-... gives 0x2A37.
            Assert.Equal(0x2A37, Utilities.ConvertUuidToShortId(new Guid("00002A37-0000-1000-8000-00805F9B34FB")));
        }
    }
}
