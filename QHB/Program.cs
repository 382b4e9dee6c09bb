/*
 * Wires a chain of device-communication objects together and drives recordings from a WPF window.
 * Bytes received over USB go to the decoder, then the processor, then the data extractor. The
 * extractor's sensor and audio events feed the window and, during an acquisition, a WAV file and
 * an XML document. Commands from the window go the other way, through the generator, encoder and
 * USB driver. The main thread only builds and wires the chain, starts a window thread and a timer
 * thread, and then waits until the window closes. Acquisitions start and stop on the window's
 * thread, and a background loop restarts a running acquisition every fileDurationMinutes, so
 * recordings are split into files of that length.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows;
using System.Threading;
using XMLManager;
using WAVUtilities_NS;
using EventArgsLibrary;
using WpfQHB_Interface;
using USBDriverNS;
using MessageDecoder;
using MessageEncoder;
using DataExtractor_NS;
using MessageProcessor;
using SciChart.Charting.Visuals;
using MessageGenerator;

namespace QHB
{
    class Program
    {
        //some thread monitor lock to manage application exit
        static object ExitLock = new object();

        /// <summary>
        /// One instance of each stage, created in Main before any thread starts and then shared by
        /// the main, window, device and timer threads.
        /// </summary>
        static USBDriver usbDriver;
        static MsgDecoder msgDecoder;
        static MsgEncoder msgEncoder;
        static MsgGenerator msgGenerator;
        static MsgProcessor msgProcessor;
        static DataExtractor dataExtractor;
        static WAVSaver wavSaver;
        static XmlManager xmlManager;
        static QHBInterface qhbInterface;

        /// <summary>
        /// Holds a document only from a start with saveAdditionnalDatas until the next stop;
        /// otherwise it is null, and the write handlers below drop the data.
        /// </summary>
        static XmlDocument xmlDoc;
        //lock of xmlDoc: sensor data are written from the device thread while an acquisition stop saves the document
        static object XmlLock = new object();
        /// <summary>
        /// Set at start and read at stop, so the document is saved under the name chosen when that
        /// acquisition began.
        /// </summary>
        static string additionnalDatasPath;

        static Thread interfaceThread;
        /// <summary>
        /// Polls once a second. With fileDurationMinutes = 10 and a start at 12:00:00, the first
        /// check after 12:10:00 stops and restarts, so the next files get the new start time in
        /// their names. A file can therefore run up to about one second past its duration.
        /// </summary>
        static Thread recorderSplitterThread = new Thread(() =>
        {   
            while (true)
            {
                if(acquisitionStatus.start && dtBeginingCurrentAcquisition.Add(new TimeSpan(0, acquisitionStatus.fileDurationMinutes, 0)) < DateTime.Now)
                {
                    //on the window's thread, like the user's start/stop, so that one never runs into the other
                    qhbInterface.Dispatcher.Invoke(() =>
                    {
                        if (!acquisitionStatus.start) return;   // stopped by the user meanwhile
                        // Stop and start reuse the same acquisitionStatus object: StopAcquisition
                        // leaves start false and StartAcquisition sets it back to true.
                        StopAcquisition();
                        Thread.Sleep(100);
                        StartAcquisition();
                    });
                }
                Thread.Sleep(1000);
            }
        });
        /// <summary>
        /// Start time of the current file, updated by each StartAcquisition, including restarts by
        /// the loop above.
        /// </summary>
        static DateTime dtBeginingCurrentAcquisition = DateTime.Now;
        /// <summary>
        /// Replaced by the arguments of each start/stop request from the window; StartStopAcq
        /// compares the start flags of the old and new objects.
        /// </summary>
        static AcqParametersArgs acquisitionStatus = new AcqParametersArgs();


        static void Main(string[] args)
        {

            //set SciChart License key
            SciChartSurface.SetRuntimeLicenseKey(@"YOUR_SCICHART_LICENSE_KEY");
            

            //instantiate message pocessing objects
            usbDriver = new USBDriver();
            msgDecoder = new MsgDecoder();
            msgEncoder = new MsgEncoder();
            msgGenerator = new MsgGenerator();
            msgProcessor = new MsgProcessor();
            dataExtractor = new DataExtractor();
            wavSaver = new WAVSaver();
            xmlManager = new XmlManager();

            //register events
            msgEncoder.OnMessageEncodedEvent += usbDriver.SendUSBMessage;
            // Receive path: USB bytes are decoded, then processed; audio blocks and other messages
            // both go to the same ProcessDecodedMessage handler.
            usbDriver.OnUSBDataReceivedEvent += msgDecoder.DecodeMsgReceived;
            msgDecoder.OnAudioDataBlockDecodedEvent += msgProcessor.ProcessDecodedMessage;
            msgDecoder.OnMessageDecodedEvent += msgProcessor.ProcessDecodedMessage;
            msgProcessor.OnStatusFromQHBGeneratedEvent += dataExtractor.OnParametersChanged;
            // This double-list conversion stays subscribed for the whole run, while the byte-list
            // conversion (ReorganizeAudioDataBloc) is subscribed only while an acquisition runs.
            msgProcessor.OnInputAudioPacketFromQHBGeneratedEvent += dataExtractor.ReorganizeAudioDataBlocAsDoubleList;
            
            //start interface
            StartInterface();

            //register XML manager events
            RegisterXMLManagerEvents();

            //lock for exit
            lock (ExitLock)
            {
                // Blocks the main thread until the window thread pulses ExitLock after the window
                // closes; Main then returns.
                System.Threading.Monitor.Wait(ExitLock);
            }
        }

        /// <summary>
        /// Start WPF Interface
        /// </summary>
        private static void StartInterface()
        {
            interfaceThread = new Thread(() =>
            {
                // The window is created on this thread because WPF objects belong to the thread
                // that creates them; qhbInterface stays null until this runs.
                qhbInterface = new QHBInterface();
                // Window and generator events are wired only once the window has loaded, and on
                // this thread.
                qhbInterface.Loaded += RegisterQHBInterfaceEvents;
                // ShowDialog runs this thread's message loop and returns only when the window
                // closes.
                qhbInterface.ShowDialog();
                lock (ExitLock) Monitor.Pulse(ExitLock);   // window closed: end the program
            });
            // A WPF window requires a single-threaded apartment thread.
            interfaceThread.SetApartmentState(ApartmentState.STA);
            interfaceThread.Start();

            recorderSplitterThread.SetApartmentState(ApartmentState.STA);
            // Background, so this endless loop does not keep the process alive after the window
            // closes.
            recorderSplitterThread.IsBackground = true;
            recorderSplitterThread.Start();
        }

        /// <summary>
        /// Register events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void RegisterQHBInterfaceEvents(object sender, EventArgs e)
        {
            //events raised by the interface and the message generator (need to generate a message to host)
            qhbInterface.OnStartStopFromInterfaceEvent += StartStopAcq;
            qhbInterface.OnSetBoardTimeFromInterfaceEvent += msgGenerator.GenerateMessageSetBoardTime;
            qhbInterface.OnFileCreateFromInterfaceEvent += msgGenerator.GenerateMessageFileCreate;
            qhbInterface.OnSaveWAVChangedGeneratedEvent += RegisterWAVSaverEvents;
            qhbInterface.OnConfigureSensorFromInterfaceEvent += msgGenerator.GenerateMessageSetBoardSensorConfig;
            qhbInterface.OnResetBoardTimeStampFromInterfaceEvent += ResetTimeStamp;
            qhbInterface.OnEnableDisableGPSFromInterfaceEvent += msgGenerator.GenerateMessageEnableDisableGPS;
            qhbInterface.OnFirmwareUpdateFromInterfaceEvent += QhbInterface_OnFirmwareUpdateFromInterfaceEvent;

            //events raised by the message generator
            msgGenerator.OnMessageToQHBGeneratedEvent += msgEncoder.EncodeMessageToQHB;

            //events raised by the message processor
            msgProcessor.OnStatusFromQHBGeneratedEvent += qhbInterface.OnStatusDecoded;
            // Each of these extractor events also has an XML writer subscribed from Main in
            // RegisterXMLManagerEvents; the window handlers are added here, after loading.
            dataExtractor.OnNewAudioDataListDoubleFromExtractorGeneratedEvent += qhbInterface.OnNewAudiosDecoded;
            dataExtractor.OnNewIMUDataFromExtractorGeneratedEvent += qhbInterface.OnNewIMUDataDecoded;
            dataExtractor.OnNewAccelDataFromExtractorGeneratedEvent += qhbInterface.OnNewAccelDataDecoded;
            dataExtractor.OnNewGyroDataFromExtractorGeneratedEvent += qhbInterface.OnNewGyroDataDecoded;
            dataExtractor.OnNewMagDataFromExtractorGeneratedEvent += qhbInterface.OnNewMagDataDecoded;
            dataExtractor.OnNewLightDataFromExtractorGeneratedEvent += qhbInterface.OnNewLightDataDecoded;
            dataExtractor.OnNewPressureDataFromExtractorGeneratedEvent += qhbInterface.OnNewPressureDataDecoded;
            dataExtractor.OnNewTemperatureDataFromExtractorGeneratedEvent += qhbInterface.OnNewTemperatureDataDecoded;
            dataExtractor.OnNewGPSDataFromExtractorGeneratedEvent += qhbInterface.OnNewGPSDataDecoded;
            dataExtractor.OnNewGPSPPSFromExtractorGeneratedEvent += qhbInterface.OnNewGPSPPSDecoded;
        }

        private static void QhbInterface_OnFirmwareUpdateFromInterfaceEvent(object sender, EventArgs e)
        {
            // Forwards the request with a null sender and null arguments.
            msgGenerator.GenerateMessageFirmwareUpdate(null, null);
        }

        private static void RegisterWAVSaverEvents(object sender, BoolEventArgs arg)
        {
        }

        /// <summary>
        /// Subscribed once for the whole program; each writer checks for a document, so data
        /// arriving outside an acquisition, or with saveAdditionnalDatas off, is dropped.
        /// </summary>
        private static void RegisterXMLManagerEvents()
        {
            dataExtractor.OnNewAccelDataFromExtractorGeneratedEvent += WriteAccelDataToXMLDoc;
            dataExtractor.OnNewGyroDataFromExtractorGeneratedEvent += WriteGyroDataToXMLDoc;
            dataExtractor.OnNewMagDataFromExtractorGeneratedEvent += WriteMagDataToXMLDoc;
            dataExtractor.OnNewPressureDataFromExtractorGeneratedEvent += WritePressureDataToXMLDoc;
            dataExtractor.OnNewLightDataFromExtractorGeneratedEvent += WriteLightDataToXMLDoc;
            dataExtractor.OnNewGPSDataFromExtractorGeneratedEvent += WriteGPSDataToXMLDoc;
            dataExtractor.OnNewGPSPPSFromExtractorGeneratedEvent += WriteGPSPPSToXMLDoc;
        }
        /// <summary>
        /// Start/Stop Acquisition
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private static void StartStopAcq(object sender, AcqParametersArgs arg)
        {
            // Both objects are kept so the start flag's change can be detected. False to true
            // starts and true to false stops. Any other case, such as a repeated start or a
            // repeated stop, runs StopAcquisition with the new settings.
            AcqParametersArgs lastArg = acquisitionStatus;
            acquisitionStatus = arg;
            if (acquisitionStatus.start && !lastArg.start)
            {
                StartAcquisition();
            }
            else if (!acquisitionStatus.start && lastArg.start)
            {
                acquisitionStatus = lastArg;   // stop with the running acquisition's settings: its files are closed and saved
                StopAcquisition();
            }
            else { StopAcquisition(); }
        }
        private static void StartAcquisition()
        {
            // Needed when the splitter loop calls this, since StopAcquisition has just set start
            // to false on this same object.
            acquisitionStatus.start = true;
            dataExtractor.ResetVirtualTimeStamp();
            dtBeginingCurrentAcquisition = DateTime.Now;
            // register QHBInterface Events
            msgProcessor.OnInputAudioPacketFromQHBGeneratedEvent += dataExtractor.ReorganizeAudioDataBloc;
            dataExtractor.OnNewAudioDataListBytesFromExtractorGeneratedEvent += qhbInterface.OnNewAudioWavFromQHB;

            //Configure spectrum analyzer/spectrogram sampling frequency
            qhbInterface.spectrumAnalyzer1.SetSamplingFrequency(acquisitionStatus.samplingFrequency);
            qhbInterface.spectro1.SetSamplingFrequency(acquisitionStatus.samplingFrequency);

            //get time
            DateTime dt = DateTime.Now;
            // register WavSaver Events
            if (acquisitionStatus.saveWAVFile)
            {
                // register WAVSaver Event
                dataExtractor.OnNewAudioDataListBytesFromExtractorGeneratedEvent += wavSaver.appendToWAVFile;
                // Keeps prompting until an existing directory is chosen; the WAV subscription
                // above is already in place while the dialog is open.
                while(!Directory.Exists(qhbInterface.recordingDirectory))
                {
                    qhbInterface.SelectRecordingDirectory();
                }
                // Names the file from the start time with two-digit fields, so 9:05:07 gives a
                // name ending in _09-05-07.WAV.
                string filepath = qhbInterface.recordingDirectory + "\\QHB_" + dt.Year.ToString() + "-" + dt.Month.ToString("D2") + "-" + dt.Day.ToString("D2") + "_" + dt.Hour.ToString("D2") + "-" + dt.Minute.ToString("D2") + "-" + dt.Second.ToString("D2") + ".WAV";
                wavSaver.CreateWavFile(filepath, acquisitionStatus.chanCount, acquisitionStatus.resolution, (uint)acquisitionStatus.samplingFrequency);
            }

            if (acquisitionStatus.saveAdditionnalDatas)
            {
                // Uses the same dt as the WAV name, so both files of one acquisition share their
                // base name and differ only in extension.
                additionnalDatasPath = qhbInterface.recordingDirectory + "\\QHB_" + dt.Year.ToString() + "-" + dt.Month.ToString("D2") + "-" + dt.Day.ToString("D2") + "_" + dt.Hour.ToString("D2") + "-" + dt.Minute.ToString("D2") + "-" + dt.Second.ToString("D2") + ".XML";
                // Under XmlLock because the write handlers run on the device thread.
                lock (XmlLock) xmlDoc = XmlManager.CreateXMLDocument();
            }

            //generate Start message
            msgGenerator.GenerateMessageStartStop(null, acquisitionStatus);
            qhbInterface.ResetOscillo();
            // The same method handles the window's reset event; here it clears the processor's
            // per-sensor last timestamps for the new acquisition.
            ResetTimeStamp(null, null);
        }
        private static void StopAcquisition()
        {
            // Stop works on the current acquisitionStatus, whose saveWAVFile and
            // saveAdditionnalDatas flags decide what is closed; the start flag set here also goes
            // into the stop message at the end.
            acquisitionStatus.start = false;
            msgProcessor.OnInputAudioPacketFromQHBGeneratedEvent -= dataExtractor.ReorganizeAudioDataBloc;


            dataExtractor.OnNewAudioDataListBytesFromExtractorGeneratedEvent -= qhbInterface.OnNewAudioWavFromQHB;
            // Removing a handler that was never added leaves a C# event unchanged, so this line
            // has no effect when WAV saving was off.
            dataExtractor.OnNewAudioDataListBytesFromExtractorGeneratedEvent -= wavSaver.appendToWAVFile;

            if (acquisitionStatus.saveWAVFile)
            {
                // Finalizes the WAV file that StartAcquisition created.
                wavSaver.ActualizeAndCloseFile();
            }

            // Saved under the same lock the writers take, so no sample is appended while the
            // document is being written to disk.
            lock (XmlLock)
            {
                if(acquisitionStatus.saveAdditionnalDatas)
                {
                    if(xmlDoc != null)
                    {
                        xmlDoc.Save(additionnalDatasPath);
                    }
                }
                xmlDoc = null;   // the next data go to the next acquisition's document, if any
            }

            //generate Stop message
            msgGenerator.GenerateMessageStartStop(null, acquisitionStatus);
        }

        /// <summary>
        /// Reset last sensor timestamps
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private static void ResetTimeStamp(object sender, EventArgs arg)
        {
            // Zeroes the last timestamps the processor keeps for seven streams: gyro, light,
            // magnetometer, GPS PPS, accelerometer, temperature and pressure.
            msgProcessor.LastGyroTimeStamp = 0;
            msgProcessor.LastLightTimeStamp = 0;
            msgProcessor.LastMagTimeStamp = 0;
            msgProcessor.LastPPSTimeStampNS = 0;
            msgProcessor.LastAccelTimeStamp = 0;
            msgProcessor.LastTemperatureTimeStamp = 0;
            msgProcessor.LastPressureTimeStamp = 0;
        }

        /// <summary>
        /// Write datas to XML document
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private static void WriteAccelDataToXMLDoc(object sender, QHBXYZDataArgs data)
        {
            // Runs on the thread raising the extractor event. Taking XmlLock before the null check
            // keeps a stop from saving or clearing the document between the check and the append.
            lock (XmlLock) if (xmlDoc != null)
            {
                xmlDoc.DocumentElement.AppendChild(XmlManager.AddAccelData(0, data.data.timeStamp, data.data.X, data.data.Y, data.data.Z, xmlDoc));
            }
        }
        private static void WriteGyroDataToXMLDoc(object sender, QHBXYZDataArgs data)
        {
            lock (XmlLock) if (xmlDoc != null)
            {
                xmlDoc.DocumentElement.AppendChild(XmlManager.AddGyroData(0, data.data.timeStamp, data.data.X, data.data.Y, data.data.Z, xmlDoc));
            }
        }
        private static void WriteMagDataToXMLDoc(object sender, QHBXYZDataArgs data)
        {
            lock (XmlLock) if (xmlDoc != null)
            {
                xmlDoc.DocumentElement.AppendChild(XmlManager.AddMagData(0, data.data.timeStamp, data.data.X, data.data.Y, data.data.Z, xmlDoc));
            }
        }   
        private static void WritePressureDataToXMLDoc(object sender, QHBPressureDataArgs data)
        {
            lock (XmlLock) if (xmlDoc != null)
            {
                // Same pattern as the other writers: one child element per sample, appended to the
                // document root.
                xmlDoc.DocumentElement.AppendChild(XmlManager.AddPressureData(0, data.data.timeStamp, data.data.pressure, xmlDoc));
            }
        }
        private static void WriteLightDataToXMLDoc(object sender, QHBLightDataArgs data)
        {
            lock (XmlLock) if (xmlDoc != null)
            {
                xmlDoc.DocumentElement.AppendChild(XmlManager.AddLightData(0, data.data.timeStamp, data.data.ch0, data.data.ch1, xmlDoc));
            }
        }
        private static void WriteGPSDataToXMLDoc(object sender, QHBGPSDataArgs data)
        {
            lock (XmlLock) if (xmlDoc != null)
            {
                // Unlike the sensor writers, this passes no sample timestamp; the fix's own
                // fields, including dateOfFix, are written.
                xmlDoc.DocumentElement.AppendChild(XmlManager.AddGPSData(data.datas.dateOfFix, data.datas.fix, data.datas.fixQuality, data.datas.latitude, data.datas.latitudeDirection, data.datas.longitude, data.datas.longitudeDirection, data.datas.speed, data.datas.angle, data.datas.altitude, data.datas.satellites, data.datas.antenna, xmlDoc));
            }
        }
        private static void WriteGPSPPSToXMLDoc(object sender, DoubleEventArgs data)
        {
            lock (XmlLock) if (xmlDoc != null)
            {
                // The single value of each PPS event becomes one element.
                xmlDoc.DocumentElement.AppendChild(XmlManager.AddGPSPPS(data.Value, xmlDoc));
            }
        }
    }
}
