using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using EventArgsLibrary;
using Utilities;

namespace ExtendedSerialPort
{
    /// <summary>
    /// Port série qui essaie de s'ouvrir jusqu'à y parvenir, lit en continu les octets reçus et signale la perte du port
    /// </summary>
    public class ReliableSerialPort : SerialPort
    {
        /// <summary>
        /// With AutoReset off, each failed attempt restarts the timer itself, so at most one
        /// attempt is pending.
        /// </summary>
        private readonly System.Timers.Timer timerConnection = new System.Timers.Timer(1000) { AutoReset = false };
        /// <summary>
        /// A reader whose stream is no longer this one belongs to an earlier session and reports
        /// nothing.
        /// </summary>
        private Stream openedStream;

        public bool IsSerialPortConnected { get; private set; }

        public ReliableSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
            : base(portName, baudRate, parity, dataBits, stopBits)
        {
            timerConnection.Elapsed += (s, e) => Open();
            StartTryingToConnect();
        }

        /// <summary>
        /// Nouvelle tentative d'ouverture toutes les secondes jusqu'à ce que le port s'ouvre
        /// </summary>
        public void StartTryingToConnect()
        {
            timerConnection.Start();
        }

        /// <summary>
        /// Ouvre le port et lance la lecture continue ; en cas d'échec, retente toutes les secondes
        /// </summary>
        public new void Open()
        {
            // Open and Close hide the base methods, so calls through a SerialPort reference skip
            // the retry logic.
            try
            {
                base.Open();
            }
            catch (Exception)
            {
                StartTryingToConnect();
                return;
            }
            timerConnection.Stop();
            Stream stream = openedStream = BaseStream;
            // Set before the reader starts, so an immediate read failure is still reported as a
            // disconnection.
            IsSerialPortConnected = true;
            // Background thread, so it never keeps the process alive.
            new Thread(() => ReadContinuously(stream)) { IsBackground = true }.Start();
            OnSerialPortConnected();
        }

        public new void Close()
        {
            timerConnection.Stop();   // no more tries: the caller closed the port
            // Cleared before closing, so the reader's resulting failure raises no disconnection
            // event.
            IsSerialPortConnected = false;
            base.Close();
        }

        private void ReadContinuously(Stream stream)
        {
            byte[] buffer = new byte[4096];
            while (true)
            {
                int count;
                try
                {
                    count = stream.Read(buffer, 0, buffer.Length);
                }
                catch (Exception)
                {
                    // A read exception ends the loop the same way as end of stream.
                    count = 0;
                }
                if (count == 0)
                    break;
                OnDataReceived(buffer.GetRange(0, count));
            }
            // Lecture terminée sans Close() : le port est perdu
            if (IsSerialPortConnected && stream == openedStream)
            {
                IsSerialPortConnected = false;
                try
                {
                    base.Close();
                }
                catch (Exception)
                {
                }
                // No new connection attempt starts here; StartTryingToConnect must be called
                // again.
                OnSerialPortDisconnected();
            }
        }

        public event EventHandler<DataReceivedArgs> OnDataReceivedEvent;
        public virtual void OnDataReceived(byte[] data)
        {
            OnDataReceivedEvent?.Invoke(this, new DataReceivedArgs() { Data = data });
        }

        public event EventHandler OnSerialPortConnectedEvent;
        public virtual void OnSerialPortConnected()
        {
            OnSerialPortConnectedEvent?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler OnSerialPortDisconnectedEvent;
        public virtual void OnSerialPortDisconnected()
        {
            OnSerialPortDisconnectedEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
