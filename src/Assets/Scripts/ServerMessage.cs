/*
 * Packs a message type, an address string and a port number into bytes with BinaryWriter and
 * unpacks them with BinaryReader. Deserialize must read the fields in the same order that
 * Serialize writes them.
 */
using System.IO;
using UnityEngine;

namespace Assets.Scripts {
    public class ServerMessage {
        public ServerMessage() {
        }

        public int MessageType { get; set; }
        public string IPAddress { get; set; }
        public int PortNum { get; set; }

        public byte[] Serialize() {
            using (var m = new MemoryStream()) {
                using (var writer = new BinaryWriter(m)) {
                    writer.Write(MessageType);
                    // BinaryWriter writes the string with a length prefix, which is how ReadString
                    // finds its end. A null IPAddress throws here.
                    writer.Write(IPAddress);
                    writer.Write(PortNum);
                }
                return m.ToArray();
            }
        }

        public static ServerMessage Deserialize(byte[] data) {
            ServerMessage info = new ServerMessage();
            using (var m = new MemoryStream(data)) {
                using (var reader = new BinaryReader(m)) {
                    info.MessageType = reader.ReadInt32();
                    info.IPAddress = reader.ReadString();
                    info.PortNum = reader.ReadInt32();
                }
            }

            return info;
        }
    }
}
