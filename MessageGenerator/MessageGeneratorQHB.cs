using System;
using Constants;
using EventArgsLibrary;

using Utilities;
using System.Threading;


namespace MessageGenerator
{
    public class MsgGenerator
    {
        /// <summary>
        /// Message to start and stop jobs on Hotbutton by giving it all the necessary settings for acquisition
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GenerateMessageStartStop (Object sender, AcqParametersArgs e)
        {
            // The constant sets both the array size and the declared payload length, so it must be
            // at least 8 for the indices below.
            Byte[] aux = new byte[BoardUnitConfigConstants.CONFIGURATION_SIZE_CMD_INIT_STOP];

            aux[0] = (Byte)(e.start ? 1 : 0);                                           /* start or stop acquisition     */
            // The four bytes come from the GetBytes overload matching samplingFrequency's type:
            // big-endian for int, BitConverter order for float.
            aux.SetValueRange(e.samplingFrequency.GetBytes(), 1, 4);                    /* sampling frequency            */ 
            aux[5] = (Byte)e.chanCount;                                                 /* channel count                 */
            aux[6] = (Byte)e.resolution;                                                /* resolution                    */
            aux[7] = e.filterSel;                                                       /* filter                    */

            OnMessageToQHB(UnitToBoardMessageFunctions.MSG_START_STOP_CMD, BoardUnitConfigConstants.CONFIGURATION_SIZE_CMD_INIT_STOP, aux); 
        }

        public void GenerateMessageFirmwareUpdate(Object sender, AcqParametersArgs e)
        { 
            /// <summary>
            /// Bootloader command that makes the board enter firmware update mode
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            Byte[] aux = new byte[8];

            // The payload length is 0, so the encoder puts none of aux on the wire.
            OnMessageToQHB(UnitToBoardMessageFunctions.Bootloader_CMD_ENTER, 0, aux);
        }

        public void GenerateMessageFileCreate(Object sender, FileParametersArgs e)
        {
            // The first packet is sent as a create and every later one as an append.
            bool flag_start = BoardLifeCycleConstants.INIT;
            int sizeofFileName = e.fileName.Length; // filename length
            int fileContentSize = e.fileContent.Length;
            int countTransfSize = 0;
            // Each packet is [name length][name][content chunk], limited to 122 bytes.
            int packetPayloadLength = 122;


            // Split only when the content does not fit after the name and its length byte.
            if (fileContentSize > packetPayloadLength - sizeofFileName - 1)
            {
                // A name of 121 characters or more leaves no room for content, so the loop could
                // never advance.
                if (sizeofFileName >= packetPayloadLength - 1)   // no room left for the content in a packet
                    throw new ArgumentException("File name too long to be sent with its content", nameof(e));
                do
                {
                    // Example: a 10-character name with 300 content characters gives packets
                    // carrying 111, 111 and 78 content bytes.
                    int packetSize = Math.Min(packetPayloadLength, fileContentSize + sizeofFileName + 1);
                    
                    Byte[] packet = new byte[packetSize];
                    // One length byte. The check above keeps names under 121 characters, so the
                    // length fits.
                    packet[0] = (Byte)e.fileName.Length;
                    packet.SetValueRange(e.fileName.GetBytes(), 1, sizeofFileName);

                    int lengthReduction = packetSize - sizeofFileName - 1;
                    // The chunk is taken from where the previous packet stopped.
                    packet.SetValueRange(e.fileContent.GetBytes().GetRange(countTransfSize, lengthReduction), sizeofFileName + 1, lengthReduction);
                    countTransfSize += lengthReduction;
                    fileContentSize -= packetSize - sizeofFileName - 1;
                    if (flag_start == BoardLifeCycleConstants.INIT)
                    {
                        OnMessageToQHB(UnitToBoardMessageFunctions.MSG_INIT_CREATE_FILE_OVER_TCP, (ushort)packetSize, packet);
                        flag_start = BoardLifeCycleConstants.NOT_INIT; 
                    }
                    else OnMessageToQHB(UnitToBoardMessageFunctions.MSG_APPEND_FILE_OVER_TCP, (ushort)packetSize, packet);
                    System.Threading.Thread.Sleep(10); // to allow for board to save to memory
                } while (fileContentSize > 0);
            }
            else
            {
                // Total at most 122 bytes. Empty content sends only the length byte and the name.
                Byte[] packet = new byte[e.fileName.Length + e.fileContent.Length + 1];
                packet[0] = (Byte)e.fileName.Length;
                packet.SetValueRange(e.fileName.GetBytes(), 1, sizeofFileName);
                packet.SetValueRange(e.fileContent.GetBytes(), sizeofFileName + 1, e.fileContent.Length);

                OnMessageToQHB(UnitToBoardMessageFunctions.MSG_INIT_CREATE_FILE_OVER_TCP, (ushort)packet.Length, packet); // all in one message, file is small
            }
        }

