/*
 * Write serializes type, code, command and data into a memory buffer, then sends its length as a
 * 4-byte little-endian int followed by the buffer. Read takes the length, then exactly that many
 * bytes, and decodes the fields in the same order. Strings are written the BinaryWriter way: a
 * length prefix, then UTF-8 bytes.
 */
using System;
using System.IO;
using System.Text;

namespace NetworkLayer.Comm
{
    // Paquet du protocole VNW. Trame : longueur (int32) puis type, code, commande et données (chaînes UTF-8 préfixées).
    public class VNWPacket
    {
        public enum PacketType : byte
        {
            Query = 1,
            Notice = 2,
            Response = 3
        }

        public PacketType Type;
        public int Code;
        public string Command = "";
        public string Data = "";

        public static VNWPacket BuildQuery(string Command, string Data)
        {
            return new VNWPacket { Type = PacketType.Query, Command = Command, Data = Data ?? "" };
        }

        public static VNWPacket BuildNotice(string Notice, string Data)
        {
            return new VNWPacket { Type = PacketType.Notice, Command = Notice, Data = Data ?? "" };
        }

        public static VNWPacket BuildResponse(VNWInfoResponse Response)
        {
            return new VNWPacket { Type = PacketType.Response, Code = Response.AnswerCode, Data = Response.StrErr ?? "" };
        }

        // Premier mot de la commande, celui qui désigne le IVNWQuery ("LAUNCHCRON new" -> "LAUNCHCRON").
        public string Verb
        {
            get
            {
                string cmd = Command.Trim();
                int sp = cmd.IndexOf(' ');
                // Only a space ends the verb; an empty command gives "".
                return sp < 0 ? cmd : cmd.Substring(0, sp);
            }
        }

        public void Write(Stream Output)
        {
            MemoryStream body = new MemoryStream();
            // Leaving the streams open keeps body readable, and the caller's Output usable, after
            // the writers are disposed.
            using (BinaryWriter w = new BinaryWriter(body, Encoding.UTF8, true))
            {
                w.Write((byte)Type);
                w.Write(Code);
                w.Write(Command ?? "");
                w.Write(Data ?? "");
            }
            using (BinaryWriter w = new BinaryWriter(Output, Encoding.UTF8, true))
            {
                w.Write((int)body.Length);
                // GetBuffer avoids a copy; only its first Length bytes are valid.
                w.Write(body.GetBuffer(), 0, (int)body.Length);
                w.Flush();
            }
        }

        // Lit une trame complète ; null si le flux est fermé avant son début.
        public static VNWPacket Read(Stream Input)
        {
            byte[] len = ReadExactly(Input, 4, true);
            if (len == null)
                return null;
            // This is the little-endian order BinaryWriter uses; bytes 0C 00 00 00 give 12.
            int size = len[0] | len[1] << 8 | len[2] << 16 | len[3] << 24;
            // 7 is the smallest body: 1 type byte, 4 code bytes and one length byte for each of
            // two empty strings. Negative sizes fail too.
            if (size < 7)
                throw new InvalidDataException("Trame VNW invalide (" + size + " octets)");
            using (BinaryReader r = new BinaryReader(new MemoryStream(ReadExactly(Input, size, false)), Encoding.UTF8))
            {
                // Field order must match Write. Bytes after Data are ignored, and a body too short
                // for its strings throws EndOfStreamException.
                return new VNWPacket { Type = (PacketType)r.ReadByte(), Code = r.ReadInt32(), Command = r.ReadString(), Data = r.ReadString() };
            }
        }

        private static byte[] ReadExactly(Stream Input, int Size, bool EofAllowed)
        {
            MemoryStream data = new MemoryStream();
            byte[] buffer = new byte[Math.Min(Size, 81920)];
            int read = 0;
            // Stream.Read may return fewer bytes than asked, hence the loop. An end of stream
            // before any byte is a clean close only when EofAllowed; otherwise the frame was cut.
            while (read < Size)
            {
                int n = Input.Read(buffer, 0, Math.Min(buffer.Length, Size - read));
                if (n <= 0)
                {
                    if (read == 0 && EofAllowed)
                        return null;
                    throw new EndOfStreamException("Connexion VNW interrompue");
                }
                data.Write(buffer, 0, n);
                read += n;
            }
            return data.ToArray();
        }
    }
}
