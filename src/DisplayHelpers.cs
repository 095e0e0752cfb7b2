/*
 * Turns the UUIDs of GATT services and characteristics into readable names. A UUID counts as
 * SIG-defined when it differs from the Bluetooth base UUID only in its 16-bit short id. For such a
 * UUID, the short id is looked up by number in one of the two enums below, and the member name is
 * returned. Anything else falls back to a characteristic's user description or to a prefixed GUID
 * string. The helpers keep no state and only read the service or characteristic they are given.
 */
using System;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace BLEClass
{
    public static class DisplayHelpers
    {
        /// <summary>
        /// Returns the enum member name for a SIG-defined service, and otherwise "Custom Service: "
        /// followed by the GUID in its default hyphenated form.
        /// </summary>
        public static string GetServiceName(GattDeviceService service)
        {
            // Only UUIDs built on the base UUID carry a short id worth looking up; every other
            // UUID goes straight to the fallback.
            if (IsSigDefinedUuid(service.Uuid))
            {
                GattNativeServiceUuid serviceName;
                // The short id is passed as its decimal digits, and Enum.TryParse reads a numeric
                // string as the underlying ushort value. Example: the Battery UUID
                // 0000180F-0000-1000-8000-00805F9B34FB gives short id 0x180F, the string "6159",
                // and so the name "Battery". A number with no enum member also parses, and its
                // ToString is then just those digits.
                if (Enum.TryParse(Utilities.ConvertUuidToShortId(service.Uuid).ToString(), out serviceName))
                {
                    return serviceName.ToString();
                }
            }

            // Fall back to GUID presentation
            return "Custom Service: " + service.Uuid;
        }

        /// <summary>
        /// Tries three sources in order: the SIG enum name, then the characteristic's user
        /// description, then "Custom Characteristic: " plus the GUID.
        /// </summary>
        public static string GetCharacteristicName(GattCharacteristic characteristic)
        {
            if (IsSigDefinedUuid(characteristic.Uuid))
            {
                GattNativeCharacteristicUuid charName;
                // This is the same decimal-string lookup as for services. Any value from 0 to
                // 65535 parses into a ushort enum, so a SIG-defined UUID always returns here and
                // never reaches the user description.
                if (Enum.TryParse(Utilities.ConvertUuidToShortId(characteristic.Uuid).ToString(), out charName))
                {
                    return charName.ToString();
                }
            }

            // Try to get the user description if there is one
            if (!string.IsNullOrEmpty(characteristic.UserDescription))
            {
                // Reached only for UUIDs outside the base range whose UserDescription is neither
                // null nor empty.
                return characteristic.UserDescription;
            }

            // No name so fall back to GUID.
            return "Custom Characteristic: " + characteristic.Uuid;
        }
        /// <summary>
        /// Returns true only when the GUID equals the Bluetooth base UUID after its two lowest
        /// bytes are cleared. So only 16-bit short ids qualify; a 32-bit id with a non-zero upper
        /// half fails the test.
        /// </summary>
        private static bool IsSigDefinedUuid(Guid uuid)
        {
            var bluetoothBaseUuid = new Guid("00000000-0000-1000-8000-00805F9B34FB");
            // Guid.ToByteArray stores the first 32-bit group little-endian, so bytes 0 and 1 hold
            // the low 16 bits, which is the short id. For 0000180F-0000-1000-8000-00805F9B34FB
            // they are 0x0F and 0x18.
            var uuidBytes = uuid.ToByteArray();
            // Zero out the range specific to the bluetooth base UUID
            uuidBytes[0] = 0;
            uuidBytes[1] = 0;
            // Rebuilding from the same byte order leaves every other field intact, so the example
            // above becomes 00000000-0000-1000-8000-00805F9B34FB.
            var zeroedUuid = new Guid(uuidBytes);
            // Guid equality compares all 16 bytes, so a UUID that differs anywhere outside bytes 0
            // and 1 yields false, and the caller takes its fallback.
            return zeroedUuid == bluetoothBaseUuid;
        }
    }

    /// <summary>
    /// The Bluetooth SIG's assigned numbers of the GATT services, by their 16-bit short id.
    /// </summary>
    public enum GattNativeServiceUuid : ushort
    {
        /// <summary>
        /// Member names are the exact text GetServiceName returns, so renaming a member changes
        /// what is displayed.
        /// </summary>
        GenericAccess = 0x1800,
        GenericAttribute = 0x1801,
        ImmediateAlert = 0x1802,
        LinkLoss = 0x1803,
        TxPower = 0x1804,
        CurrentTime = 0x1805,
        ReferenceTimeUpdate = 0x1806,
        NextDstChange = 0x1807,
        Glucose = 0x1808,
        HealthThermometer = 0x1809,
        DeviceInformation = 0x180A,
        HeartRate = 0x180D,
        PhoneAlertStatus = 0x180E,
        Battery = 0x180F,
        BloodPressure = 0x1810,
        AlertNotification = 0x1811,
        HumanInterfaceDevice = 0x1812,
        ScanParameters = 0x1813,
        RunningSpeedAndCadence = 0x1814,
        AutomationIO = 0x1815,
        CyclingSpeedAndCadence = 0x1816,
        /// <summary>
        /// 0x1817 has no member, so a service with that short id still parses and is shown as the
        /// decimal "6167".
        /// </summary>
        CyclingPower = 0x1818,
        LocationAndNavigation = 0x1819,
        EnvironmentalSensing = 0x181A,
        BodyComposition = 0x181B,
        UserData = 0x181C,
        WeightScale = 0x181D,
        BondManagement = 0x181E,
        ContinuousGlucoseMonitoring = 0x181F,
        InternetProtocolSupport = 0x1820,
        IndoorPositioning = 0x1821,
        PulseOximeter = 0x1822,
        HttpProxy = 0x1823,
        TransportDiscovery = 0x1824,
        ObjectTransfer = 0x1825,
        FitnessMachine = 0x1826,
        MeshProvisioning = 0x1827,
        MeshProxy = 0x1828,
        ReconnectionConfiguration = 0x1829,
        /// <summary>
        /// The list jumps from 0x1829 to 0x183A, so short ids between them are shown as digits; for
        /// example, 0x1830 is shown as "6192".
        /// </summary>
        InsulinDelivery = 0x183A,
    }

    /// <summary>
    /// The Bluetooth SIG's assigned numbers of the GATT characteristics, by their 16-bit short id.
    /// </summary>
    public enum GattNativeCharacteristicUuid : ushort
    {
        /// <summary>
        /// Member names are the exact text GetCharacteristicName returns, so renaming a member
        /// changes what is displayed.
        /// </summary>
        DeviceName = 0x2A00,
        Appearance = 0x2A01,
        PeripheralPrivacyFlag = 0x2A02,
        ReconnectionAddress = 0x2A03,
        PeripheralPreferredConnectionParameters = 0x2A04,
        ServiceChanged = 0x2A05,
        AlertLevel = 0x2A06,
        TxPowerLevel = 0x2A07,
        DateTime = 0x2A08,
        DayOfWeek = 0x2A09,
        DayDateTime = 0x2A0A,
        ExactTime100 = 0x2A0B,
        ExactTime256 = 0x2A0C,
        DstOffset = 0x2A0D,
        TimeZone = 0x2A0E,
        LocalTimeInformation = 0x2A0F,
        SecondaryTimeZone = 0x2A10,
        TimeWithDst = 0x2A11,
        TimeAccuracy = 0x2A12,
        TimeSource = 0x2A13,
        ReferenceTimeInformation = 0x2A14,
        TimeBroadcast = 0x2A15,
        TimeUpdateControlPoint = 0x2A16,
        TimeUpdateState = 0x2A17,
        GlucoseMeasurement = 0x2A18,
        BatteryLevel = 0x2A19,
        BatteryPowerState = 0x2A1A,
        BatteryLevelState = 0x2A1B,
        TemperatureMeasurement = 0x2A1C,
        TemperatureType = 0x2A1D,
        IntermediateTemperature = 0x2A1E,
        TemperatureCelsius = 0x2A1F,
        TemperatureFahrenheit = 0x2A20,
        MeasurementInterval = 0x2A21,
        BootKeyboardInputReport = 0x2A22,
        SystemId = 0x2A23,
        ModelNumberString = 0x2A24,
        SerialNumberString = 0x2A25,
        FirmwareRevisionString = 0x2A26,
        HardwareRevisionString = 0x2A27,
        SoftwareRevisionString = 0x2A28,
        ManufacturerNameString = 0x2A29,
        Ieee1107320601RegulatoryCertificationDataList = 0x2A2A,
        CurrentTime = 0x2A2B,
        MagneticDeclination = 0x2A2C,
        /// <summary>
        /// 0x2A2D and 0x2A2E have no member and come out in decimal form; for example, 0x2A2D is
        /// shown as "10797".
        /// </summary>
        Position2D = 0x2A2F,
        Position3D = 0x2A30,
        ScanRefresh = 0x2A31,
        BootKeyboardOutputReport = 0x2A32,
        BootMouseInputReport = 0x2A33,
        GlucoseMeasurementContext = 0x2A34,
        BloodPressureMeasurement = 0x2A35,
        IntermediateCuffPressure = 0x2A36,
        HeartRateMeasurement = 0x2A37,
        BodySensorLocation = 0x2A38,
        HeartRateControlPoint = 0x2A39,
        Removable = 0x2A3A,
        ServiceRequired = 0x2A3B,
        ScientificTemperatureCelsius = 0x2A3C,
        String = 0x2A3D,
        NetworkAvailability = 0x2A3E,
        AlertStatus = 0x2A3F,
        RingerControlPoint = 0x2A40,
        RingerSetting = 0x2A41,
        AlertCategoryIdBitMask = 0x2A42,
        AlertCategoryId = 0x2A43,
        AlertNotificationControlPoint = 0x2A44,
        UnreadAlertStatus = 0x2A45,
        NewAlert = 0x2A46,
        SupportedNewAlertCategory = 0x2A47,
        SupportedUnreadAlertCategory = 0x2A48,
        BloodPressureFeature = 0x2A49,
        HidInformation = 0x2A4A,
        ReportMap = 0x2A4B,
        HidControlPoint = 0x2A4C,
        Report = 0x2A4D,
        ProtocolMode = 0x2A4E,
        ScanIntervalWindow = 0x2A4F,
        PnpId = 0x2A50,
        GlucoseFeature = 0x2A51,
        RecordAccessControlPoint = 0x2A52,
        RscMeasurement = 0x2A53,
        RscFeature = 0x2A54,
        SCControlPoint = 0x2A55,
        Digital = 0x2A56,
        DigitalOutput = 0x2A57,
        Analog = 0x2A58,
        AnalogOutput = 0x2A59,
        Aggregate = 0x2A5A,
        CscMeasurement = 0x2A5B,
        CscFeature = 0x2A5C,
        SensorLocation = 0x2A5D,
        PlxSpotCheckMeasurement = 0x2A5E,
        PlxContinuousMeasurement = 0x2A5F,
        PlxFeatures = 0x2A60,
        /// <summary>
        /// 0x2A61 has no member between PlxFeatures and this one, so it is shown as "10849".
        /// </summary>
        PulseOximetryControlPoint = 0x2A62,
        CyclingPowerMeasurement = 0x2A63,
        CyclingPowerVector = 0x2A64,
        CyclingPowerFeature = 0x2A65,
        CyclingPowerControlPoint = 0x2A66,
        LocationAndSpeed = 0x2A67,
        Navigation = 0x2A68,
        PositionQuality = 0x2A69,
        LNFeature = 0x2A6A,
        LNControlPoint = 0x2A6B,
        Elevation = 0x2A6C,
        Pressure = 0x2A6D,
        Temperature = 0x2A6E,
        Humidity = 0x2A6F,
        TrueWindSpeed = 0x2A70,
        TrueWindDirection = 0x2A71,
        ApparentWindSpeed = 0x2A72,
        ApparentWindDirection = 0x2A73,
        GustFactor = 0x2A74,
        PollenConcentration = 0x2A75,
        UVIndex = 0x2A76,
        Irradiance = 0x2A77,
        Rainfall = 0x2A78,
        WindChill = 0x2A79,
        HeatIndex = 0x2A7A,
        DewPoint = 0x2A7B,
        /// <summary>
        /// 0x2A7C is skipped just before this member and is shown as "10876".
        /// </summary>
        DescriptorValueChanged = 0x2A7D,
        AerobicHeartRateLowerLimit = 0x2A7E,
        AerobicThreshold = 0x2A7F,
        Age = 0x2A80,
        AnaerobicHeartRateLowerLimit = 0x2A81,
        AnaerobicHeartRateUpperLimit = 0x2A82,
        AnaerobicThreshold = 0x2A83,
        AerobicHeartRateUpperLimit = 0x2A84,
        DateOfBirth = 0x2A85,
        DateOfThresholdAssessment = 0x2A86,
        EmailAddress = 0x2A87,
        FatBurnHeartRateLowerLimit = 0x2A88,
        FatBurnHeartRateUpperLimit = 0x2A89,
        FirstName = 0x2A8A,
        FiveZoneHeartRateLimits = 0x2A8B,
        Gender = 0x2A8C,
        HeartRateMax = 0x2A8D,
        Height = 0x2A8E,
        HipCircumference = 0x2A8F,
        LastName = 0x2A90,
        MaximumRecommendedHeartRate = 0x2A91,
        RestingHeartRate = 0x2A92,
        SportTypeForAerobicAndAnaerobicThresholds = 0x2A93,
        ThreeZoneHeartRateLimits = 0x2A94,
        TwoZoneHeartRateLimits = 0x2A95,
        Vo2Max = 0x2A96,
        WaistCircumference = 0x2A97,
        Weight = 0x2A98,
        DatabaseChangeIncrement = 0x2A99,
        UserIndex = 0x2A9A,
        BodyCompositionFeature = 0x2A9B,
        BodyCompositionMeasurement = 0x2A9C,
        WeightMeasurement = 0x2A9D,
        WeightScaleFeature = 0x2A9E,
        UserControlPoint = 0x2A9F,
        MagneticFluxDensity2D = 0x2AA0,
        MagneticFluxDensity3D = 0x2AA1,
        Language = 0x2AA2,
        BarometricPressureTrend = 0x2AA3,
        BondManagementControlPoint = 0x2AA4,
        BondManagementFeature = 0x2AA5,
        CentralAddressResolution = 0x2AA6,
        CgmMeasurement = 0x2AA7,
        CgmFeature = 0x2AA8,
        CgmStatus = 0x2AA9,
        CgmSessionStartTime = 0x2AAA,
        CgmSessionRunTime = 0x2AAB,
        CgmSpecificOpsControlPoint = 0x2AAC,
        IndoorPositioningConfiguration = 0x2AAD,
        Latitude = 0x2AAE,
        Longitude = 0x2AAF,
        LocalNorthCoordinate = 0x2AB0,
        LocalEastCoordinate = 0x2AB1,
        FloorNumber = 0x2AB2,
        Altitude = 0x2AB3,
        Uncertainty = 0x2AB4,
        LocationName = 0x2AB5,
        Uri = 0x2AB6,
        HttpHeaders = 0x2AB7,
        HttpStatusCode = 0x2AB8,
        HttpEntityBody = 0x2AB9,
        HttpControlPoint = 0x2ABA,
        HttpsSecurity = 0x2ABB,
        TdsControlPoint = 0x2ABC,
        OtsFeature = 0x2ABD,
        ObjectName = 0x2ABE,
        ObjectType = 0x2ABF,
        ObjectSize = 0x2AC0,
        ObjectFirstCreated = 0x2AC1,
        ObjectLastModified = 0x2AC2,
        ObjectId = 0x2AC3,
        ObjectProperties = 0x2AC4,
        ObjectActionControlPoint = 0x2AC5,
        ObjectListControlPoint = 0x2AC6,
        ObjectListFilter = 0x2AC7,
        ObjectChanged = 0x2AC8,
        /// <summary>
        /// Short ids past the last member also parse and are shown as digits; for example, 0x2ACA
        /// is shown as "10954".
        /// </summary>
        ResolvablePrivateAddressOnly = 0x2AC9,
    }
}
