// A stand-in for the Windows Runtime's device enumeration (Windows.Devices.Enumeration), for
// machines without it: only the members that BLEClass calls, plus constructors with which the
// caller plays the system that discovers a BLE peripheral and reports its changes.
using System.Collections.Generic;

namespace Windows.Devices.Enumeration
{
    public enum DeviceAccessStatus
    {
        Allowed = 1,
    }

    public sealed class DeviceInformation
    {
        private readonly Dictionary<string, object> properties;

        public DeviceInformation(string id, string name, IDictionary<string, object> properties)
        {
            Id = id;
            Name = name;
            this.properties = new Dictionary<string, object>(properties);
        }

        public string Id { get; }
        public string Name { get; }
        public IReadOnlyDictionary<string, object> Properties => properties;

        /// <summary>
        /// Merges the update's properties into these: a key it carries replaces the old value.
        /// </summary>
        public void Update(DeviceInformationUpdate updateInfo)
        {
            foreach (var property in updateInfo.Properties)
            {
                properties[property.Key] = property.Value;
            }
        }
    }

    public sealed class DeviceInformationUpdate
    {
        public DeviceInformationUpdate(string id, IDictionary<string, object> properties)
        {
            Id = id;
            Properties = new Dictionary<string, object>(properties);
        }

        public string Id { get; }
        public IReadOnlyDictionary<string, object> Properties { get; }
    }
}