        /// <summary>
        /// The payload is year - 2000, month, day, hour, minute, second, one byte each. The year
        /// byte holds only 2000 to 2255.
        /// </summary>
        public void GenerateMessageSetBoardTime(Object sender, DateTimeEventArgs e)
        {
            /// <summary>
            /// Message to sync time from ProcessUnit to Board - corresponds to seconds since the year 2000
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="value"></param>
            Byte[] aux = new byte[BoardDateTimeConstants.DATETIME_PAYLOAD_SIZE];

            /* Instead of calculating seconds, we can send this data expanded*/
            aux[0] = (Byte)(e.value.Year - 2000);
            aux[1] = (Byte)e.value.Month;
            aux[2] = (Byte)e.value.Day;
            aux[3] = (Byte)e.value.Hour;
            aux[4] = (Byte)e.value.Minute;
            aux[5] = (Byte)e.value.Second;

            OnMessageToQHB(UnitToBoardMessageFunctions.MSG_SET_BOARD_TIME, (ushort)aux.Length, aux);
        }

        /// <summary>
        /// No payload. The encoder accepts null when the length is 0.
        /// </summary>
        public void GenerateMessageResetBoardTimeStamp(Object sender, EventArgs e)
        {
            /// <summary>
            /// Message to reset timestamp on board, corresponds to zero seconds since the year 2000
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="value"></param>
            OnMessageToQHB(UnitToBoardMessageFunctions.MSG_RESET_BOARD_TIME, 0, null);
        }

        public void GenerateMessageSetBoardSensorsConfig(Object sender, QHBSensorsConfigArgs e)
        {
            /// <summary>
            /// Command Hotbutton to assume sensor configuration
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="config"></param>
            OnMessageToQHB(UnitToBoardMessageFunctions.MSG_CONFIG_SENSORS_CMD, 0, null);
        }

        public void GenerateMessageSetBoardSensorConfig(Object sender, QHBSensorConfigArgs e)
        {
            /// <summary>
            /// Command Hotbutton to assume sensor configuration
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="config"></param>
            Byte[] aux = new byte[BoardSensorConfigConstants.SENSORCONFIG_PAYLOAD_SIZE];

            // Layout: type, id, rangeScale in bytes 2 to 5, samplingFreq in bytes 6 to 9, floats
            // in BitConverter order. SENSORCONFIG_PAYLOAD_SIZE must be at least 10.
            aux[0] = (Byte)e.sensorType;
            aux[1] = e.id;
            aux.SetValueRange(e.rangeScale.GetBytes(), 2, 4);
            aux.SetValueRange(e.samplingFreq.GetBytes(), 6, 4);

            // Same function code as GenerateMessageSetBoardSensorsConfig; only the payload
            // differs.
            OnMessageToQHB(UnitToBoardMessageFunctions.MSG_CONFIG_SENSORS_CMD, BoardSensorConfigConstants.SENSORCONFIG_PAYLOAD_SIZE, aux);
        }


        public event EventHandler<MessageToQHBArgs> OnMessageToQHBGeneratedEvent;
        public virtual void OnMessageToQHB(ushort msgFunction, ushort msgPayloadLength, Byte[] msgPayload)
        {
            // Local copy, so a handler removed between the check and the call cannot cause a null
            // call.
            EventHandler<MessageToQHBArgs> handler = OnMessageToQHBGeneratedEvent;
            if(handler != null)
            {
                handler(this, new MessageToQHBArgs
                {
                    MsgFunction = msgFunction, 
                    MsgPayloadLength = msgPayloadLength,
                    MsgPayload = msgPayload
                });
            }
        }

        public void GenerateMessageEnableDisableGPS(Object sender, BoolEventArgs e)
        {
            // One-byte payload: 1 enables the GPS, 0 disables it.
            Byte[] aux = new byte[1];
            aux[0] = (Byte)(e.value ? 1 : 0);  /* Enable or Disable GPS*/
            OnMessageToQHB(UnitToBoardMessageFunctions.MSG_ENABLE_DISABLE_GPS, 1, aux);
        }
    }
}
