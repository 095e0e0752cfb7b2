using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;

namespace BLEClass
{
    public partial class BluetoothLEDeviceDisplay : INotifyPropertyChanged
    {
		BluetoothLEDevice bluetoothLeDevice = null;
		private GattDeviceService selectedDeviceService;
        private GattCharacteristic selectedCharacteristic;
        private GattCharacteristic writeCharacteristic;
        private GattCharacteristic registeredCharacteristic;
        private GattPresentationFormat presentationFormat;
        private Dictionary<string, GattDeviceService> GattDeviceServiceList = new Dictionary<string, GattDeviceService>();
        private bool subscribedForNotifications = false;
        /// <summary>
        /// Exception.HResult values compared in WriteBufferAsync's filters; unchecked is needed
        /// because these values exceed int.MaxValue.
        /// </summary>
        private readonly int E_BLUETOOTH_ATT_WRITE_NOT_PERMITTED = unchecked((int)0x80650003);
        private readonly int E_BLUETOOTH_ATT_INVALID_PDU = unchecked((int)0x80650004);
        private readonly int E_ACCESSDENIED = unchecked((int)0x80070005);
        private readonly int E_DEVICE_NOT_AVAILABLE = unchecked((int)0x800710df); // HRESULT_FROM_WIN32(ERROR_DEVICE_NOT_AVAILABLE)

        public  delegate void ReceiveDataHandle(BluetoothLEDeviceDisplay device, byte[] buff);
        public event ReceiveDataHandle ReceiveDataEvent;

        public BluetoothLEDeviceDisplay(DeviceInformation deviceInfoIn)
        {
            DeviceInformation = deviceInfoIn;
            Id = DeviceInformation.Id;
            Name = DeviceInformation.Name;
            // The text after the first '-' in Id; an Id with no '-' throws
            // IndexOutOfRangeException.
            BDA = DeviceInformation.Id.Split('-')[1];
            // These casts throw if DeviceInformation lacks either property or holds null for it.
            IsConnected = (bool)Properties["System.Devices.Aep.IsConnected"];
            SignalStrength = (int)Properties["System.Devices.Aep.SignalStrength"];

            UpdateGlyphBitmapImage();
        }

        public DeviceInformation DeviceInformation { get; private set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsConnected { get; set; }
        public string BDA { get; set; }
        public int SignalStrength { get; set; }
        IReadOnlyDictionary<String, Object> Properties { get => DeviceInformation.Properties; }

        public event PropertyChangedEventHandler PropertyChanged;

        void Update(DeviceInformationUpdate deviceInfoUpdate)
        {
            DeviceInformation.Update(deviceInfoUpdate);

            // Only IsConnected is re-read from the merged properties; SignalStrength keeps its
            // earlier value although its change is raised.
            IsConnected = (bool)Properties["System.Devices.Aep.IsConnected"];

            OnPropertyChanged("Id");
            OnPropertyChanged("Name");
            OnPropertyChanged("DeviceInformation");
            OnPropertyChanged("IsPaired");
            OnPropertyChanged("IsConnected");
            OnPropertyChanged("Properties");
            OnPropertyChanged("IsConnectable");
            OnPropertyChanged("BDA");
            OnPropertyChanged("SignalStrength");

            UpdateGlyphBitmapImage();
        }
        public void Update(DeviceInfoUpdate deviceInfoUpdate)
        {
            // A DeviceInfoUpdate without these keys carries false and 0, which overwrite the
            // current values.
            IsConnected = deviceInfoUpdate.IsConnected;
            SignalStrength = deviceInfoUpdate.SignalStrength;

            OnPropertyChanged("IsConnected");
            OnPropertyChanged("SignalStrength");
        }

        void UpdateGlyphBitmapImage()
        {
            OnPropertyChanged("GlyphBitmapImage");
        }

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// Returns false, with the services and the subscription left as they were, if the device
        /// rejects the CCCD write; Connect then fails without touching the device.
        /// </summary>
        async private Task<bool> ClearBluetoothLEDeviceAsync()
        {
            if (subscribedForNotifications)
            {
                // Need to clear the CCCD from the remote device so we stop receiving notifications
                var result = await registeredCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.None);
                if (result != GattCommunicationStatus.Success)
                {
                    return false;
                }
                else
                {
                    // The handler is detached only after the device has confirmed notifications
                    // are off, and from the characteristic it was attached to.
                    registeredCharacteristic.ValueChanged -= Characteristic_ValueChanged;
                    subscribedForNotifications = false;
                }
            }
            // Each service is disposed before the dictionary is cleared, since the dictionary is
            // what keeps them alive.
            foreach (var servicePair in GattDeviceServiceList)
            {
                servicePair.Value.Dispose();
            }

            GattDeviceServiceList.Clear();
            writeCharacteristic = null;
            bluetoothLeDevice?.Dispose();
            bluetoothLeDevice = null;

            return true;
        }

