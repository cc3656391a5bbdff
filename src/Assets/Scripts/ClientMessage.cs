/*
 * Converts a client message to and from a binary form. An int type and a length-prefixed string
 * are always written, plus a viewpoint id and four rotation floats when the type is 1. Deserialize
 * must read fields in the same order and widths that Serialize writes them.
 */
using System.IO;

namespace Assets.Scripts
{
    public class ClientMessage
    {
        public int MessageType { get; set; }
        public string Identifier { get; set; }
        public int ViewpointId { get; set; }
        public float RotationX { get; set; }
        public float RotationY { get; set; }
        public float RotationZ { get; set; }
        public float RotationW { get; set; }

        public byte[] Serialize()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(MessageType);
                // BinaryWriter writes a 7-bit-encoded length prefix before the UTF-8 bytes, and a
                // null Identifier throws.
                writer.Write(Identifier);

                // Only type 1 adds the 20-byte payload (an int and four floats); other types end
                // after the identifier.
                if (MessageType == 1)
                {
                    writer.Write(ViewpointId);
                    writer.Write(RotationX);
                    writer.Write(RotationY);
                    writer.Write(RotationZ);
                    writer.Write(RotationW);
                }

                return stream.ToArray();
            }
        }

        public static ClientMessage Deserialize(byte[] data)
        {
            ClientMessage message = new ClientMessage();
            using (var stream = new MemoryStream(data))
            using (var reader = new BinaryReader(stream))
            {
                message.MessageType = reader.ReadInt32();
                message.Identifier = reader.ReadString();

                // Mirrors the check in Serialize. A type-1 buffer that is too short throws
                // EndOfStreamException.
                if (message.MessageType == 1)
                {
                    message.ViewpointId = reader.ReadInt32();
                    message.RotationX = reader.ReadSingle();
                    message.RotationY = reader.ReadSingle();
                    message.RotationZ = reader.ReadSingle();
                    message.RotationW = reader.ReadSingle();
                }
            }

            return message;
        }
    }
}
