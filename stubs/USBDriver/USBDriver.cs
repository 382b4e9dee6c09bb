// Stand-in for the QHB board's USB link (a device): no board is attached here, so SendUSBMessage writes
// the encoded frame in hex to the console, and nothing raises OnUSBDataReceivedEvent.
using System;
using EventArgsLibrary;

namespace USBDriverNS
{
    public class USBDriver
    {
        public void SendUSBMessage(object sender, MessageEncodedArgs e)
        {
            Console.WriteLine("USB -> " + BitConverter.ToString(e.Msg));
        }

#pragma warning disable 0067 // raised by the board's driver, which this stand-in replaces
        public event EventHandler<DataReceivedArgs> OnUSBDataReceivedEvent;
#pragma warning restore 0067
    }
}
