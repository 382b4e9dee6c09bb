using System;
using EventArgsLibrary;

namespace MessageDecoder
{
    /// <summary>
    /// Décodeur des trames de la carte : 0xFE, fonction (2 octets), longueur du payload (2 octets), payload, checksum (XOR des octets précédents).
    /// Entiers en big-endian. Les octets avant 0xFE sont ignorés, une trame dont le checksum est faux est abandonnée.
    /// </summary>
    public class MsgDecoder
    {
        /// <summary>
        /// Receive states in frame order; every byte moves the machine by exactly one step.
        /// </summary>
        private enum StateReception
        {
            Waiting,
            FunctionMSB,
            FunctionLSB,
            PayloadLengthMSB,
            PayloadLengthLSB,
            Payload,
            CheckSum
        }

        private const byte StartOfFrame = 0xFE;

        /// <summary>
        /// State persists between calls, so a frame may arrive split over several buffers. Bytes
        /// from different streams must not be fed into the same instance.
        /// </summary>
        private StateReception rcvState = StateReception.Waiting;
        private int msgDecodedFunction;
        private int msgDecodedPayloadLength;
        private byte[] msgDecodedPayload;
        private int msgDecodedPayloadIndex;
        private byte checksum;

        /// <summary>
        /// Décodage des octets reçus
        /// </summary>
        public void DecodeMsgReceived(object sender, DataReceivedArgs e)
        {
            DecodePayload(e.Data);
        }

        /// <summary>
        /// Décodage d'un buffer (par exemple les données additionnelles d'un paquet audio)
        /// </summary>
        public void DecodePayload(byte[] buffer)
        {
            foreach (byte c in buffer)
                DecodeMessage(c);
        }

        /// <summary>
        /// Retour à l'attente d'un début de trame
        /// </summary>
        public void Reset()
        {
            // Partial frame data is not cleared here. The next 0xFE reinitialises the checksum,
            // and every field is rewritten before it is used.
            rcvState = StateReception.Waiting;
        }

        private void DecodeMessage(byte c)
        {
            // Every byte, the received checksum included, is XORed in before the switch. For a
            // valid frame the value is therefore 0 in the CheckSum state.
            checksum ^= c;
            switch (rcvState)
            {
                case StateReception.Waiting:
                    if (c == StartOfFrame)
                    {
                        // Restart from the start byte, dropping the XOR of any noise bytes
                        // received before it. A 0xFE seen in any other state is ordinary data.
                        checksum = c;
                        rcvState = StateReception.FunctionMSB;
                    }
                    break;
                case StateReception.FunctionMSB:
                    msgDecodedFunction = c << 8;
                    rcvState = StateReception.FunctionLSB;
                    break;
                case StateReception.FunctionLSB:
                    msgDecodedFunction |= c;
                    rcvState = StateReception.PayloadLengthMSB;
                    break;
                case StateReception.PayloadLengthMSB:
                    msgDecodedPayloadLength = c << 8;
                    rcvState = StateReception.PayloadLengthLSB;
                    break;
                case StateReception.PayloadLengthLSB:
                    msgDecodedPayloadLength |= c;
                    // A new array per frame, so a payload handed to handlers is not overwritten by
                    // the next frame. The length can reach 65535.
                    msgDecodedPayload = new byte[msgDecodedPayloadLength];
                    msgDecodedPayloadIndex = 0;
                    // A zero length goes straight to the checksum, and handlers then get an empty
                    // array, never null.
                    rcvState = msgDecodedPayloadLength > 0 ? StateReception.Payload : StateReception.CheckSum;
                    break;
                case StateReception.Payload:
                    msgDecodedPayload[msgDecodedPayloadIndex++] = c;
                    if (msgDecodedPayloadIndex >= msgDecodedPayloadLength)
                        rcvState = StateReception.CheckSum;
                    break;
                case StateReception.CheckSum:
                    // checksum contient maintenant le XOR de la trame et du checksum reçu : 0 si la trame est valide
                    if (checksum == 0)
                        OnMessageDecoded(msgDecodedFunction, msgDecodedPayloadLength, msgDecodedPayload);
                    // Return to waiting whether the frame was valid or not. Bytes of a rejected
                    // frame are not searched again for 0xFE.
                    rcvState = StateReception.Waiting;
                    break;
            }
        }

        public event EventHandler<MessageDecodedArgs> OnMessageDecodedEvent;
        public event EventHandler<MessageDecodedArgs> OnAudioDataBlockDecodedEvent;
        public virtual void OnMessageDecoded(int msgFunction, int msgPayloadLength, byte[] msgPayload)
        {
            // Audio packets go only to OnAudioDataBlockDecodedEvent, all other functions only to
            // OnMessageDecodedEvent.
            EventHandler<MessageDecodedArgs> handler = msgFunction == (int)Constants.CommandToRespi.INPUT_AUDIO_PACKET ? OnAudioDataBlockDecodedEvent : OnMessageDecodedEvent;
            if (handler != null)
            {
                handler(this, new MessageDecodedArgs()
                {
                    MsgFunction = msgFunction,
                    MsgPayloadLength = msgPayloadLength,
                    MsgPayload = msgPayload
                });
            }
        }
    }
}
