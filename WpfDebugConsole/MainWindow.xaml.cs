/*
 * Runs a two-port serial debug console. Each port's bytes go through their own MsgDecoder, and
 * each decoded frame is routed by its function code to a handler. The handler parses the payload
 * on the reading thread and passes UI updates to the window's Dispatcher. The main port fills
 * status panels from configuration and state frames, and prints text, record-status and detection
 * frames into paragraphConsole. The alternate port prints raw hex and a smaller set of decoded
 * frames into paragraphConsoleAlt. A half-second timer drives two alive indicators, and optional
 * file logging appends printed lines to a file chosen per console.
 */
using ExtendedSerialPort;
using MessageDecoder;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Threading;
using EventArgsLibrary;
using Utilities;

namespace WpfDebugConsole
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Main link. It is null until the first Open click and set back to null when a connected
        /// port is closed, so the next click rebuilds it with a fresh decoder and fresh handlers.
        /// </summary>
        ReliableSerialPort port;
        /// <summary>
        /// Alternate link, managed the same way by buttonOpenCloseAltCOMPort_Click, except that
        /// creating it never starts the alive timer.
        /// </summary>
        ReliableSerialPort port2;

        /// <summary>
        /// One decoder per port, each fed only by its own port's OnDataReceivedEvent, so the two
        /// byte streams are decoded separately.
        /// </summary>
        MsgDecoder msgDecoder;
        MsgDecoder msgDecoder2;

        /// <summary>
        /// Fires every 500 ms once the main port has been created; nothing in this file stops it.
        /// </summary>
        System.Timers.Timer timerIsAlive;
        /// <summary>
        /// Timer ticks since the last GetConfiguration frame on the main port. The timer increments
        /// it and that frame resets it to 0; at 5 or more the multiplexer label shows Not Alive.
        /// </summary>
        int multiplexerNoPingCounter = 0;
        /// <summary>
        /// Timer ticks since the last StateInfo frame on the main port, reset by that frame and
        /// compared against 5 for the supervisor label.
        /// </summary>
        int supervisorNoPingCounter = 0;
        UInt32 lastTimeStamp = 0;
        /// <summary>
        /// Last RecordInfo status text accepted for the main console; a status is printed only when
        /// it differs from this value.
        /// </summary>
        string lastStatus = null;
        /// <summary>
        /// True only after the save dialog returned a file name; cleared when the box is unchecked
        /// or the dialog is cancelled.
        /// </summary>
        bool logDebugInFile = false;
        /// <summary>
        /// Path used by every append-mode StreamWriter for the main console; read only while
        /// logDebugInFile is true.
        /// </summary>
        string debugLogfilename;


        UInt32 lastTimeStampAlt = 0;
        /// <summary>
        /// Alt counterpart of lastStatus, so each console tracks status changes on its own.
        /// </summary>
        string lastStatusAlt = null;
        /// <summary>
        /// Alt logging flag and path, set only by the Alt log check-box handlers and read only by
        /// ProcessDecodedMessageAlt.
        /// </summary>
        bool logDebugInFileAlt = false;
        string debugLogfilenameAlt;


        /// <summary>
        /// Filters read inside the dispatched lambdas at the moment each line is drawn. They are
        /// public properties, and the window is its own DataContext, so bindings can reach them. A
        /// false flag hides matching lines both on screen and in the log file.
        /// </summary>
        public bool printADCTask { get; set; } = false;
        /// <summary>
        /// Governs Debug lines that contain Task_Supervisor but not the threshold keyword, which is
        /// tested first.
        /// </summary>
        public bool printSupervisorTask { get; set; } = true;
        /// <summary>
        /// printGPSRaw covers Console lines that contain GPS but not GPS PARSED; printGPSParsed
        /// covers the latter.
        /// </summary>
        public bool printGPSRaw { get; set; } = true;
        public bool printGPSParsed { get; set; } = true;
        /// <summary>
        /// Governs Console lines containing CONFIG, unless an earlier GPS test already matched
        /// them.
        /// </summary>
        public bool printConfig { get; set; } = true;
        /// <summary>
        /// Applies to ERROR lines from both Console and Debug frames, but only when no earlier
        /// keyword in the chain matched first.
        /// </summary>
        public bool printERROR { get; set; } = true;
        /// <summary>
        /// Read by the disconnect handlers when a disconnect is raised; if true, the port is asked
        /// to start reconnecting.
        /// </summary>
        bool autoReconnect = false;

        /// <summary>
        /// Gates MsgReceived, the hex dump of every chunk the alternate port delivers.
        /// </summary>
        public bool printAltCOMMsgRaw { get; set; } = true;
        /// <summary>
        /// Gates the Alt decoder's event adapter; when false, decoded Alt frames are dropped before
        /// any parsing or logging.
        /// </summary>
        public bool printAltMsgDecoded { get; set; } = true;

        public MainWindow()
        {
            // InitializeComponent creates the named XAML elements, so it must run before
            // paragraphConsole or any other control is touched.
            InitializeComponent();
            // Making the window its own DataContext is what lets bindings reach the print*
            // properties.
            this.DataContext = this;
            paragraphConsole.FontSize = 14;
            // Created here, but started only when the main port is first built. Its Elapsed event
            // is raised on a thread-pool thread, not the UI thread.
            timerIsAlive = new System.Timers.Timer(500);
            timerIsAlive.Elapsed += TimerIsAlive_Elapsed;
        }


        /// <summary>
        /// Every tick increments both silence counters, then posts a UI update that paints each
        /// label red at 5 or more ticks and green below. Example: a StateInfo frame resets the
        /// supervisor counter to 0. Ticks at 0.5, 1.0, 1.5, 2.0 and 2.5 s raise it to 5, so the
        /// label turns red about 2.5 s after the last frame unless another arrives.
        /// </summary>
        private void TimerIsAlive_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The counters are changed here, before dispatch; the lambda only reads them, and the
            // frame handlers reset them on the reading thread.
            supervisorNoPingCounter++;
            multiplexerNoPingCounter++;
            // Controls belong to the UI thread, so label changes are posted through the Dispatcher
            // instead of being made from the timer thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (supervisorNoPingCounter >= 5)
                {
                    labelSupervisorIsAlive.Background = System.Windows.Media.Brushes.Red;
                    labelSupervisorIsAlive.Content = "Not Alive";
                }
                else
                {
                    labelSupervisorIsAlive.Background = System.Windows.Media.Brushes.Green;
                    labelSupervisorIsAlive.Content = "Is Alive";
                }
                if (multiplexerNoPingCounter >= 5)
                {
                    labelMultiplexerIsAlive.Background = System.Windows.Media.Brushes.Red;
                    labelMultiplexerIsAlive.Content = "Not Alive";
                }
                else
                {
                    labelMultiplexerIsAlive.Background = System.Windows.Media.Brushes.Green;
                    labelMultiplexerIsAlive.Content = "Is Alive";
                }
                // Keeps the button caption in step with the real link state, which can change
                // without a click, for example after a disconnect event.
                if (port != null)
                {
                    if (port.IsSerialPortConnected == true)
                        buttonOpenClosePort.Content = "Close";
                    else
                        buttonOpenClosePort.Content = "Open";
                }
            }));
        }
        /// <summary>
        /// Has three paths. With no port, it creates and wires one. With a connected port, it
        /// closes and discards it. With a port that exists but is not connected, it points the port
        /// at the selected name and reopens it.
        /// </summary>
        private void buttonOpenClosePort_Click(object sender, RoutedEventArgs e)//Open COM
        {

            if (port == null)
            {
                // With nothing selected the click does nothing; the drop-down must be opened
                // first, because that is what fills the list.
                if (comboBoxCOMSelection.SelectedItem != null)
                {
                    // Link settings are fixed: 115200 baud, 8 data bits, no parity, one stop bit.
                    port = new ReliableSerialPort(comboBoxCOMSelection.SelectedItem.ToString(), 115200, Parity.None, 8, StopBits.One);
                    msgDecoder = new MsgDecoder();
                    // Data path: raw bytes feed the decoder, and each complete frame raises
                    // OnMessageDecodedEvent into ProcessDecodedMessage. A close discards both port
                    // and decoder, so these handlers are attached once per object and never twice.
                    port.OnDataReceivedEvent += msgDecoder.DecodeMsgReceived;
                    port.OnSerialPortDisconnectedEvent += SerialPortDisconnected;
                    port.OnSerialPortConnectedEvent += SerialPortConnected;
                    msgDecoder.OnMessageDecodedEvent += ProcessDecodedMessage;
                    // The caption is set to Close as soon as the port object exists; the timer
                    // callback later corrects it from IsSerialPortConnected.
                    buttonOpenClosePort.Content = "Close";
                    // Calling Start on a timer that is already running leaves it running, so
                    // rebuilding the port after a close does no harm here.
                    timerIsAlive.Start();
                }
            }
            else
            {
                // A connected port is closed and the reference dropped, so the next click takes
                // the creation path again with a new decoder.
                if (port.IsSerialPortConnected == true)
                {
                    port.Close();
                    port = null;
                    buttonOpenClosePort.Content = "Open";
                }
                else
                {
                    // The port object is cast to SerialPort to reach PortName. The name is
                    // reassigned only when the combo box text differs from the current name, and
                    // then Open is retried.
                    if (comboBoxCOMSelection.Text != ((SerialPort)port).PortName)
                        ((SerialPort)port).PortName = comboBoxCOMSelection.SelectedItem.ToString();
                    port.Open();
                    buttonOpenClosePort.Content = "Close";
                }
            }
        }
        /// <summary>
        /// Rebuilds the list each time it opens, so ports added or removed since the last look
        /// appear. Distinct keeps each name only once.
        /// </summary>
        private void comboBoxCOMSelection_DropDownOpened(object sender, EventArgs e)
        {
            string[] portNames = SerialPort.GetPortNames();
            portNames = portNames.Distinct().ToArray();
            comboBoxCOMSelection.Items.Clear();
            foreach (string portName in portNames)
                comboBoxCOMSelection.Items.Add(portName);

        }
        /// <summary>
        /// Removes every inline from the main console; the log file is not touched.
        /// </summary>
        private void buttonClearConsole_Click(object sender, RoutedEventArgs e)
        {
            paragraphConsole.Inlines.Clear();
        }
        /// <summary>
        /// Can be raised away from the UI thread. It posts a red timestamp and a Serial Port
        /// Disconnected line to the main console, then, if auto-reconnect is on and the port still
        /// exists, asks the port to reconnect.
        /// </summary>
        private void SerialPortDisconnected(object sender, EventArgs e)
        {
            paragraphConsole.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                string str;
                // This timestamp format is used throughout: the current culture's long time, a
                // plus sign, the milliseconds and a colon, with (UTC) in front when the box is
                // ticked. Example: 14:03:07 with 25 ms gives 14:03:07+25:, and the milliseconds
                // are not zero-padded.
                if (checkBoxPrintUTC.IsChecked == true)
                    str = "(UTC)" + DateTime.UtcNow.ToLongTimeString() + "+" + DateTime.UtcNow.Millisecond.ToString() + ":";
                else
                    str = DateTime.Now.ToLongTimeString() + "+" + DateTime.Now.Millisecond.ToString() + ":";

                // The line is built from two bold italic red runs: the timestamp, then the message
                // with its own trailing newline.
                Run run = new Run();
                run.FontStyle = FontStyles.Italic;
                run.Text = str;
                run.FontWeight = FontWeights.Bold;
                run.Foreground = Brushes.Red;
                paragraphConsole.Inlines.Add(run);
                run = new Run();

                run.FontStyle = FontStyles.Italic;
                run.FontWeight = FontWeights.Bold;
                run.Foreground = Brushes.Red;
                run.Text = "Serial Port Disconnected\n";
                paragraphConsole.Inlines.Add(run);

            }));

            // Runs on the raising thread right away, not inside the dispatched lambda, so
            // autoReconnect is read at the moment of the disconnect.
            if (port != null && autoReconnect == true)
                port.StartTryingToConnect();
        }
        /// <summary>
        /// Alt twin of SerialPortDisconnected. It writes the same red lines into
        /// paragraphConsoleAlt, takes its UTC choice from checkBoxPrintUTCAlt, and reconnects
        /// port2.
        /// </summary>
        private void SerialPortAltDisconnected(object sender, EventArgs e)
        {
            paragraphConsoleAlt.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                string str;
                if (checkBoxPrintUTCAlt.IsChecked == true)
                    str = "(UTC)" + DateTime.UtcNow.ToLongTimeString() + "+" + DateTime.UtcNow.Millisecond.ToString() + ":";
                else
                    str = DateTime.Now.ToLongTimeString() + "+" + DateTime.Now.Millisecond.ToString() + ":";

                Run run = new Run();
                run.FontStyle = FontStyles.Italic;
                run.Text = str;
                run.FontWeight = FontWeights.Bold;
                run.Foreground = Brushes.Red;
                paragraphConsoleAlt.Inlines.Add(run);
                run = new Run();

                run.FontStyle = FontStyles.Italic;
                run.FontWeight = FontWeights.Bold;
                run.Foreground = Brushes.Red;
                run.Text = "Serial Port Disconnected\n";
                paragraphConsoleAlt.Inlines.Add(run);

            }));

            if (port2 != null && autoReconnect == true)
                port2.StartTryingToConnect();
        }
        /// <summary>
        /// Posts a green timestamp and a Serial Port Connected line to the main console; no other
        /// state changes.
        /// </summary>
        private void SerialPortConnected(object sender, EventArgs e)
        {
            paragraphConsole.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                string str;
                if (checkBoxPrintUTC.IsChecked == true)
                    str = "(UTC)" + DateTime.UtcNow.ToLongTimeString() + "+" + DateTime.UtcNow.Millisecond.ToString() + ":";
                else
                    str = DateTime.Now.ToLongTimeString() + "+" + DateTime.Now.Millisecond.ToString() + ":";


                // Each Run is a separate inline; the newline at the end of the second one is what
                // ends the console line.
                Run run = new Run();
                run.FontStyle = FontStyles.Italic;
                run.Text = str;
                run.FontWeight = FontWeights.Bold;
                run.Foreground = Brushes.Green;
                paragraphConsole.Inlines.Add(run);
                run = new Run();

                run.FontStyle = FontStyles.Italic;
                run.Text = str;
                run.FontWeight = FontWeights.Bold;
                run.Foreground = Brushes.Green;
                run.Text = "Serial Port Connected\n";
                paragraphConsole.Inlines.Add(run);

            }));
        }
        /// <summary>
        /// Alt twin of SerialPortConnected, writing into paragraphConsoleAlt and taking its UTC
        /// choice from checkBoxPrintUTCAlt.
        /// </summary>
        private void SerialPortAltConnected(object sender, EventArgs e)
        {
            paragraphConsoleAlt.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                string str;
                if (checkBoxPrintUTCAlt.IsChecked == true)
                    str = "(UTC)" + DateTime.UtcNow.ToLongTimeString() + "+" + DateTime.UtcNow.Millisecond.ToString() + ":";
                else
                    str = DateTime.Now.ToLongTimeString() + "+" + DateTime.Now.Millisecond.ToString() + ":";


                Run run = new Run();
                run.FontStyle = FontStyles.Italic;
                run.Text = str;
                run.FontWeight = FontWeights.Bold;
                run.Foreground = Brushes.Green;
                paragraphConsoleAlt.Inlines.Add(run);
                run = new Run();

                run.FontStyle = FontStyles.Italic;
                run.Text = str;
                run.FontWeight = FontWeights.Bold;
                run.Foreground = Brushes.Green;
                run.Text = "Serial Port Connected\n";
                paragraphConsoleAlt.Inlines.Add(run);

            }));
        }

        /// <summary>
        /// Event adapter for the main decoder. It narrows the function code to Int16 and the length
        /// to UInt16, then calls the typed overload, which can also be called directly with values
        /// from elsewhere.
        /// </summary>
        public void ProcessDecodedMessage(object sender, MessageDecodedArgs e)
        {
            ProcessDecodedMessage((Int16)(e.MsgFunction), (UInt16)(e.MsgPayloadLength), e.MsgPayload);


        }
        /// <summary>
        /// Handles one main-port frame, chosen by function code. Binary frames are parsed into
        /// locals on the calling thread, then a dispatched lambda copies those locals into
        /// controls. Text frames are decoded, filtered and drawn inside the lambda. Multi-byte
        /// integers arrive high byte first and are reversed before BitConverter; floats are
        /// converted without reversing. Each case expects the payload to reach its highest offset.
        /// </summary>
        public void ProcessDecodedMessage(Int16 command, UInt16 payloadLength, byte[] payload)
        {
            // Scratch buffer, reassigned for each multi-byte field.
            byte[] bytes;
            switch (command)
            {
                // Configuration frame, 39 bytes in this order: UART1 enable, baud (4), forward;
                // UART2 the same; UART3 enable, baud, forward, flow control; UART5 enable, baud,
                // flow control; timestamp (4); flags; battery mV (2); pressure rate as a float
                // (4); light integration time (2); light gain.
                case (int)MsgFunctions.GetConfiguration:
                    {
                        bool uart1IsEnable;
                        UInt32 uart1BaudRate;
                        bool uart1Forward;
                        bool uart2IsEnable;
                        UInt32 uart2BaudRate;
                        bool uart2Forward;
                        bool uart3IsEnable;
                        UInt32 uart3BaudRate;
                        bool uart3Forward;
                        bool uart3IsFlowControl;
                        bool uart5IsEnable;
                        UInt32 uart5BaudRate;
                        bool uart5IsFlowControl;
                        byte flags;
                        float pressureFreq;
                        UInt16 lightIntegrationTime;
                        byte lightGain;
                        UInt16 battVoltage;
                        UInt32 CurrentTimeStamp;

                        // The frame counts as a multiplexer ping as soon as it is recognised,
                        // before any field is parsed.
                        multiplexerNoPingCounter = 0;
                        // i is a running offset. Single-byte reads use i++, and each multi-byte
                        // copy is followed by adding its width.
                        int i = 0;
                        // ToBoolean returns true for any non-zero byte.
                        uart1IsEnable = BitConverter.ToBoolean(payload, i++);
                        // Big-endian on the wire; reversing gives BitConverter its low-byte-first
                        // order on a little-endian host. Example: bytes 00 01 C2 00 reverse to 00
                        // C2 01 00, which ToUInt32 reads as 0x0001C200 = 115200.
                        bytes = payload.GetRange(i, 4).Reverse().ToArray();
                        i += 4;
                        uart1BaudRate = BitConverter.ToUInt32(bytes, 0);
                        uart1Forward = BitConverter.ToBoolean(payload, i++);

                        // UART2 repeats UART1's six-byte pattern, at offsets 6 to 11.
                        uart2IsEnable = BitConverter.ToBoolean(payload, i++);
                        bytes = payload.GetRange(i, 4).Reverse().ToArray();
                        i += 4;
                        uart2BaudRate = BitConverter.ToUInt32(bytes, 0);
                        uart2Forward = BitConverter.ToBoolean(payload, i++);

                        // UART3 adds a flow-control byte after forward, so it takes seven bytes,
                        // offsets 12 to 18.
                        uart3IsEnable = BitConverter.ToBoolean(payload, i++);
                        bytes = payload.GetRange(i, 4).Reverse().ToArray();
                        i += 4;
                        uart3BaudRate = BitConverter.ToUInt32(bytes, 0);
                        uart3Forward = BitConverter.ToBoolean(payload, i++);
                        uart3IsFlowControl = BitConverter.ToBoolean(payload, i++);

                        // UART5 has no forward byte: enable, baud, flow control, offsets 19 to 24.
                        uart5IsEnable = BitConverter.ToBoolean(payload, i++);
                        bytes = payload.GetRange(i, 4).Reverse().ToArray();
                        i += 4;
                        uart5BaudRate = BitConverter.ToUInt32(bytes, 0);
                        uart5IsFlowControl = BitConverter.ToBoolean(payload, i++);
                        // The timestamp comes right after UART5's flow-control byte, at offsets 25
                        // to 28, before the flags byte at 29.
                        bytes = payload.GetRange(i, 4).Reverse().ToArray();
                        i += 4;
                        CurrentTimeStamp = BitConverter.ToUInt32(bytes, 0);

                        // Flag bits, decoded in the UI lambda: 0 GPS detected, 1 GPS initialized,
                        // 2 GPS enabled, 3 light sensor initialized, 4 pressure enabled, 5 LEDs
                        // disabled.
                        flags = payload[i++];

                        // Battery voltage in millivolts, big-endian at offsets 30 and 31.
                        bytes = payload.GetRange(i, 2).Reverse().ToArray();
                        i += 2;
                        battVoltage = BitConverter.ToUInt16(bytes, 0);

                        // The float is not reversed, so its four bytes at 32 to 35 are taken in
                        // arrival order.
                        bytes = payload.GetRange(i, 4).ToArray();
                        i += 4;
                        pressureFreq = BitConverter.ToSingle(bytes, 0);

                        // Integration time in milliseconds at offsets 36 and 37, big-endian; the
                        // gain byte at 38 is the last field, leaving i at 39.
                        bytes = payload.GetRange(i, 2).Reverse().ToArray();
                        i += 2;
                        lightIntegrationTime = BitConverter.ToUInt16(bytes, 0);
                        lightGain = payload[i++];

                        // The lambda reads only the parsed locals, which are never changed after
                        // this point, so it needs nothing more from the payload.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            checkBoxUart1IsEnabled.IsChecked = uart1IsEnable;
                            // Baud rates are shown as the raw decoded number, e.g. Baudrate:
                            // 115200.
                            labelUart1Baudrate.Content = "Baudrate: " + uart1BaudRate.ToString();
                            checkBoxUart1IsForwardMode.IsChecked = uart1Forward;

                            checkBoxUart2IsEnabled.IsChecked = uart2IsEnable;
                            labelUart2Baudrate.Content = "Baudrate: " + uart2BaudRate.ToString();
                            checkBoxUart2IsForwardMode.IsChecked = uart2Forward;

                            checkBoxUart3IsEnabled.IsChecked = uart3IsEnable;
                            labelUart3Baudrate.Content = "Baudrate: " + uart3BaudRate.ToString();
                            checkBoxUart3IsForwardMode.IsChecked = uart3Forward;
                            checkBoxUart3IsFlowControl.IsChecked = uart3IsFlowControl;

                            checkBoxUart5IsEnabled.IsChecked = uart5IsEnable;
                            labelUart5Baudrate.Content = "Baudrate: " + uart5BaudRate.ToString();
                            checkBoxUart5IsFlowControl.IsChecked = uart5IsFlowControl;

                            // Each check box reads one bit: shift right by n, then mask with 1.
                            // Example: flags 0x05 (binary 101) ticks GPS detected and GPS enabled
                            // and clears GPS initialized.
                            checkBoxGPSIsDetected.IsChecked = Convert.ToBoolean(flags & 0x01);
                            checkBoxGPSIsInitialized.IsChecked = Convert.ToBoolean((flags >> 1) & 0x01);
                            checkBoxGPSIsEnabled.IsChecked = Convert.ToBoolean((flags >> 2) & 0x01);
                            checkBoxLightIsInitialized.IsChecked = Convert.ToBoolean((flags >> 3) & 0x01);
                            checkBoxPressureIsEnabled.IsChecked = Convert.ToBoolean((flags >> 4) & 0x01);
                            checkBoxLEDsDisabled.IsChecked = Convert.ToBoolean((flags >> 5) & 0x01);

                            // The pressure rate float is shown with default formatting and no
                            // unit.
                            labelPressureFreq.Content = "Rate: " + pressureFreq.ToString();
                            labelLightIntegrationTime.Content = "Integration Time: " + lightIntegrationTime.ToString() + "ms";
                            // Only gain codes 0, 16, 32 and 48 have names; any other value leaves
                            // text empty, so the label reads Gain: with nothing after it.
                            string text = "";
                            switch (lightGain)
                            {
                                case 0:
                                    text = "LOW(X1)";
                                    break;
                                case 16:
                                    text = "MED(X25)";
                                    break;
                                case 32:
                                    text = "HIGH(X428)";
                                    break;
                                case 48:
                                    text = "MAX(X9876)";
                                    break;
                            }
                            labelLightGain.Content = "Gain: " + text;
                            labelBattVoltage.Content = "Main Voltage: " + battVoltage.ToString() + " mV";
                            labelMultTimestamp.Content = "TimeStamp: " + CurrentTimeStamp.ToString();


                        }));


                    }
                    break;
                // Text lines tagged (PIC24). Each line is tested against keywords in a fixed
                // order, and the first match decides its colour and which print flag applies.
                case (int)MsgFunctions.Console:
                    {
                        paragraphConsole.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            bool produceOutput = false;

                            // Encoding.Default is the system default encoding, applied to the
                            // whole payload array.
                            string text = Encoding.Default.GetString(payload);
                            // A newline is appended so each message ends its own console line and
                            // log line.
                            string logText = text + "\n";
                            string str;
                            if (checkBoxPrintUTC.IsChecked == true)
                                str = "(UTC)" + DateTime.UtcNow.ToLongTimeString() + "+" + DateTime.UtcNow.Millisecond.ToString() + ":";
                            else
                                str = DateTime.Now.ToLongTimeString() + "+" + DateTime.Now.Millisecond.ToString() + ":";


                            // run holds the timestamp and run2 the source tag. Both are built
                            // first and added only by a branch that decides to print.
                            Run run = new Run();
                            run.FontStyle = FontStyles.Italic;
                            run.Text = str;
                            run.FontWeight = FontWeights.Bold;
                            run.Foreground = Brushes.LightGreen;

                            Run run2 = new Run();
                            run2.FontStyle = FontStyles.Italic;
                            run2.Text = "(PIC24)";
                            run2.FontWeight = FontWeights.Bold;
                            run2.Foreground = Brushes.LightSeaGreen;


                            // GPS PARSED is tested before GPS because every parsed line also
                            // contains GPS; swapping the tests would send parsed lines to the raw
                            // filter. Later keywords are tested only when earlier ones miss, so a
                            // line containing GPS and ERROR is governed by printGPSRaw, not
                            // printERROR.
                            if (logText.Contains("GPS PARSED"))
                            {
                                if (printGPSParsed == true)
                                {
                                    // produceOutput marks that a filter branch showed the line;
                                    // only then is it written to the log file.
                                    produceOutput = true;
                                    paragraphConsole.Inlines.Add(run);
                                    paragraphConsole.Inlines.Add(run2);
                                    run = new Run();

                                    run.Text = logText;
                                    run.Foreground = Brushes.LightSalmon;

                                    paragraphConsole.Inlines.Add(run);
                                }
                            }
                            else if (logText.Contains("GPS"))
                            {
                                // Raw GPS lines, which contain GPS but not GPS PARSED, are drawn
                                // in orange.
                                if (printGPSRaw == true)
                                {
                                    produceOutput = true;
                                    paragraphConsole.Inlines.Add(run);
                                    paragraphConsole.Inlines.Add(run2);
                                    run = new Run();

                                    run.Text = logText;
                                    run.Foreground = Brushes.Orange;

                                    paragraphConsole.Inlines.Add(run);
                                }
                            }
                            else if (logText.Contains("CONFIG"))
                            {
                                // CONFIG lines are drawn in blue when printConfig is set.
                                if (printConfig == true)
                                {
                                    produceOutput = true;
                                    paragraphConsole.Inlines.Add(run);
                                    paragraphConsole.Inlines.Add(run2);
                                    run = new Run();

                                    run.Text = logText;
                                    run.Foreground = Brushes.Blue;

                                    paragraphConsole.Inlines.Add(run);
                                }
                            }
                            else if (logText.Contains("Task_ADC"))
                            {
                                // Task_ADC lines are hidden by default, because printADCTask
                                // starts false.
                                if (printADCTask == true)
                                {
                                    produceOutput = true;
                                    paragraphConsole.Inlines.Add(run);
                                    paragraphConsole.Inlines.Add(run2);
                                    // Inlines.Add with a string adds an unstyled run, so ADC text
                                    // uses the paragraph's default look.
                                    paragraphConsole.Inlines.Add(logText);
                                }
                            }
                            else if (logText.Contains("ERROR"))
                            {
                                // ERROR lines are drawn bold red, after the timestamp and tag.
                                if (printERROR == true)
                                {
                                    produceOutput = true;
                                    paragraphConsole.Inlines.Add(run);
                                    paragraphConsole.Inlines.Add(run2);
                                    run = new Run();

                                    run.Text = logText;
                                    run.FontWeight = FontWeights.Bold;
                                    run.Foreground = Brushes.Red;
                                    paragraphConsole.Inlines.Add(run);
                                }
                            }
                            else
                            {
                                // A line that matches no keyword is always shown, with a timestamp
                                // but no (PIC24) tag. produceOutput stays false, so it is not
                                // written to the log file.
                                paragraphConsole.Inlines.Add(run);
                                paragraphConsole.Inlines.Add(logText);
                            }
                            // Logs only what a filter branch printed. Each write opens the file in
                            // append mode and closes it at the end of the using block, so the file
                            // is complete after every line. The logged form is timestamp, tag and
                            // text, e.g. 14:03:07+25:(PIC24)GPS fix followed by a newline.
                            if (logDebugInFile & produceOutput)
                            {
                                using (StreamWriter file = new StreamWriter(debugLogfilename, true))
                                {
                                    file.Write(str + run2.Text + logText);
                                }
                            }

                            // Auto-scroll: PART_ContentHost, found in the viewer's template, is
                            // its inner ScrollViewer. Scrolling it to the bottom keeps the newest
                            // line in view.
                            if (checkBoxDefilementAuto.IsChecked == true)
                            {

                                ScrollViewer scrollViewer = flowDocumentScrollViewerConsole.Template.FindName("PART_ContentHost", flowDocumentScrollViewerConsole) as ScrollViewer;
                                scrollViewer.ScrollToBottom();
                            }

                        }));
                    }
                    break;
                // Text lines tagged (From CC). Unlike the Console case, the timestamp run is added
                // before filtering.
                case (int)MsgFunctions.Debug:
                    {
                        // Background priority lets these lines wait behind input and rendering
                        // work already queued on the UI thread.
                        paragraphConsole.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            bool produceOutput = false;
                            string text = Encoding.Default.GetString(payload);
                            string logText = text + "\n";

                            string str;
                            if (checkBoxPrintUTC.IsChecked == true)
                                str = "(UTC)" + DateTime.UtcNow.ToLongTimeString() + "+" + DateTime.UtcNow.Millisecond.ToString() + ":";
                            else
                                str = DateTime.Now.ToLongTimeString() + "+" + DateTime.Now.Millisecond.ToString() + ":";

                            Run run = new Run();
                            run.FontStyle = FontStyles.Italic;
                            run.Text = str;
                            run.FontWeight = FontWeights.Bold;
                            run.Foreground = Brushes.LightGreen;
                            // Added before any keyword test, so the timestamp appears even when
                            // the line itself is filtered out.
                            paragraphConsole.Inlines.Add(run);
                            Run run2 = new Run();

                            run2.FontStyle = FontStyles.Italic;
                            run2.Text = "(From CC)";
                            run2.FontWeight = FontWeights.Bold;
                            run2.Foreground = Brushes.LightSkyBlue;

                            // Threshold lines are always shown and logged; no print flag applies
                            // to them.
                            if (logText.Contains("Mag Exceed Treshold"))
                            {
                                produceOutput = true;
                                paragraphConsole.Inlines.Add(run2);
                                run = new Run();

                                run.Text = logText;
                                run.Foreground = Brushes.Violet;
                                paragraphConsole.Inlines.Add(run);
                            }
                            else if (logText.Contains("Task_Supervisor"))
                            {
                                // When printSupervisorTask is false the text is hidden, but its
                                // timestamp, already added above, stays on screen.
                                if (printSupervisorTask == true)
                                {
                                    produceOutput = true;
                                    paragraphConsole.Inlines.Add(run2);
                                    run = new Run();

                                    run.Text = logText;
                                    run.Foreground = Brushes.DarkBlue;
                                    paragraphConsole.Inlines.Add(run);
                                }
                            }
                            else if (logText.Contains("ERROR"))
                            {
                                // ERROR is tested only after the two earlier keywords miss; it is
                                // drawn bold red.
                                if (printERROR == true)
                                {
                                    produceOutput = true;
                                    paragraphConsole.Inlines.Add(run2);
                                    run = new Run();

                                    run.Text = logText;
                                    run.FontWeight = FontWeights.Bold;
                                    run.Foreground = Brushes.Red;
                                    paragraphConsole.Inlines.Add(run);
                                }
                            }
                            else
                            {
                                // Unmatched Debug lines are shown and also logged, unlike
                                // unmatched Console lines.
                                produceOutput = true;
                                paragraphConsole.Inlines.Add(run2);
                                paragraphConsole.Inlines.Add(logText);
                            }
                            if (logDebugInFile & produceOutput)
                            {
                                using (StreamWriter file = new StreamWriter(debugLogfilename, true))
                                {
                                    // The log line uses the same timestamp string as the screen,
                                    // followed by the (From CC) tag and the text.
                                    file.Write(str + run2.Text + logText);
                                }
                            }
                            if (checkBoxDefilementAuto.IsChecked == true)
                            {

                                ScrollViewer scrollViewer = flowDocumentScrollViewerConsole.Template.FindName("PART_ContentHost", flowDocumentScrollViewerConsole) as ScrollViewer;
                                scrollViewer.ScrollToBottom();
                            }

                        }));
                    }
                    break;
                // payload[0] is a recording state from 0 to 8, mapped to a label. Any other value
                // leaves status null.
                case (int)MsgFunctions.RecordInfo:
                    {
                        string status = null;
                        switch (payload[0])
                        {
                            case 0:
                                status = "SHUTDOWN_En_Cours";
                                break;
                            case 1:
                                status = "PREPARING_En_Cours";
                                break;
                            case 2:
                                status = "RECORDING_En_Cours";
                                break;
                            case 3:
                                status = "STOPPING_En_Cours";
                                break;
                            case 4:
                                status = "CNN_DETECTION_En_Cours";
                                break;
                            case 5:
                                status = "DATA_SEND_En_Cours";
                                break;
                            case 6:
                                status = "Preparing_For_DATA_SEND";
                                break;
                            case 7:
                                status = "DATA_SEND_Finished";
                                break;
                            case 8:
                                status = "IDLE_En_Cours";
                                break;
                        }

                        // Prints only on change: the sequence 2, 2, 2, 3 shows RECORDING_En_Cours
                        // once and then STOPPING_En_Cours. A null status after a known one passes
                        // this test and prints as a bare newline, because null plus a newline
                        // string is just the newline.
                        if (lastStatus != status)
                        {
                            lastStatus = status;   // set here, on the reading thread, so that the next identical status is not printed again


                            // The status string is captured here; the timestamp is taken later,
                            // when the UI thread runs the lambda.
                            paragraphConsole.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                string logText = status + "\n";
                                string str;
                                if (checkBoxPrintUTC.IsChecked == true)
                                    str = "(UTC)" + DateTime.UtcNow.ToLongTimeString() + "+" + DateTime.UtcNow.Millisecond.ToString() + ":";
                                else
                                    str = DateTime.Now.ToLongTimeString() + "+" + DateTime.Now.Millisecond.ToString() + ":";

                                Run run = new Run();
                                run.FontStyle = FontStyles.Italic;
                                run.Text = str;
                                run.FontWeight = FontWeights.Bold;
                                run.Foreground = Brushes.LightGreen;

                                Run run2 = new Run();
                                run2.FontStyle = FontStyles.Italic;
                                run2.Text = logText;
                                run2.FontWeight = FontWeights.Bold;
                                run2.Foreground = Brushes.LightSeaGreen;


                                paragraphConsole.Inlines.Add(run);
                                paragraphConsole.Inlines.Add(run2);
                                // Status lines are logged whenever logging is on; no print filter
                                // applies to them.
                                if (logDebugInFile)
                                {
                                    using (StreamWriter file = new StreamWriter(debugLogfilename, true))
                                    {
                                        file.Write(run.Text + run2.Text);
                                    }
                                }
                                if (checkBoxDefilementAuto.IsChecked == true)
                                {

                                    ScrollViewer scrollViewer = flowDocumentScrollViewerConsole.Template.FindName("PART_ContentHost", flowDocumentScrollViewerConsole) as ScrollViewer;
                                    scrollViewer.ScrollToBottom();
                                }

                            }));

                        }
                    }
                    break;
                // Supervisor state frame with fixed offsets over 43 bytes: flags 0-1; UART1 baud
                // 2-5 and checksum errors 6-9; UART2 baud 10-13 and errors 14-17; accel rate float
                // 18-21; accel range 22; gyro rate float 23-26; gyro scale float 27-30; mag rate
                // float 31-34; mag scale 35; timestamp 36-39; record state 40; next state 41;
                // flags2 42.
                case (int)MsgFunctions.StateInfo:
                    {
                        ushort flags;
                        UInt32 uart1BaudRate;
                        UInt32 uart1ChecksumErrorCnt;
                        UInt32 uart2BaudRate;
                        UInt32 uart2ChecksumErrorCnt;
                        float accelFreq;
                        byte accelRange;
                        float gyroFreq;
                        float gyroScale;
                        float magFreq;
                        byte magScale;
                        UInt32 timeStampCC;
                        REC_STATE recordState;
                        REC_STATE nextRecordState;
                        byte flags2;

                        // Any state frame counts as a supervisor ping, before parsing begins.
                        supervisorNoPingCounter = 0;
                        // The integers are reversed because they are big-endian on the wire; the
                        // floats below are read without reversing.
                        bytes = payload.GetRange(0, 2).Reverse().ToArray();
                        flags = BitConverter.ToUInt16(bytes, 0);
                        bytes = payload.GetRange(2, 4).Reverse().ToArray();
                        uart1BaudRate = BitConverter.ToUInt32(bytes, 0);
                        bytes = payload.GetRange(6, 4).Reverse().ToArray();
                        uart1ChecksumErrorCnt = BitConverter.ToUInt32(bytes, 0);
                        bytes = payload.GetRange(10, 4).Reverse().ToArray();
                        uart2BaudRate = BitConverter.ToUInt32(bytes, 0);
                        bytes = payload.GetRange(14, 4).Reverse().ToArray();
                        uart2ChecksumErrorCnt = BitConverter.ToUInt32(bytes, 0);
                        // Floats are copied in arrival order; only the integer fields are
                        // reversed.
                        bytes = payload.GetRange(18, 4).ToArray();
                        accelFreq = BitConverter.ToSingle(bytes, 0);
                        accelRange = payload[22];
                        bytes = payload.GetRange(23, 4).ToArray();
                        gyroFreq = BitConverter.ToSingle(bytes, 0);
                        bytes = payload.GetRange(27, 4).ToArray();
                        gyroScale = BitConverter.ToSingle(bytes, 0);
                        bytes = payload.GetRange(31, 4).ToArray();
                        magFreq = BitConverter.ToSingle(bytes, 0);
                        // Single-byte fields need no byte-order handling.
                        magScale = payload[35];
                        bytes = payload.GetRange(36, 4).Reverse().ToArray();
                        timeStampCC = BitConverter.ToUInt32(bytes, 0);
                        // Casting a byte to REC_STATE keeps any value; a value with no named
                        // member prints as its number through ToString.
                        recordState = (REC_STATE)(payload[40]);
                        nextRecordState = (REC_STATE)(payload[41]);
                        flags2 = payload[42];

                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // In flags >> 3 & 0x01 the shift binds tighter than &, so this reads
                            // bit 3. Bits used: 1 LED disabled, 2 sleep, 3 UART1, 4 UART2, 5
                            // accel, 6 gyro, 7 mag, 8 SD card, 9 PIC24 powered, 10 PIC32 powered,
                            // 11 watchdog. Bit 0 and bits 12 to 15 are not shown.
                            checkBoxSupUart1IsEnabled.IsChecked = Convert.ToBoolean(flags >> 3 & 0x01);
                            labelSupUart1Baudrate.Content = "Baudrate: " + uart1BaudRate.ToString();
                            labelSupUart1ChksumError.Content = "Checksum error Count: " + uart1ChecksumErrorCnt.ToString();
                            checkBoxSupUart2IsEnabled.IsChecked = Convert.ToBoolean(flags >> 4 & 0x01);
                            labelSupUart2Baudrate.Content = "Baudrate: " + uart2BaudRate.ToString();
                            labelSupUart2ChksumError.Content = "Checksum error Count: " + uart2ChecksumErrorCnt.ToString();
                            checkBoxAccelIsEnabled.IsChecked = Convert.ToBoolean(flags >> 5 & 0x01);
                            labelAccelFreq.Content = "Freq: " + accelFreq.ToString();
                            // The range and scale bytes are shown as plain numbers with a unit
                            // suffix, e.g. 4 becomes Range: +-4 G.
                            labelAccelRange.Content = "Range: +-" + accelRange.ToString() + " G";
                            checkBoxGyroIsEnabled.IsChecked = Convert.ToBoolean(flags >> 6 & 0x01);
                            labelGyroFreq.Content = "Freq: " + gyroFreq.ToString();
                            labelGyroScale.Content = "Scale: " + gyroScale.ToString() + " DPS";
                            checkBoxMagIsEnabled.IsChecked = Convert.ToBoolean(flags >> 7 & 0x01);
                            labelMagFreq.Content = "Freq: " + magFreq.ToString();
                            labelMagScale.Content = "Scale: +-" + magScale.ToString() + " GAUSS";
                            labelSupTimestamp.Content = "TimeStamp: " + timeStampCC.ToString();
                            labelSupState.Content = "STATE: " + recordState.ToString();
                            labelSupNextState.Content = "NEXT STATE: " + nextRecordState.ToString();

                            // flags2 bit 1 drives the GPS time sync box and bit 0 the
                            // wake-up-on-magnetometer box; other bits are ignored.
                            checkBoxSynchronizeGPSTime.IsChecked = Convert.ToBoolean(flags2 >> 1 & 0x01);
                            checkBoxWakeUpOnMag.IsChecked = Convert.ToBoolean(flags2 & 0x01);

                            checkBoxSupIsLedDisabled.IsChecked = Convert.ToBoolean(flags >> 1 & 0x01);
                            checkBoxSupIsSleep.IsChecked = Convert.ToBoolean(flags >> 2 & 0x01);
                            checkBoxSupIsSDCardPresent.IsChecked = Convert.ToBoolean(flags >> 8 & 0x01);
                            checkBoxSupIsPIC24Powered.IsChecked = Convert.ToBoolean(flags >> 9 & 0x01);
                            checkBoxSupIsPIC32Powered.IsChecked = Convert.ToBoolean(flags >> 10 & 0x01);
                            checkBoxSupIsWatchdogEnabled.IsChecked = Convert.ToBoolean(flags >> 11 & 0x01);

                        }));
                    }
                    break;
                // Modem frame, ten bytes: modem present, SIM ready, SIM state, network status,
                // signal quality, RSSI code, then a 4-byte big-endian free-space count at offsets
                // 6 to 9.
                case (int)MsgFunctions.ModemInfo:
                    {
                        bool modemIsPresent;
                        bool simReady;
                        char simState;
                        string simStateStr;

                        byte networksStatus;
                        string networksStatusStr;

                        byte networksSignalQuality;
                        string networkSignalQualityStr;

                        byte networksSignalRSSI;
                        string networkSignalRSSIStr;

                        // Convert.ToBoolean on a byte gives true for any non-zero value.
                        modemIsPresent = Convert.ToBoolean(payload[0]);
                        simReady = Convert.ToBoolean(payload[1]);
                        // SIM state arrives as an ASCII digit, so the switch compares against the
                        // characters '0' to '6'. A raw byte of 0 matches none of them and leaves
                        // the text empty.
                        simState = (char)payload[2];
                        simStateStr = "";
                        switch (simState)
                        {
                            case '0':
                                simStateStr = "SIM card not present";
                                break;
                            case '1':
                                simStateStr = "PIN Needed";
                                break;
                            case '2':
                                simStateStr = "PIN Blocked";
                                break;
                            case '3':
                                simStateStr = "PUK Blocked";
                                break;
                            case '4':
                                simStateStr = "(U)SIM not operational";
                                break;
                            case '5':
                                simStateStr = "(U)SIM in restricted use (FDN or BDN active)";
                                break;
                            case '6':
                                simStateStr = "(U)SIM operational";
                                break;

                        }
                        networksStatus = payload[3];
                        networksStatusStr = "";
                        // Codes 0 to 10 have text; any other code leaves networksStatusStr empty.
                        switch (networksStatus)
                        {
                            case 0:
                                networksStatusStr = "Not registered, the MT is not currently searching a new operator to register to";
                                break;
                            case 1:
                                networksStatusStr = "Registered, home network";
                                break;
                            case 2:
                                networksStatusStr = "not registered, but the MT is currently searching a new operator to register to";
                                break;
                            case 3:
                                networksStatusStr = "registration denied";
                                break;
                            case 4:
                                networksStatusStr = "unknown (e.g. out of GERAN/UTRAN/E-UTRAN coverage)";
                                break;
                            case 5:
                                networksStatusStr = "registered, roaming";
                                break;
                            case 6:
                                networksStatusStr = "registered for SMS only";
                                break;
                            case 7:
                                networksStatusStr = "registered for SMS only, roaming";
                                break;
                            case 8:
                                networksStatusStr = "attached for emergency bearer services only";
                                break;
                            case 9:
                                networksStatusStr = "registered for CSFB not preferred, home network";
                                break;
                            case 10:
                                networksStatusStr = "registered for CSFB not preferred, roaming";
                                break;

                        }


                        networksSignalQuality = payload[4];
                        networkSignalQualityStr = "";
                        // Codes 0 to 7 and 99 have text; any other code leaves the quality text
                        // empty.
                        switch (networksSignalQuality)
                        {
                            case 0:
                                networkSignalQualityStr = "RSRQ_LEV < 5";
                                break;
                            case 1:
                                networkSignalQualityStr = "5 <= RSRQ_LEV < 10";
                                break;
                            case 2:
                                networkSignalQualityStr = "10 <= RSRQ_LEV < 14";
                                break;
                            case 3:
                                networkSignalQualityStr = "14 <= RSRQ_LEV < 18";
                                break;
                            case 4:
                                networkSignalQualityStr = "18 <= RSRQ_LEV < 22";
                                break;
                            case 5:
                                networkSignalQualityStr = "22 <= RSRQ_LEV < 26";
                                break;
                            case 6:
                                networkSignalQualityStr = "26 <= RSRQ_LEV < 30";
                                break;
                            case 7:
                                networkSignalQualityStr = "RSRQ _LEV >= 30";
                                break;
                            case 99:
                                networkSignalQualityStr = "RSRQ_LEV Not known or not detectable";
                                break;
                        }
                        networksSignalRSSI = payload[5];
                        networkSignalRSSIStr = "";
                        // Only 0, 1, 31 and 99 have their own text. Every other code, in range or
                        // not, falls to the default range text.
                        switch (networksSignalRSSI)
                        {
                            case 0:
                                networkSignalRSSIStr = "RSSI<=-113dBm";
                                break;
                            case 1:
                                networkSignalRSSIStr = "RSSI=-111dBm";
                                break;
                            case 31:
                                networkSignalRSSIStr = "-51dBm<=RSSI";
                                break;
                            case 99:
                                networkSignalRSSIStr = "RSSI Not known or not detectable";
                                break;
                            default:
                                networkSignalRSSIStr = "-109dBm<=RSSI<=-53dBm";
                                break;
                        }
                        // Example: bytes 00 10 00 00 reverse to 00 00 10 00, giving 0x00100000 =
                        // 1048576 bytes.
                        bytes = payload.GetRange(6, 4).Reverse().ToArray();
                        UInt32 fsAvailableSpace = BitConverter.ToUInt32(bytes, 0);

                        // The RSSI label has no prefix, unlike the other modem labels.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            checkBoxSupModemIsDetected.IsChecked = modemIsPresent;

                            checkBoxSupModemSIMIsDetected.IsChecked = simReady;
                            labelSupModemSimStatus.Content = "Status: " + simStateStr;
                            labelSupModemNetworkStatus.Content = "Status: " + networksStatusStr;
                            labelSupModemNetworSignalQuality.Content = "Signal Quality: " + networkSignalQualityStr;
                            labelSupModemNetworSignalRSSI.Content = networkSignalRSSIStr;
                            labelSupModemFSAvailableSpace.Content = "Available Space: " + fsAvailableSpace.ToString() + " bytes";
                        }));


                    }
                    break;
                // Detection frame: bytes 8 to 26 are nineteen per-class values, one byte each, and
                // the file name starts at byte 27. This handler skips bytes 0 to 7; the Alt
                // handler reads them as two floats.
                case (int)MsgFunctions.AcousticActivity:
                    {

                        // Each detection value is a single unsigned byte widened to int, so it
                        // ranges from 0 to 255.
                        int detAlaudaArvensis = payload[8];
                        int detAnthusPratensis = payload[9];
                        int detAnura = payload[10];
                        int detBirds = payload[11];
                        int detCoturnixCoturnix = payload[12];
                        int detCurrucaCommunis = payload[13];
                        int detEmberizaCalandra = payload[14];
                        int detEmberizaCirlus = payload[15];
                        int detEmberizaCitrinella = payload[16];
                        int detEmberizaHortulana = payload[17];
                        int detHemi = payload[18];
                        int detLullulaArborea = payload[19];
                        int detMyotis = payload[20];
                        int detNyctalus = payload[21];
                        int detOrtho = payload[22];
                        int detPipistrellus = payload[23];
                        int detPlecotus = payload[24];
                        int detRhinolophus = payload[25];
                        int detSaxicolaRubetra = payload[26];

                        // The name spans bytes 27 to payloadLength - 1, so the declared length
                        // bounds it rather than the array size. Example: payloadLength 40 gives a
                        // 13-byte UTF-8 name.
                        string fileName = System.Text.Encoding.UTF8.GetString(Extensions.GetRange<byte>(payload, 27, payloadLength - 27));

                        paragraphConsole.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // The whole report is one string, so it is added, and logged, as a
                            // single run after the timestamp.
                            string str = "CNN Detection:\n";
                            str += "detAlaudaArvensis:" + detAlaudaArvensis.ToString() + "\n";
                            str += "detAnthusPratensis:" + detAnthusPratensis.ToString() + "\n";
                            str += "detAnura:" + detAnura.ToString() + "\n";
                            str += "detBirds:" + detBirds.ToString() + "\n";
                            str += "detCoturnixCoturnix:" + detCoturnixCoturnix.ToString() + "\n";
                            str += "detCurrucaCommunis:" + detCurrucaCommunis.ToString() + "\n";
                            str += "detEmberizaCalandra:" + detEmberizaCalandra.ToString() + "\n";
                            str += "detEmberizaCirlus:" + detEmberizaCirlus.ToString() + "\n";
                            str += "detEmberizaCitrinella:" + detEmberizaCitrinella.ToString() + "\n";
                            str += "detEmberizaHortulana:" + detEmberizaHortulana.ToString() + "\n";
                            str += "detHemi:" + detHemi.ToString() + "\n";
                            str += "detLullulaArborea:" + detLullulaArborea.ToString() + "\n";
                            str += "detMyotis:" + detMyotis.ToString() + "\n";
                            str += "detNyctalus:" + detNyctalus.ToString() + "\n";
                            str += "detOrtho:" + detOrtho.ToString() + "\n";
                            str += "detPipistrellus:" + detPipistrellus.ToString() + "\n";
                            str += "detPlecotus:" + detPlecotus.ToString() + "\n";
                            str += "detRhinolophus:" + detRhinolophus.ToString() + "\n";
                            str += "detSaxicolaRubetra:" + detSaxicolaRubetra.ToString() + "\n";
                            str += "Filename: " + fileName + "\n";

                            string strTime;
                            if (checkBoxPrintUTC.IsChecked == true)
                                strTime = "(UTC)" + DateTime.UtcNow.ToLongTimeString() + "+" + DateTime.UtcNow.Millisecond.ToString() + ":";
                            else
                                strTime = DateTime.Now.ToLongTimeString() + "+" + DateTime.Now.Millisecond.ToString() + ":";

                            Run run = new Run();
                            run.FontStyle = FontStyles.Italic;
                            run.Text = strTime;
                            run.FontWeight = FontWeights.Bold;
                            run.Foreground = Brushes.LightGreen;

                            Run run2 = new Run();
                            run2.FontStyle = FontStyles.Italic;
                            run2.Text = str;
                            run2.FontWeight = FontWeights.Bold;
                            run2.Foreground = Brushes.LightSeaGreen;


                            paragraphConsole.Inlines.Add(run);
                            paragraphConsole.Inlines.Add(run2);
                            // Detection reports are logged whenever logging is on; no filter
                            // applies.
                            if (logDebugInFile)
                            {
                                using (StreamWriter file = new StreamWriter(debugLogfilename, true))
                                {
                                    file.Write(run.Text + run2.Text);
                                }
                            }
                            if (checkBoxDefilementAuto.IsChecked == true)
                            {

                                ScrollViewer scrollViewer = flowDocumentScrollViewerConsole.Template.FindName("PART_ContentHost", flowDocumentScrollViewerConsole) as ScrollViewer;
                                scrollViewer.ScrollToBottom();
                            }

                        }));
                    }
                    break;
                // Any other function code is shown as unknown, with the code in four hex digits
                // followed directly by the payload decoded as text. For example, code 0x0123 shows
                // CMD:0123 and then the text. This path never writes to the log file.
                default:

                    paragraphConsole.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        string text = Encoding.Default.GetString(payload);
                        string logText = text + "\n";

                        string str;
                        if (checkBoxPrintUTC.IsChecked == true)
                            str = "(UTC)" + DateTime.UtcNow.ToLongTimeString() + "+" + DateTime.UtcNow.Millisecond.ToString() + ":";
                        else
                            str = DateTime.Now.ToLongTimeString() + "+" + DateTime.Now.Millisecond.ToString() + ":";

                        Run run = new Run();
                        run.FontStyle = FontStyles.Italic;
                        run.Text = str;
                        run.FontWeight = FontWeights.Bold;
                        run.Foreground = Brushes.LightGreen;
                        paragraphConsole.Inlines.Add(run);
                        run = new Run();

                        run.FontStyle = FontStyles.Italic;
                        run.Text = "(PIC24) Received UNKNOW MSG";
                        run.FontWeight = FontWeights.Bold;
                        run.Foreground = Brushes.LightSeaGreen;
                        paragraphConsole.Inlines.Add(run);
                        run = new Run();

                        // X4 pads to four hex digits; a negative Int16 prints in two's complement,
                        // so -1 becomes FFFF.
                        run.Text = "CMD:" + command.ToString("X4") + logText;
                        run.Foreground = Brushes.Blue;

                        paragraphConsole.Inlines.Add(run);
                        if (checkBoxDefilementAuto.IsChecked == true)
                        {

                            ScrollViewer scrollViewer = flowDocumentScrollViewerConsole.Template.FindName("PART_ContentHost", flowDocumentScrollViewerConsole) as ScrollViewer;
                            scrollViewer.ScrollToBottom();

                        }

                    }));
                    break;

            }



        }

        /// <summary>
        /// Adapter for the Alt decoder. When printAltMsgDecoded is false the frame is dropped here,
        /// so the typed handler produces no output and no log entry.
        /// </summary>
        public void ProcessDecodedMessageAlt(object sender, MessageDecodedArgs e)
        {
            if (printAltMsgDecoded == true)
                ProcessDecodedMessageAlt((Int16)(e.MsgFunction), (UInt16)(e.MsgPayloadLength), e.MsgPayload);


        }
        /// <summary>
        /// Handles only RecordInfo and AcousticActivity from the alternate port. Every other code,
        /// Console and Debug included, goes to the unknown-message branch. Output goes to
        /// paragraphConsoleAlt, logging to debugLogfilenameAlt, and the UTC choice comes from
        /// checkBoxPrintUTCAlt.
        /// </summary>
        public void ProcessDecodedMessageAlt(Int16 command, UInt16 payloadLength, byte[] payload)
        {
            switch (command)
            {
                // Same state table as the main handler, compared against lastStatusAlt, so the
                // same state can appear on both consoles independently.
                case (int)MsgFunctions.RecordInfo:
                    {
                        string status = null;
                        switch (payload[0])
                        {
                            case 0:
                                status = "SHUTDOWN_En_Cours";
                                break;
                            case 1:
                                status = "PREPARING_En_Cours";
                                break;
                            case 2:
                                status = "RECORDING_En_Cours";
                                break;
                            case 3:
                                status = "STOPPING_En_Cours";
                                break;
                            case 4:
                                status = "CNN_DETECTION_En_Cours";
                                break;
                            case 5:
                                status = "DATA_SEND_En_Cours";
                                break;
                            case 6:
                                status = "Preparing_For_DATA_SEND";
                                break;
                            case 7:
                                status = "DATA_SEND_Finished";
                                break;
                            case 8:
                                status = "IDLE_En_Cours";
                                break;
                        }

                        if (lastStatusAlt != status)
                        {
                            lastStatusAlt = status;   // set here, on the reading thread, so that the next identical status is not printed again

                            // Posted through paragraphConsole's Dispatcher. Both paragraphs were
                            // created by this window's InitializeComponent, so the lambda runs on
                            // the thread that owns paragraphConsoleAlt.
                            paragraphConsole.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                string logText = status + "\n";
                                string str;
                                if (checkBoxPrintUTCAlt.IsChecked == true)
                                    str = "(UTC)" + DateTime.UtcNow.ToLongTimeString() + "+" + DateTime.UtcNow.Millisecond.ToString() + ":";
                                else
                                    str = DateTime.Now.ToLongTimeString() + "+" + DateTime.Now.Millisecond.ToString() + ":";

                                Run run = new Run();
                                run.FontStyle = FontStyles.Italic;
                                run.Text = str;
                                run.FontWeight = FontWeights.Bold;
                                run.Foreground = Brushes.LightGreen;

                                Run run2 = new Run();
                                run2.FontStyle = FontStyles.Italic;
                                run2.Text = logText;
                                run2.FontWeight = FontWeights.Bold;
                                run2.Foreground = Brushes.LightSeaGreen;


                                paragraphConsoleAlt.Inlines.Add(run);
                                paragraphConsoleAlt.Inlines.Add(run2);
                                // Alt status lines are logged whenever Alt logging is on, to the
                                // Alt path only.
                                if (logDebugInFileAlt)
                                {
                                    using (StreamWriter file = new StreamWriter(debugLogfilenameAlt, true))
                                    {
                                        file.Write(run.Text + run2.Text);
                                    }
                                }
                                if (checkBoxDefilementAutoAlt.IsChecked == true)
                                {

                                    ScrollViewer scrollViewer = flowDocumentScrollViewerConsoleAlt.Template.FindName("PART_ContentHost", flowDocumentScrollViewerConsoleAlt) as ScrollViewer;
                                    scrollViewer.ScrollToBottom();
                                }

                            }));

                        }
                    }
                    break;
                case (int)MsgFunctions.AcousticActivity:
                    {

                        // Bytes 0 to 3 and 4 to 7 are two floats converted by Extensions.GetFloat.
                        // The rest of the layout matches the main handler's AcousticActivity case.
                        float acousticACI = Extensions.GetFloat(payload.GetRange(0, 4).ToArray());
                        float acousticADI = Extensions.GetFloat(payload.GetRange(4, 4).ToArray());
                        int detAlaudaArvensis = payload[8];
                        int detAnthusPratensis = payload[9];
                        int detAnura = payload[10];
                        int detBirds = payload[11];
                        int detCoturnixCoturnix = payload[12];
                        int detCurrucaCommunis = payload[13];
                        int detEmberizaCalandra = payload[14];
                        int detEmberizaCirlus = payload[15];
                        int detEmberizaCitrinella = payload[16];
                        int detEmberizaHortulana = payload[17];
                        int detHemi = payload[18];
                        int detLullulaArborea = payload[19];
                        int detMyotis = payload[20];
                        int detNyctalus = payload[21];
                        int detOrtho = payload[22];
                        int detPipistrellus = payload[23];
                        int detPlecotus = payload[24];
                        int detRhinolophus = payload[25];
                        int detSaxicolaRubetra = payload[26];

                        // As in the main handler, the name runs from byte 27 up to payloadLength.
                        string fileName = System.Text.Encoding.UTF8.GetString(Extensions.GetRange<byte>(payload, 27, payloadLength - 27));

                        paragraphConsoleAlt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // The Alt report lists the two acoustic indices before the per-class
                            // values.
                            string str = "CNN Detection:\n";
                            str += "Acoustic ACI: " + acousticACI.ToString() + "\n";
                            str += "Acoustic ADI: " + acousticADI.ToString() + "\n";
                            str += "detAlaudaArvensis:" + detAlaudaArvensis.ToString() + "\n";
                            str += "detAnthusPratensis:" + detAnthusPratensis.ToString() + "\n";
                            str += "detAnura:" + detAnura.ToString() + "\n";
                            str += "detBirds:" + detBirds.ToString() + "\n";
                            str += "detCoturnixCoturnix:" + detCoturnixCoturnix.ToString() + "\n";
                            str += "detCurrucaCommunis:" + detCurrucaCommunis.ToString() + "\n";
                            str += "detEmberizaCalandra:" + detEmberizaCalandra.ToString() + "\n";
                            str += "detEmberizaCirlus:" + detEmberizaCirlus.ToString() + "\n";
                            str += "detEmberizaCitrinella:" + detEmberizaCitrinella.ToString() + "\n";
                            str += "detEmberizaHortulana:" + detEmberizaHortulana.ToString() + "\n";
                            str += "detHemi:" + detHemi.ToString() + "\n";
                            str += "detLullulaArborea:" + detLullulaArborea.ToString() + "\n";
                            str += "detMyotis:" + detMyotis.ToString() + "\n";
                            str += "detNyctalus:" + detNyctalus.ToString() + "\n";
                            str += "detOrtho:" + detOrtho.ToString() + "\n";
                            str += "detPipistrellus:" + detPipistrellus.ToString() + "\n";
                            str += "detPlecotus:" + detPlecotus.ToString() + "\n";
                            str += "detRhinolophus:" + detRhinolophus.ToString() + "\n";
                            str += "detSaxicolaRubetra:" + detSaxicolaRubetra.ToString() + "\n";
                            str += "Filename: " + fileName + "\n";

                            string strTime;
                            if (checkBoxPrintUTCAlt.IsChecked == true)
                                strTime = "(UTC)" + DateTime.UtcNow.ToLongTimeString() + "+" + DateTime.UtcNow.Millisecond.ToString() + ":";
                            else
                                strTime = DateTime.Now.ToLongTimeString() + "+" + DateTime.Now.Millisecond.ToString() + ":";

                            Run run = new Run();
                            run.FontStyle = FontStyles.Italic;
                            run.Text = strTime;
                            run.FontWeight = FontWeights.Bold;
                            run.Foreground = Brushes.LightGreen;

                            Run run2 = new Run();
                            run2.FontStyle = FontStyles.Italic;
                            run2.Text = str;
                            run2.FontWeight = FontWeights.Bold;
                            run2.Foreground = Brushes.LightSeaGreen;


                            paragraphConsoleAlt.Inlines.Add(run);
                            paragraphConsoleAlt.Inlines.Add(run2);
                            // Logs timestamp plus the full report to the Alt file, with no filter.
                            if (logDebugInFileAlt)
                            {
                                using (StreamWriter file = new StreamWriter(debugLogfilenameAlt, true))
                                {
                                    file.Write(run.Text + run2.Text);
                                }
                            }
                            if (checkBoxDefilementAutoAlt.IsChecked == true)
                            {

                                ScrollViewer scrollViewer = flowDocumentScrollViewerConsoleAlt.Template.FindName("PART_ContentHost", flowDocumentScrollViewerConsoleAlt) as ScrollViewer;
                                scrollViewer.ScrollToBottom();
                            }

                        }));
                    }
                    break;
                // Same unknown-message output as the main handler, but in the Alt console, with
                // the Alt UTC choice and no logging.
                default:

                    paragraphConsole.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        string text = Encoding.Default.GetString(payload);
                        string logText = text + "\n";

                        string str;
                        if (checkBoxPrintUTCAlt.IsChecked == true)
                            str = "(UTC)" + DateTime.UtcNow.ToLongTimeString() + "+" + DateTime.UtcNow.Millisecond.ToString() + ":";
                        else
                            str = DateTime.Now.ToLongTimeString() + "+" + DateTime.Now.Millisecond.ToString() + ":";

                        Run run = new Run();
                        run.FontStyle = FontStyles.Italic;
                        run.Text = str;
                        run.FontWeight = FontWeights.Bold;
                        run.Foreground = Brushes.LightGreen;
                        paragraphConsoleAlt.Inlines.Add(run);
                        run = new Run();

                        run.FontStyle = FontStyles.Italic;
                        run.Text = "(PIC24) Received UNKNOW MSG";
                        run.FontWeight = FontWeights.Bold;
                        run.Foreground = Brushes.LightSeaGreen;
                        paragraphConsoleAlt.Inlines.Add(run);
                        run = new Run();

                        // Command code in four hex digits, then the payload decoded with the
                        // default encoding.
                        run.Text = "CMD:" + command.ToString("X4") + logText;
                        run.Foreground = Brushes.Blue;

                        paragraphConsoleAlt.Inlines.Add(run);
                        if (checkBoxDefilementAutoAlt.IsChecked == true)
                        {

                            ScrollViewer scrollViewer = flowDocumentScrollViewerConsoleAlt.Template.FindName("PART_ContentHost", flowDocumentScrollViewerConsoleAlt) as ScrollViewer;
                            scrollViewer.ScrollToBottom();

                        }

                    }));
                    break;

            }



        }
        /// <summary>
        /// Prompts for a log file the moment the box is ticked. On OK the path is stored and
        /// logging starts. On cancel the box is unticked in code, which also raises the Unchecked
        /// handler, and logging stays off.
        /// </summary>
        private void checkBoxLogDebugInFile_Checked(object sender, RoutedEventArgs e)
        {

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "debug";
            saveFileDialog.DefaultExt = ".txt"; // Required file extension 
            saveFileDialog.Filter = "Text documents (.txt)|*.txt"; // Optional file extensions

            // ShowDialog blocks until the user closes the dialog and returns true only for OK;
            // cancel or close gives false.
            Nullable<bool> result = saveFileDialog.ShowDialog();


            if (result == true)
            {
                // This path is reused for every later append until the box is ticked again and a
                // different file chosen.
                debugLogfilename = saveFileDialog.FileName;
                logDebugInFile = true;
            }
            else
            {
                checkBoxLogDebugInFile.IsChecked = false;
                logDebugInFile = false;
            }
        }
        /// <summary>
        /// Stops logging but keeps debugLogfilename; a new file is asked for the next time the box
        /// is ticked.
        /// </summary>
        private void checkBoxLogDebugInFile_Unchecked(object sender, RoutedEventArgs e)
        {
            logDebugInFile = false;
        }
        /// <summary>
        /// Only the flag changes here; it takes effect at the next disconnect event of either port.
        /// </summary>
        private void checkBoxAutoReconnect_Checked(object sender, RoutedEventArgs e)
        {
            autoReconnect = true;
        }

        private void checkBoxAutoReconnect_Unchecked(object sender, RoutedEventArgs e)
        {

            autoReconnect = false;
        }

        /// <summary>
        /// Same three-path logic as the main button, applied to port2. MsgReceived is attached as
        /// an extra data subscriber, so every raw chunk is also dumped as hex. The alive timer is
        /// not started on this path.
        /// </summary>
        private void buttonOpenCloseAltCOMPort_Click(object sender, RoutedEventArgs e)
        {
            if (port2 == null)
            {
                if (comboBoxAltCOMSelection.SelectedItem != null)
                {
                    port2 = new ReliableSerialPort(comboBoxAltCOMSelection.SelectedItem.ToString(), 115200, Parity.None, 8, StopBits.One);
                    msgDecoder2 = new MsgDecoder();
                    // Both the decoder and MsgReceived receive the same data events, so decoded
                    // frames and raw hex appear side by side in the Alt console.
                    port2.OnDataReceivedEvent += msgDecoder2.DecodeMsgReceived;
                    port2.OnDataReceivedEvent += MsgReceived;
                    port2.OnSerialPortDisconnectedEvent += SerialPortAltDisconnected;
                    port2.OnSerialPortConnectedEvent += SerialPortAltConnected;
                    msgDecoder2.OnMessageDecodedEvent += ProcessDecodedMessageAlt;
                    buttonOpenCloseAltCOMPort.Content = "Close";
                }
            }
            else
            {
                if (port2.IsSerialPortConnected == true)
                {
                    port2.Close();
                    port2 = null;
                    buttonOpenCloseAltCOMPort.Content = "Open";
                }
                else
                {
                    // As on the main port, the name is changed only when the combo box text
                    // differs, and then Open is retried.
                    if (comboBoxAltCOMSelection.Text != ((SerialPort)port2).PortName)
                        ((SerialPort)port2).PortName = comboBoxAltCOMSelection.SelectedItem.ToString();
                    port2.Open();
                    buttonOpenCloseAltCOMPort.Content = "Close";
                }
            }
        }


        /// <summary>
        /// Shows each chunk the alternate port delivers as BitConverter.ToString hex with dashes;
        /// for example, bytes 01 AB become 01-AB. Nothing is shown when printAltCOMMsgRaw is false.
        /// </summary>
        public void MsgReceived(object sender, DataReceivedArgs e)//Log msg
        {
            if (printAltCOMMsgRaw == true)
            {

                paragraphConsole.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    string str;
                    // The UTC choice for Alt output comes from the Alt check box.
                    if (checkBoxPrintUTCAlt.IsChecked == true)
                        str = "(UTC)" + DateTime.UtcNow.ToLongTimeString() + "+" + DateTime.UtcNow.Millisecond.ToString() + ":";
                    else
                        str = DateTime.Now.ToLongTimeString() + "+" + DateTime.Now.Millisecond.ToString() + ":";

                    Run run = new Run();
                    run.FontStyle = FontStyles.Italic;
                    run.Text = str;
                    run.FontWeight = FontWeights.Bold;
                    run.Foreground = Brushes.LightGreen;
                    Run run2 = new Run();

                    run2.FontStyle = FontStyles.Italic;
                    run2.Text = "RAW MSG:";
                    run2.FontWeight = FontWeights.Bold;
                    run2.Foreground = Brushes.LightSeaGreen;

                    paragraphConsoleAlt.Inlines.Add(run);
                    paragraphConsoleAlt.Inlines.Add(run2);

                    run = new Run();
                    // e.Data is read when the lambda runs on the UI thread, after this handler has
                    // returned.
                    run.Text = BitConverter.ToString(e.Data) + "\n";
                    run.Foreground = Brushes.Blue;

                    // Raw dumps are shown only on screen and are never written to a log file.
                    paragraphConsoleAlt.Inlines.Add(run);

                    if (checkBoxDefilementAutoAlt.IsChecked == true)
                    {

                        ScrollViewer scrollViewer = flowDocumentScrollViewerConsoleAlt.Template.FindName("PART_ContentHost", flowDocumentScrollViewerConsoleAlt) as ScrollViewer;
                        scrollViewer.ScrollToBottom();
                    }

                }));
            }
        }

        /// <summary>
        /// Alt copy of the drop-down refresh: a fresh, de-duplicated list each time it opens.
        /// </summary>
        private void comboBoxAltCOMSelection_DropDownOpened(object sender, EventArgs e)
        {
            string[] portNames = SerialPort.GetPortNames();
            portNames = portNames.Distinct().ToArray();
            comboBoxAltCOMSelection.Items.Clear();
            foreach (string portName in portNames)
                comboBoxAltCOMSelection.Items.Add(portName);
        }

        /// <summary>
        /// Clears only the Alt console; the main console and the log files are untouched.
        /// </summary>
        private void buttonClearConsoleAlt_Click(object sender, RoutedEventArgs e)
        {
            paragraphConsoleAlt.Inlines.Clear();
        }
        /// <summary>
        /// Alt version of the log-file prompt. It stores its own path and flag, so the two consoles
        /// can log to different files or to none.
        /// </summary>
        private void checkBoxLogDebugInFileAlt_Checked(object sender, RoutedEventArgs e)
        {

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "debug";
            saveFileDialog.DefaultExt = ".txt"; // Required file extension 
            saveFileDialog.Filter = "Text documents (.txt)|*.txt"; // Optional file extensions

            Nullable<bool> result = saveFileDialog.ShowDialog();


            if (result == true)
            {
                debugLogfilenameAlt = saveFileDialog.FileName;
                logDebugInFileAlt = true;
            }
            else
            {
                checkBoxLogDebugInFileAlt.IsChecked = false;
                logDebugInFileAlt = false;
            }
        }

        /// <summary>
        /// Stops Alt logging; the stored path stays until a new file is chosen.
        /// </summary>
        private void checkBoxLogDebugInFileAlt_Unchecked(object sender, RoutedEventArgs e)
        {
            logDebugInFileAlt = false;
        }
    }
}
