/*
 * Builds one board frame from a function code and a payload, then passes the finished bytes to
 * subscribers of OnMessageEncodedEvent. EncodeMessageToQHB has an event-handler signature, so it
 * runs on the thread that raises the event it is attached to.
 */
using System;
using EventArgsLibrary;

namespace MessageEncoder
{
    /// <summary>
    /// Encodeur des trames vers la carte : 0xFE, fonction (2 octets), longueur du payload (2 octets), payload, checksum (XOR des octets précédents).
    /// Entiers en big-endian.
    /// </summary>
    public class MsgEncoder
    {
        public void EncodeMessageToQHB(object sender, MessageToQHBArgs e)
        {
            // The start byte, two function bytes, two length bytes and one checksum byte add six,
            // so an empty payload gives a 6-byte frame.
            byte[] msg = new byte[e.MsgPayloadLength + 6];
            int pos = 0;
            msg[pos++] = 0xFE;
            msg[pos++] = (byte)(e.MsgFunction >> 8);
            msg[pos++] = (byte)e.MsgFunction;
            msg[pos++] = (byte)(e.MsgPayloadLength >> 8);
            msg[pos++] = (byte)e.MsgPayloadLength;
            if (e.MsgPayloadLength > 0)
                Array.Copy(e.MsgPayload, 0, msg, pos, e.MsgPayloadLength);
            pos += e.MsgPayloadLength;
            // The checksum is the XOR of every byte before it, start byte included, so XORing the
            // whole frame on the receiving side gives 0.
            byte checksum = 0;
            for (int i = 0; i < pos; i++)
                checksum ^= msg[i];
            msg[pos] = checksum;
            OnMessageEncoded(msg);
        }

        public event EventHandler<MessageEncodedArgs> OnMessageEncodedEvent;
        public virtual void OnMessageEncoded(byte[] msg)
        {
            EventHandler<MessageEncodedArgs> handler = OnMessageEncodedEvent;
            if (handler != null)
            {
                handler(this, new MessageEncodedArgs() { Msg = msg });
            }
        }
    }
}