        public async Task<bool> Connect()
        {
            // Clearing first empties GattDeviceServiceList, so reconnecting does not Add a UUID
            // key that is already present.
            if (await ClearBluetoothLEDeviceAsync() == true)
            {
                BluetoothLEDevice bluetoothDevice = null;
                try
                {
                    // BT_Code: BluetoothLEDevice.FromIdAsync must be called from a UI thread because it may prompt for consent.
                    bluetoothDevice = await BluetoothLEDevice.FromIdAsync(Id);
                    // Kept so that ClearBluetoothLEDeviceAsync can release it.
                    bluetoothLeDevice = bluetoothDevice;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }

                if (bluetoothDevice != null)
                {
                    // Uncached makes the services come from the device rather than from the system
                    // cache.
                    GattDeviceServicesResult result = await bluetoothDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                    if (result.Status == GattCommunicationStatus.Success)
                    {
                        foreach (var it in result.Services)
                        {
                            // Keyed by UUID, so two services with the same UUID make Add throw
                            // ArgumentException.
                            GattDeviceServiceList.Add(it.Uuid.ToString(), it);
                        }
                    }
                    // Runs even when discovery failed; with an empty service list Subscribe
                    // returns false.
                    return await Subscribe();
                }
            }
            return false;
        }
        private async Task<bool> Subscribe()
        {
            // note: after a lot of testing, it appears that the GattDeviceService has to be stored in a
            // class variable of some sort, or it gets garbage collected and the device is then closed (from windows's perspective)
            // even though the device's communication is still open (from the device's perspective)
            // this causes (signal|all other) events on the characteristic to stop.

            bool selected = false;
            // The first service that has both a Write and a Notify characteristic is chosen; later
            // services are not examined.
            foreach (var servicePair in GattDeviceServiceList)
            {
                var service = servicePair.Value;
                RemoveValueChangedHandler();
                IReadOnlyList<GattCharacteristic> characteristics = null;
                try
                {
                    // Ensure we have access to the device.
                    var accessStatus = await service.RequestAccessAsync();
                    if (accessStatus == DeviceAccessStatus.Allowed)
                    {
                        // BT_Code: Get all the child characteristics of a service. Use the cache mode to specify uncached characteristics only 
                        // and the new Async functions to get the characteristics of unpaired devices as well. 
                        var result = await service.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
                        if (result.Status == GattCommunicationStatus.Success)
                        {
                            characteristics = result.Characteristics;
                        }
                        else
                        {
                            Debug.WriteLine("Error accessing service.");
                            // On error, act as if there are no characteristics.
                            characteristics = new List<GattCharacteristic>();
                        }
                    }
                    else
                    {
                        Debug.WriteLine("Error accessing service.");

                        // Not granted access
                        characteristics = new List<GattCharacteristic>();
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Restricted service. Can't read characteristics: " + ex.Message);
                    // On error, act as if there are no characteristics.
                    characteristics = new List<GattCharacteristic>();
                }

                // Reset per service so one service's characteristics are never paired with
                // another's.
                writeCharacteristic = null;
                selectedCharacteristic = null;
                var bWrite = false;
                var bRead = false;
                // When several characteristics qualify, the last Write one and the last Notify one
                // are kept.
                foreach (GattCharacteristic c in characteristics)
                {
                    // 使用写入功能的特征值
                    if (c.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Write))
                    {
                        writeCharacteristic = c;
                        bWrite = true;
                    }
                    // 使用读取通知功能的特征值
                    if (c.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify))
                    {
                        selectedCharacteristic = c;
                        bRead = true;
                    }
                }

                

                // Obtain a list of all descriptors for the characteristic.
                // Might need to expand this to use paging similar to GetCharacteristicsAsync
                // if there can be more than 255.
                if (bRead && bWrite)
                {
                    if (selectedCharacteristic == null)
                    {
                        Debug.WriteLine("No characteristic selected");
                        return selected;
                    }

                    GattDescriptorsResult descriptorsResult = await selectedCharacteristic.GetDescriptorsAsync(BluetoothCacheMode.Uncached);
                    if (descriptorsResult.Status != GattCommunicationStatus.Success)
                    {
                        Debug.WriteLine("Descriptor read failure: " + descriptorsResult.Status.ToString());
                    }

                    // BT_Code: There's no need to access presentation format unless there's at least one.
                    presentationFormat = null;
                    if (selectedCharacteristic.PresentationFormats.Count > 0)
                    {
                        if (selectedCharacteristic.PresentationFormats.Count.Equals(1))
                        {
                            // Get the presentation format since there's only one way of presenting it
                            presentationFormat = selectedCharacteristic.PresentationFormats[0];
                        }
                        else
                        {
                            // It's difficult to figure out how to split up a characteristic and encode its different parts properly.
                            // In this case, we'll just encode the whole thing to a string to make it easy to print out.
                        }
                    }

                    // Select it!
                    if (selectedCharacteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify))
                    {
                        // Enabling notifications.
                        if (!subscribedForNotifications)
                        {
                            GattCommunicationStatus status = GattCommunicationStatus.Unreachable;
                            GattClientCharacteristicConfigurationDescriptorValue cccdValue = GattClientCharacteristicConfigurationDescriptorValue.None;
                            // Indicate is preferred when the characteristic supports both Indicate
                            // and Notify.
                            if (selectedCharacteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Indicate))
                            {
                                cccdValue = GattClientCharacteristicConfigurationDescriptorValue.Indicate;
                            }
                            else if (selectedCharacteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify))
                            {
                                cccdValue = GattClientCharacteristicConfigurationDescriptorValue.Notify;
                            }

                            // BT_Code: Must write the CCCD in order for server to send indications.
                            // We receive them in the ValueChanged event handler.

                            try
                            {
                                status = await selectedCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(cccdValue);

                                // The handler is attached only after the device accepts the CCCD
                                // write.
                                if (status == GattCommunicationStatus.Success)
                                {
                                    AddValueChangedHandler();
                                    Debug.WriteLine("Successfully subscribed for value changes");
                                }
                                else
                                {
                                    Debug.WriteLine($"Error registering for value changes:{status}");
                                }
                            }
                            catch (UnauthorizedAccessException ex)
                            {
                                Debug.WriteLine(ex.Message);
                            }

                        }
                        else // currently subscribedForNotifications == true, which means our cccdValue is already configured.
                        {
                        }

