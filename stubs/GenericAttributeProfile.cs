// A stand-in for the Windows Runtime's GATT client API
// (Windows.Devices.Bluetooth.GenericAttributeProfile) and a BLE peripheral's GATT server, for
// machines without them: only the members that BLEClass calls, plus constructors and members with
// which the caller plays the peripheral's side.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success,
        Unreachable,
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None,
        Notify,
        Indicate,
    }

    [Flags]
    public enum GattCharacteristicProperties : uint
    {
        Write = 8,
        Notify = 16,
        Indicate = 32,
    }

    /// <summary>
    /// The stand-in's characteristics carry no presentation-format descriptor, so none is made.
    /// </summary>
    public sealed class GattPresentationFormat
    {
        private GattPresentationFormat()
        {
        }
    }

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer characteristicValue)
        {
            CharacteristicValue = characteristicValue;
        }

        public IBuffer CharacteristicValue { get; }
    }

    public sealed class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; }
        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public sealed class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public sealed class GattDescriptorsResult
    {
        internal GattDescriptorsResult(GattCommunicationStatus status)
        {
            Status = status;
        }

        public GattCommunicationStatus Status { get; }
    }

    public sealed class GattWriteResult
    {
        internal GattWriteResult(GattCommunicationStatus status)
        {
            Status = status;
        }

        public GattCommunicationStatus Status { get; }
    }

    public sealed class GattDeviceService : IDisposable
    {
        private readonly IReadOnlyList<GattCharacteristic> characteristics;

        public GattDeviceService(Guid uuid, params GattCharacteristic[] characteristics)
        {
            Uuid = uuid;
            this.characteristics = characteristics;
            foreach (var characteristic in characteristics)
            {
                characteristic.Service = this;
            }
        }

        public Guid Uuid { get; }
        internal BluetoothLEDevice Device { get; set; }

        public Task<DeviceAccessStatus> RequestAccessAsync()
        {
            return Task.FromResult(DeviceAccessStatus.Allowed);
        }

        public Task<GattCharacteristicsResult> GetCharacteristicsAsync(BluetoothCacheMode cacheMode)
        {
            return Task.FromResult(new GattCharacteristicsResult(Device.Status, characteristics));
        }

        /// <summary>
        /// The stand-in holds no system handle, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class GattCharacteristic
    {
        private readonly List<IBuffer> writtenValues = new List<IBuffer>();

        public GattCharacteristic(Guid uuid, GattCharacteristicProperties characteristicProperties, string userDescription = "")
        {
            Uuid = uuid;
            CharacteristicProperties = characteristicProperties;
            UserDescription = userDescription;
        }

        public Guid Uuid { get; }
        public GattCharacteristicProperties CharacteristicProperties { get; }
        public string UserDescription { get; }
        public IReadOnlyList<GattPresentationFormat> PresentationFormats { get; } = new GattPresentationFormat[0];
        internal GattDeviceService Service { get; set; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        /// <summary>
        /// The peripheral's side: the last CCCD value written to it.
        /// </summary>
        public GattClientCharacteristicConfigurationDescriptorValue ClientCharacteristicConfigurationDescriptor { get; private set; }

        /// <summary>
        /// The peripheral's side: each value written to it, in order.
        /// </summary>
        public IReadOnlyList<IBuffer> WrittenValues => writtenValues;

        /// <summary>
        /// The peripheral's side: when not 0, the HRESULT of the error that a write raises.
        /// </summary>
        public int WriteErrorHResult { get; set; }

        public Task<GattDescriptorsResult> GetDescriptorsAsync(BluetoothCacheMode cacheMode)
        {
            return Task.FromResult(new GattDescriptorsResult(Service.Device.Status));
        }

        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            var status = Service.Device.Status;
            if (status == GattCommunicationStatus.Success)
            {
                ClientCharacteristicConfigurationDescriptor = clientCharacteristicConfigurationDescriptorValue;
            }
            return Task.FromResult(status);
        }

        public Task<GattWriteResult> WriteValueWithResultAsync(IBuffer value)
        {
            if (WriteErrorHResult != 0)
            {
                throw new COMException("The peripheral refused the write.", WriteErrorHResult);
            }
            var status = Service.Device.Status;
            if (status == GattCommunicationStatus.Success)
            {
                writtenValues.Add(value);
            }
            return Task.FromResult(new GattWriteResult(status));
        }

        /// <summary>
        /// The peripheral's side: sends the bytes as a notification, which raises ValueChanged, and
        /// returns true; false, with nothing sent, while out of range or while the CCCD is None.
        /// </summary>
        public bool Notify(byte[] value)
        {
            if (Service.Device.Status != GattCommunicationStatus.Success
                || ClientCharacteristicConfigurationDescriptor == GattClientCharacteristicConfigurationDescriptorValue.None)
            {
                return false;
            }
            var writer = new DataWriter();
            writer.WriteBytes(value);
            ValueChanged?.Invoke(this, new GattValueChangedEventArgs(writer.DetachBuffer()));
            return true;
        }
    }
}
