// A stand-in for the Windows Runtime Bluetooth LE API (Windows.Devices.Bluetooth) and a BLE
// peripheral, for machines without them: only the members that BLEClass calls, plus a way for the
// caller to build a peripheral, put it in range or take it out, and see whether it is connected.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothCacheMode
    {
        Uncached = 1,
    }

    public enum BluetoothConnectionStatus
    {
        Disconnected = 0,
        Connected = 1,
    }

    public sealed class BluetoothLEDevice : IDisposable
    {
        private static readonly ConcurrentDictionary<string, BluetoothLEDevice> inRange = new ConcurrentDictionary<string, BluetoothLEDevice>();
        private readonly IReadOnlyList<GattDeviceService> services;

        /// <summary>
        /// A peripheral with its Id and services; it is out of range until PutInRange.
        /// </summary>
        public BluetoothLEDevice(string deviceId, params GattDeviceService[] services)
        {
            DeviceId = deviceId;
            this.services = services;
            foreach (var service in services)
            {
                service.Device = this;
            }
        }

        public string DeviceId { get; }

        /// <summary>
        /// Connected once its services are discovered in range, until Dispose closes the connection.
        /// </summary>
        public BluetoothConnectionStatus ConnectionStatus { get; private set; }

        /// <summary>
        /// What every GATT call on this peripheral answers: Unreachable while it is out of range.
        /// </summary>
        internal GattCommunicationStatus Status =>
            inRange.TryGetValue(DeviceId, out var device) && device == this ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable;

        public void PutInRange()
        {
            inRange[DeviceId] = this;
        }

        public void TakeOutOfRange()
        {
            inRange.TryRemove(new KeyValuePair<string, BluetoothLEDevice>(DeviceId, this));
        }

        /// <summary>
        /// The peripheral in range with that Id, else null.
        /// </summary>
        public static Task<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            inRange.TryGetValue(deviceId, out var device);
            return Task.FromResult(device);
        }

        public Task<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode)
        {
            if (Status == GattCommunicationStatus.Success)
            {
                ConnectionStatus = BluetoothConnectionStatus.Connected;
            }
            return Task.FromResult(new GattDeviceServicesResult(Status, services));
        }

        public void Dispose()
        {
            ConnectionStatus = BluetoothConnectionStatus.Disconnected;
        }
    }
}
