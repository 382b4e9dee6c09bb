/*
 * Main WPF window of the program. Button and checkbox actions become events for subscribers:
 * acquisition start/stop, board time, file upload, sensor configuration, GPS, time-stamp reset and
 * firmware update. Decoded board data comes back through public handler methods, which update text
 * blocks, a six-trace oscilloscope, two spectrum views and optional live audio playback.
 * acqParameters keeps the settings of the last start/stop click, and the audio handler reads them
 * to choose the playback format. The audio output is created on the first packet after a start and
 * disposed when acquisition stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using NAudio.Wave;
using Constants;
using EventArgsLibrary;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using Utilities;

namespace WpfQHB_Interface
{
    /// <summary>
    /// Fenêtre du programme QHB : réglages et démarrage/arrêt de l'acquisition, commandes de la carte,
    /// affichage du statut, des capteurs, de l'oscilloscope et des spectres.
    /// Les handlers sont appelés depuis d'autres threads : ils passent par le Dispatcher pour les contrôles.
    /// </summary>
    public partial class QHBInterface : Window
    {
        /// <summary>
        /// This field is public and starts at the user's Documents folder. SelectRecordingDirectory
        /// changes it and updates the displayed path at the same time.
        /// </summary>
        public string recordingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>
        /// The initial value has start false, so the first click starts acquisition.
        /// OnNewAudioWavFromQHB also reads these settings for its output flag and wave format.
        /// </summary>
        AcqParametersArgs acqParameters = new AcqParametersArgs();
        /// <summary>
        /// There is one series per channel, matching the six channel lists of QHBAudioDatasArgs;
        /// index i holds channel i+1.
        /// </summary>
        readonly XyDataSeries<double, double>[] oscilloSeries = new XyDataSeries<double, double>[6];
        /// <summary>
        /// This lock guards audioBuffer and audioOutput, which the audio handler's caller and the
        /// UI thread's stop path both touch.
        /// </summary>
        readonly object lockAudioOutput = new object();
        BufferedWaveProvider audioBuffer;
        WaveOutEvent audioOutput;

        public QHBInterface()
        {
            InitializeComponent();
            textBlockRecordingDirectory.Text = recordingDirectory;
            // The combo holds the SensorType values themselves, so buttonConfigureSensor_Click can
            // cast SelectedItem straight back to SensorType.
            comboBoxSensorType.ItemsSource = Enum.GetValues(typeof(SensorType));
            comboBoxSensorType.SelectedIndex = 0;
            // The series are created once and kept. ResetOscillo and each audio packet only clear
            // them; they never remove them.
            for (int i = 0; i < oscilloSeries.Length; i++)
            {
                oscilloSeries[i] = new XyDataSeries<double, double>();
                oscillo.RenderableSeries.Add(new FastLineRenderableSeries() { DataSeries = oscilloSeries[i] });
            }
            // These titles match OnNewAudiosDecoded, which feeds channel 1 samples to
            // spectrumAnalyzer1 and channel 2 samples to spectro1.
            spectrumAnalyzer1.SetTitle("Channel 1");
            spectro1.SetTitle("Channel 2");
        }

        /// <summary>
        /// Each of these events is raised from a click or checkbox handler, so subscribers run
        /// synchronously on the UI thread.
        /// </summary>
        public event EventHandler<AcqParametersArgs> OnStartStopFromInterfaceEvent;
        public event EventHandler<DateTimeEventArgs> OnSetBoardTimeFromInterfaceEvent;
        public event EventHandler<FileParametersArgs> OnFileCreateFromInterfaceEvent;
        public event EventHandler<BoolEventArgs> OnSaveWAVChangedGeneratedEvent;
        public event EventHandler<QHBSensorConfigArgs> OnConfigureSensorFromInterfaceEvent;
        public event EventHandler<EventArgs> OnResetBoardTimeStampFromInterfaceEvent;
        public event EventHandler<BoolEventArgs> OnEnableDisableGPSFromInterfaceEvent;
        public event EventHandler<EventArgs> OnFirmwareUpdateFromInterfaceEvent;

        private void buttonStartStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // start is flipped from the previous settings and every other field is read again
                // from the boxes. If any parse fails, the assignment never happens, so the toggle
                // state and the button text stay as they were.
                acqParameters = new AcqParametersArgs()
                {
                    start = !acqParameters.start,
                    samplingFrequency = int.Parse(textBoxSamplingFrequency.Text),
                    chanCount = int.Parse(textBoxChanCount.Text),
                    resolution = int.Parse(textBoxResolution.Text),
                    filterSel = byte.Parse(textBoxFilter.Text),
                    fileDurationMinutes = int.Parse(textBoxFileDuration.Text),
                    saveWAVFile = checkBoxSaveWAV.IsChecked == true,
                    saveAdditionnalDatas = checkBoxSaveAdditionnalDatas.IsChecked == true,
                    outputAudio = checkBoxOutputAudio.IsChecked == true
                };
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show("Invalid acquisition setting: " + ex.Message, "Acquisition", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The label shows the action the next click will perform.
            buttonStartStop.Content = acqParameters.start ? "Stop" : "Start";
            // Program garde et modifie l'instance reçue : elle lui est propre
            OnStartStopFromInterfaceEvent?.Invoke(this, acqParameters.Copy());
            // Stopping disposes the audio output, so the next start rebuilds it with that start's
            // format.
            if (!acqParameters.start)
                StopAudioOutput();
        }

        private void checkBoxSaveWAV_Changed(object sender, RoutedEventArgs e)
        {
            OnSaveWAVChangedGeneratedEvent?.Invoke(this, new BoolEventArgs() { value = checkBoxSaveWAV.IsChecked == true });
        }

        private void buttonRecordingDirectory_Click(object sender, RoutedEventArgs e)
        {
            SelectRecordingDirectory();
        }

        private void buttonSetBoardTime_Click(object sender, RoutedEventArgs e)
        {
            OnSetBoardTimeFromInterfaceEvent?.Invoke(this, new DateTimeEventArgs() { value = DateTime.Now });
        }

        private void buttonFileCreate_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog() { Filter = "Text files (*.txt;*.cfg)|*.txt;*.cfg|All files (*.*)|*.*" };
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // Only the file name is sent, without its folder, together with the whole text
                    // content read at the time of the click.
                    OnFileCreateFromInterfaceEvent?.Invoke(this, new FileParametersArgs() { fileName = Path.GetFileName(dialog.FileName), fileContent = File.ReadAllText(dialog.FileName) });
                }
                catch (ArgumentException ex)
                {
                    MessageBox.Show("File not sent: " + ex.Message, "File", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        private void buttonResetTimeStamp_Click(object sender, RoutedEventArgs e)
        {
            OnResetBoardTimeStampFromInterfaceEvent?.Invoke(this, EventArgs.Empty);
        }

        private void checkBoxGPS_Changed(object sender, RoutedEventArgs e)
        {
            OnEnableDisableGPSFromInterfaceEvent?.Invoke(this, new BoolEventArgs() { value = checkBoxGPS.IsChecked == true });
        }

        private void buttonFirmwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            OnFirmwareUpdateFromInterfaceEvent?.Invoke(this, EventArgs.Empty);
        }

        private void buttonConfigureSensor_Click(object sender, RoutedEventArgs e)
        {
            QHBSensorConfigArgs config;
            try
            {
                // float.Parse uses the current culture, so the decimal separator for range and
                // frequency follows the system settings. SelectedItem always has a value here,
                // because the constructor selects index 0.
                config = new QHBSensorConfigArgs()
                {
                    sensorType = (SensorType)comboBoxSensorType.SelectedItem,
                    id = byte.Parse(textBoxSensorId.Text),
                    rangeScale = float.Parse(textBoxSensorRange.Text),
                    samplingFreq = float.Parse(textBoxSensorFrequency.Text)
                };
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show("Invalid sensor setting: " + ex.Message, "Sensor", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            OnConfigureSensorFromInterfaceEvent?.Invoke(this, config);
        }

        /// <summary>
        /// Choix du dossier d'enregistrement
        /// </summary>
        public void SelectRecordingDirectory()
        {
            // Dispatcher.Invoke lets a caller on another thread open the dialog, and it blocks
            // that caller until the dialog closes.
            Dispatcher.Invoke(() =>
            {
                // The previous directory is preselected. On cancel it is kept unchanged.
                using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog() { SelectedPath = recordingDirectory })
                {
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        recordingDirectory = dialog.SelectedPath;
                        textBlockRecordingDirectory.Text = recordingDirectory;
                    }
                }
            });
        }

        public void ResetOscillo()
        {
            foreach (XyDataSeries<double, double> series in oscilloSeries)
                series.Clear();
        }

        private void Show(TextBlock target, string text)
        {
            // BeginInvoke queues the update and returns at once, so a fast data stream never waits
            // for the UI thread. Only the last queued text stays visible.
            Dispatcher.BeginInvoke(new Action(() => target.Text = text));
        }

        private static string XYZ(SensorXYZData d)
        {
            // This formats the time stamp followed by the three axes with three decimals, for
            // example "12: 0.125 -1.000 9.810".
            return string.Format("{0}: {1:F3} {2:F3} {3:F3}", d.timeStamp, d.X, d.Y, d.Z);
        }

        public void OnStatusDecoded(object sender, QHBStatusEventArgs e)
        {
            // BitConverter.ToString shows the UUID bytes as hyphen-separated hex pairs.
            Show(textBlockStatus, "Sampling frequency: " + e.samplingFreq + " Hz\nChannels: " + e.nbChanUsed + "\nResolution: " + e.resolution + " bits\nBoard time: " + e.boardDT
                + "\nUUID: " + BitConverter.ToString(e.UUID) + "\nRecording: " + e.isRecording + "\nSPI packets: " + e.spiPacketReceived + "\nFirmware: " + e.FWVersion + "\nBattery: " + e.battVoltageMV + " mV");
        }

        public void OnNewAudiosDecoded(object sender, QHBAudioDatasArgs e)
        {
            // A null list means the channel is absent in this packet. Its trace is cleared and
            // left empty rather than keeping old samples.
            List<PointD>[] channels = { e.chan1Samples, e.chan2Samples, e.chan3Samples, e.chan4Samples, e.chan5Samples, e.chan6Samples };
            for (int i = 0; i < channels.Length; i++)
            {
                // Each packet replaces the whole trace instead of scrolling it.
                oscilloSeries[i].Clear();
                if (channels[i] != null)
                    oscilloSeries[i].Append(channels[i].Select(p => p.X), channels[i].Select(p => p.Y));
            }
            // Only the Y values, the sample amplitudes, go to the spectrum views; the X times are
            // dropped.
            if (e.chan1Samples != null)
                spectrumAnalyzer1.UpdateDataSeries(e.chan1Samples.Select(p => p.Y).ToArray());
            if (e.chan2Samples != null)
                spectro1.UpdateDataSeries(e.chan2Samples.Select(p => p.Y).ToArray());
        }

        public void OnNewIMUDataDecoded(object sender, QHBIMUDataArgs e)
        {
            IMUData d = e.data;
            Show(textBlockIMU, string.Format("IMU {0}: accel {1:F3} {2:F3} {3:F3}, gyro {4:F3} {5:F3} {6:F3}, mag {7:F3} {8:F3} {9:F3}",
                d.timeStamp, d.accelX, d.accelY, d.accelZ, d.gyroX, d.gyroY, d.gyroZ, d.magX, d.magY, d.magZ));
        }

        public void OnNewAccelDataDecoded(object sender, QHBXYZDataArgs e)
        {
            Show(textBlockAccel, "Accel " + XYZ(e.data));
        }

        public void OnNewGyroDataDecoded(object sender, QHBXYZDataArgs e)
        {
            Show(textBlockGyro, "Gyro " + XYZ(e.data));
        }

        public void OnNewMagDataDecoded(object sender, QHBXYZDataArgs e)
        {
            Show(textBlockMag, "Mag " + XYZ(e.data));
        }

        public void OnNewLightDataDecoded(object sender, QHBLightDataArgs e)
        {
            Show(textBlockLight, string.Format("Light {0}: ch0 {1}, ch1 {2}", e.data.timeStamp, e.data.ch0, e.data.ch1));
        }

        public void OnNewPressureDataDecoded(object sender, QHBPressureDataArgs e)
        {
            Show(textBlockPressure, string.Format("Pressure {0}: {1}", e.data.timeStamp, e.data.pressure));
        }

        public void OnNewTemperatureDataDecoded(object sender, QHBTemperatureDataArgs e)
        {
            Show(textBlockTemperature, string.Format("Temperature {0}: {1} °C", e.data.timeStamp, e.data.temperature));
        }

        public void OnNewGPSDataDecoded(object sender, QHBGPSDataArgs e)
        {
            GPSDatas d = e.datas;
            // Each direction character follows its value with no space, so a latitude of 43.1 with
            // 'N' shows as 43.1N.
            Show(textBlockGPS, string.Format("GPS {0}: fix {1} ({2}), {3}{4} {5}{6}, altitude {7}, speed {8}, angle {9}, satellites {10}, antenna {11}",
                d.dateOfFix, d.fix, d.fixQuality, d.latitude, d.latitudeDirection, d.longitude, d.longitudeDirection, d.altitude, d.speed, d.angle, d.satellites, d.antenna));
        }

        public void OnNewGPSPPSDecoded(object sender, DoubleEventArgs e)
        {
            Show(textBlockPPS, "PPS: " + e.Value + " ns");
        }

        /// <summary>
        /// Sortie audio des échantillons entrelacés, au format de l'acquisition
        /// </summary>
        public void OnNewAudioWavFromQHB(object sender, BytesEventArgs e)
        {
            // The check uses the outputAudio flag saved at the last start/stop click, not the
            // current state of the checkbox.
            lock (lockAudioOutput)
            {
                if (!acqParameters.outputAudio)
                    return;
                // The output is built on the first packet after a start, using that start's rate,
                // bit depth and channel count. The incoming bytes are then played as interleaved
                // samples in that format.
                if (audioOutput == null)
                {
                    // DiscardOnBufferOverflow drops incoming samples when playback falls behind,
                    // instead of throwing from AddSamples.
                    audioBuffer = new BufferedWaveProvider(new WaveFormat(acqParameters.samplingFrequency, acqParameters.resolution, acqParameters.chanCount)) { DiscardOnBufferOverflow = true };
                    audioOutput = new WaveOutEvent();
                    audioOutput.Init(audioBuffer);
                    audioOutput.Play();
                }
                audioBuffer.AddSamples(e.Value, 0, e.Value.Length);
            }
        }

        private void StopAudioOutput()
        {
            lock (lockAudioOutput)
            {
                // Disposing stops playback. audioBuffer stays in place until the next packet after
                // a start replaces it together with a new output.
                audioOutput?.Dispose();
                audioOutput = null;
            }
        }
    }
}
