using System.IO.Ports;
using ExtendedSerialPort;
using Xunit;

namespace QHB.Tests
{
    /// <summary>
    /// Port série de WpfDebugConsole quand la carte n'est pas branchée
    /// </summary>
    public class SerialPortTests
    {
        [Fact]
        public void OpenOnAnAbsentPortKeepsTryingInsteadOfThrowing()
        {
            // This port name does not exist. Open must return without throwing and leave the port
            // marked disconnected.
            ReliableSerialPort port = new ReliableSerialPort("/dev/ttyNOPE", 115200, Parity.None, 8, StopBits.One);

            port.Open();

            Assert.False(port.IsSerialPortConnected);
        }
    }
}