                        // The service is selected and true is returned whether or not the CCCD
                        // write succeeded.
                        selectedDeviceService = servicePair.Value;
                        selected = true;
                        break;
                    }
                }
            }
            return selected;
        }

        /// <summary>
        /// The flag keeps the handler attached at most once. registeredCharacteristic is saved so
        /// it can be detached from the same object even after selectedCharacteristic changes.
        /// </summary>
        void AddValueChangedHandler()
        {
            if (!subscribedForNotifications)
            {
                registeredCharacteristic = selectedCharacteristic;
                registeredCharacteristic.ValueChanged += Characteristic_ValueChanged;
                subscribedForNotifications = true;
            }
        }
        /// <summary>
        /// The counterpart of AddValueChangedHandler: detaches the handler from the characteristic
        /// it was attached to.
        /// </summary>
        void RemoveValueChangedHandler()
        {
            if (subscribedForNotifications)
            {
                registeredCharacteristic.ValueChanged -= Characteristic_ValueChanged;
                subscribedForNotifications = false;
            }
        }
        /// <summary>
        /// Returns false when there is no write characteristic, on a non-success status, or on the
        /// three HRESULTs caught below. Any other exception reaches the caller.
        /// </summary>
        public async Task<bool> WriteBufferAsync(byte[] buffer)
        {
            if (writeCharacteristic == null)
            {
                return false;
            }
            try
            {
                // BT_Code: Writes the value from the buffer to the characteristic.
                var writer = new Windows.Storage.Streams.DataWriter();
                writer.WriteBytes(buffer);
                GattWriteResult result = await writeCharacteristic.WriteValueWithResultAsync(writer.DetachBuffer());

                if (result.Status == GattCommunicationStatus.Success)
                {
                    return true;
                }
                else
                {
                }
            }
            catch (Exception ex) when (ex.HResult == E_BLUETOOTH_ATT_INVALID_PDU)
            {
            }
            catch (Exception ex) when (ex.HResult == E_BLUETOOTH_ATT_WRITE_NOT_PERMITTED || ex.HResult == E_ACCESSDENIED)
            {
            }

            return false;
        }

        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Subscribers to ReceiveDataEvent run on whatever thread raises ValueChanged.
            FormatValueByPresentation(args.CharacteristicValue, presentationFormat);
        }

        private string FormatValueByPresentation(IBuffer buffer, GattPresentationFormat format)
        {
            // Passes the received bytes on to the subscribers and returns an empty string.
            if (buffer != null)
            {
                // Copies all the received bytes; an empty buffer still raises the event with a
                // zero-length array.
                var data = buffer.ToArray(0, (int)buffer.Length);
                if (ReceiveDataEvent != null)
                {
                    ReceiveDataEvent(this, data);
                }
            }
            // Always returns an empty string; the bytes go out only through ReceiveDataEvent.
            return "";
        }
        public async Task<bool> CloseConnect()
        {
            RemoveValueChangedHandler();
            return await ClearBluetoothLEDeviceAsync();
        }
    }
}
