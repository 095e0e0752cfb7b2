using System;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace BLEClass
{
    public static class DisplayHelpers
    {
        public static string GetServiceName(GattDeviceService service)
        {
            if (IsSigDefinedUuid(service.Uuid))
            {
                GattNativeServiceUuid serviceName;
                // Enum.TryParse accepts any numeric string, so a short id with no named member
                // still parses, and ToString then gives the number in decimal.
                if (Enum.TryParse(Utilities.ConvertUuidToShortId(service.Uuid).ToString(), out serviceName))
                {
                    return serviceName.ToString();
                }
            }

            // Fall back to GUID presentation
            return "Custom Service: " + service.Uuid;
        }

        public static string GetCharacteristicName(GattCharacteristic characteristic)
        {
            if (IsSigDefinedUuid(characteristic.Uuid))
            {
                GattNativeCharacteristicUuid charName;
                if (Enum.TryParse(Utilities.ConvertUuidToShortId(characteristic.Uuid).ToString(), out charName))
                {
                    return charName.ToString();
                }
            }

            // Try to get the user description if there is one
            if (!string.IsNullOrEmpty(characteristic.UserDescription))
            {
                return characteristic.UserDescription;
            }

            // No name so fall back to GUID.
            return "Custom Characteristic: " + characteristic.Uuid;
        }
        /// <summary>
        /// True only for UUIDs that differ from the Bluetooth base UUID in their lowest 16 bits.
        /// For example 00001234-0000-1000-8000-00805F9B34FB matches, but
        /// 12345678-0000-1000-8000-00805F9B34FB does not.
        /// </summary>
        private static bool IsSigDefinedUuid(Guid uuid)
        {
            var bluetoothBaseUuid = new Guid("00000000-0000-1000-8000-00805F9B34FB");
            var uuidBytes = uuid.ToByteArray();
            // Zero out the range specific to the bluetooth base UUID
            uuidBytes[0] = 0;
            uuidBytes[1] = 0;
            var zeroedUuid = new Guid(uuidBytes);
            return zeroedUuid == bluetoothBaseUuid;
        }
    }
}
