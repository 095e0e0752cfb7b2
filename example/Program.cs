/*
 * Runs one round trip with a simulated robot. It builds a peripheral whose service holds a write
 * characteristic and a notify characteristic, puts it in range, and wraps its discovery record in
 * a BluetoothLEDeviceDisplay. It prints the display before and after a property update, connects,
 * and writes the command-line text. It then reads back what the peripheral recorded and has the
 * peripheral notify those bytes, which arrive through ReceiveDataEvent. Finally it prints the
 * short Ids and names of the service and characteristics, and closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;

namespace BLEClass
{
    /// <summary>
    /// Puts a stand-in robot peripheral in range, then connects to it with BLEClass, sends it the
    /// text given and receives that text back as a notification.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: dotnet run --project example -- <text to send to the robot>");
                return 1;
            }

            var command = new GattCharacteristic(new Guid("8d0c0002-3b5e-4f1a-9c55-2a6b1d7e0f01"), GattCharacteristicProperties.Write, "Robot command");
            var reply = new GattCharacteristic(new Guid("8d0c0003-3b5e-4f1a-9c55-2a6b1d7e0f01"), GattCharacteristicProperties.Notify);
            var serial = new GattDeviceService(new Guid("8d0c0001-3b5e-4f1a-9c55-2a6b1d7e0f01"), command, reply);
            // The same Id is used by the peripheral and by its DeviceInformation; the display
            // takes its BDA, c8:fd:19:4a:2b:01, from the text after the dash.
            var id = "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-c8:fd:19:4a:2b:01";
            // Without this the peripheral is not found by its Id and every GATT call answers
            // Unreachable, so Connect would give false.
            new BluetoothLEDevice(id, serial).PutInRange();

            var display = new BluetoothLEDeviceDisplay(new DeviceInformation(id, "Robot", new Dictionary<string, object>
            {
                ["System.Devices.Aep.IsConnected"] = false,
                ["System.Devices.Aep.SignalStrength"] = -70,
            }));
            Print(display);
            // The update replaces both properties, so the second Print shows IsConnected True and
            // SignalStrength -55.
            display.Update(new DeviceInfoUpdate(new DeviceInformationUpdate(id, new Dictionary<string, object>
            {
                ["System.Devices.Aep.IsConnected"] = true,
                ["System.Devices.Aep.SignalStrength"] = -55,
            })));
            Print(display);

            // Subscribed before Connect so that the notification sent below is printed.
            display.ReceiveDataEvent += (device, bytes) => Console.WriteLine($"ReceiveDataEvent from {device.Name}: \"{Encoding.UTF8.GetString(bytes)}\"");
            Console.WriteLine($"Connect: {await display.Connect()}");
            Console.WriteLine($"WriteBufferAsync: {await display.WriteBufferAsync(Encoding.UTF8.GetBytes(string.Join(" ", args)))}");
            // The characteristic records each accepted write in order, so the last entry is the
            // text just sent.
            var received = Utilities.ReadBufferToBytes(command.WrittenValues[command.WrittenValues.Count - 1]);
            Console.WriteLine($"The robot got: \"{Encoding.UTF8.GetString(received)}\"");
            // Notify raises the event synchronously while this string is built, so the
            // ReceiveDataEvent line is printed before this one, which then shows True.
            Console.WriteLine($"The robot notifies it back: {reply.Notify(received)}");

            Console.WriteLine($"Service 0x{Utilities.ConvertUuidToShortId(serial.Uuid):X4}: {DisplayHelpers.GetServiceName(serial)}");
            foreach (var characteristic in new[] { command, reply })
            {
                Console.WriteLine($"Characteristic 0x{Utilities.ConvertUuidToShortId(characteristic.Uuid):X4}: {DisplayHelpers.GetCharacteristicName(characteristic)}");
            }

            Console.WriteLine($"CloseConnect: {await display.CloseConnect()}");
            Console.WriteLine($"The robot notifies it after CloseConnect: {reply.Notify(received)}");
            return 0;
        }

        private static void Print(BluetoothLEDeviceDisplay display)
        {
            Console.WriteLine($"Name {display.Name}, BDA {display.BDA}, IsConnected {display.IsConnected}, SignalStrength {display.SignalStrength}");
        }
    }
}
