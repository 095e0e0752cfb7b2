/*
 * Captures the id, connection state and signal strength from a device-watcher update, which
 * BluetoothLEDeviceDisplay.Update(DeviceInfoUpdate) then copies onto the display object.
 */
using Windows.Devices.Enumeration;

namespace BLEClass
{
    public class DeviceInfoUpdate
    {
        public DeviceInfoUpdate(DeviceInformationUpdate deviceInfoUpdate)
        {
            Id = deviceInfoUpdate.Id;

            // When an update omits a key, the property keeps its default of false or 0, and that
            // default is still copied onto the display.
            if (deviceInfoUpdate.Properties.ContainsKey("System.Devices.Aep.IsConnected"))
            {
                IsConnected = (bool)deviceInfoUpdate.Properties["System.Devices.Aep.IsConnected"];
            }
            if (deviceInfoUpdate.Properties.ContainsKey("System.Devices.Aep.SignalStrength"))
            {
                SignalStrength = (int)deviceInfoUpdate.Properties["System.Devices.Aep.SignalStrength"];
            }
        }

        public string Id { get; }
        public bool IsConnected { get; }
        public int SignalStrength { get; }
    }
}
