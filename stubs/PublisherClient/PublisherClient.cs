// Stand-in for the publisher, the desktop program that drives players over TCP, which these
// machines lack. It connects to a player server (sBramero.exe), sends the commands given on its
// command line in order on one connection, in PlayerTCPClient's frames (0x20 0x20, API 33,
// command byte, 2-byte big-endian length of the whole frame, UTF-16LE payload), and prints each
// reply. It holds no logic of the player server.
//
//   PublisherClient.exe HOST PORT COMMAND [ARG] [COMMAND [ARG] ...]
//   commands: login PASSCODE | passcode NEW | reboot | restart_player | restart_show
//             | activate_info | publish | version | update | rs232 TEXT | key | status
//             | display 0|1|2 | deactivate | check_app | activate XML
//             | restore NAME DESCRIPTION (the player's application comes back as a zip, saved here)
//             | hidden FLAG TEXT (show hidden; the raw answer is printed)
//             | agent CMD       (a bare agent request: 0x20 0x20, command, API byte 1, length 6;
//                                the raw answer is printed)
//             | file TYPE PATH   (TYPE 0 config.txt, 1 site_layout.xml, 2 playlist, 3 template,
//                                4 media, 5 update.zip, 6 rs232 device file)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace PublisherClient
{
    static class Program
    {
        const byte H1 = 0x20, H2 = 0x20, API = 33;
        const int ChunkSize = 2048 - 7;

        static readonly Dictionary<string, int> Commands = new Dictionary<string, int>
        {
            { "login", 1 }, { "passcode", 3 }, { "reboot", 4 }, { "restart_player", 5 },
            { "restart_show", 6 }, { "activate_info", 7 }, { "publish", 11 }, { "version", 12 },
            { "update", 13 }, { "rs232", 15 }, { "key", 16 }, { "status", 17 },
            { "display", 18 }, { "deactivate", 19 }, { "check_app", 20 }, { "activate", 8 },
        };
        static readonly HashSet<string> WithArgument = new HashSet<string> { "login", "passcode", "rs232", "display", "activate" };

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: PublisherClient HOST PORT COMMAND [ARG] [COMMAND [ARG] ...]");
                return 2;
            }
            using (TcpClient client = new TcpClient(args[0], int.Parse(args[1])))
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 3000;
                for (int i = 2; i < args.Length; i++)
                {
                    string name = args[i];
                    if (name == "file")
                    {
                        if (!SendFile(stream, int.Parse(args[i + 1]), args[i + 2])) return 1;
                        i += 2;
                        continue;
                    }
                    if (name == "restore")
                    {
                        if (!Restore(stream, args[i + 1], args[i + 2])) return 1;
                        i += 2;
                        continue;
                    }
                    if (name == "agent")
                    {
                        byte command = byte.Parse(args[++i]);
                        Console.WriteLine("> agent " + command);
                        stream.Write(new byte[] { H1, H2, command, 1, 0, 6 }, 0, 6);
                        PrintRaw(Read(stream, 3));
                        continue;
                    }
                    if (name == "hidden")
                    {
                        // The flag byte at index 6, the text from index 8. It goes on to the player,
                        // so the answer, if any, is the agent's no-response frame.
                        byte[] text = Encoding.Unicode.GetBytes(args[i + 2]);
                        byte[] hidden = new byte[2 + text.Length];
                        hidden[0] = byte.Parse(args[i + 1]);
                        text.CopyTo(hidden, 2);
                        i += 2;
                        Console.WriteLine("> hidden");
                        Write(stream, 14, hidden);
                        PrintRaw(Read(stream, 3));
                        continue;
                    }
                    if (!Commands.ContainsKey(name))
                    {
                        Console.WriteLine("unknown command: " + name);
                        return 2;
                    }
                    byte[] payload = new byte[0];
                    if (WithArgument.Contains(name))
                    {
                        string arg = args[++i];
                        // Set display carries its flag as one byte; the others carry text.
                        payload = name == "display" ? new byte[] { byte.Parse(arg) } : Encoding.Unicode.GetBytes(arg);
                    }
                    Console.WriteLine("> " + name);
                    Write(stream, Commands[name], payload);
                    Print(Read(stream));
                }
            }
            return 0;
        }

        // Check file info, then the file in chunks, then an empty last chunk.
        static bool SendFile(NetworkStream stream, int type, string path)
        {
            byte[] content = File.ReadAllBytes(path);
            byte[] name = Encoding.Unicode.GetBytes(Path.GetFileName(path));
            byte[] info = new byte[5 + name.Length];
            info[0] = (byte)type;
            Array.Copy(BitConverter.GetBytes(content.Length), 0, info, 1, 4);
            Array.Copy(name, 0, info, 5, name.Length);
            Console.WriteLine("> file " + type + " " + path + " (" + content.Length + " bytes)");
            Write(stream, 9, info);
            byte[] reply = Read(stream);
            Print(reply);
            if (reply == null || reply[6] != 0 || reply[7] != 0)
            {
                Console.WriteLine("file refused");
                return false;
            }
            for (int offset = 0; offset < content.Length; offset += ChunkSize)
            {
                int count = Math.Min(ChunkSize, content.Length - offset);
                byte[] chunk = new byte[1 + count];
                chunk[0] = 1;
                Array.Copy(content, offset, chunk, 1, count);
                Write(stream, 10, chunk);
                reply = Read(stream);
                if (reply == null || reply[6] != 0)
                {
                    Print(reply);
                    return false;
                }
            }
            Write(stream, 10, new byte[] { 0 });
            reply = Read(stream);
            Print(reply);
            return reply != null && reply[6] == 0;
        }

        // Restore application: the name and the description, each behind its byte length. The
        // player offers the zip (check file info) and sends a chunk each time it is asked, until a
        // chunk with flag 0; then it answers 149.
        static bool Restore(NetworkStream stream, string name, string description)
        {
            byte[] n = Encoding.Unicode.GetBytes(name), d = Encoding.Unicode.GetBytes(description);
            byte[] payload = new byte[2 + n.Length + d.Length];
            payload[0] = (byte)n.Length;
            n.CopyTo(payload, 1);
            payload[1 + n.Length] = (byte)d.Length;
            d.CopyTo(payload, 2 + n.Length);
            Console.WriteLine("> restore " + name);
            Write(stream, 21, payload);
            byte[] offer;
            // The player asks the publisher to wait (65) while it builds the zip.
            do offer = Read(stream); while (offer != null && offer[3] == 65);
            if (offer == null || offer[3] != 9)
            {
                Print(offer);
                return false;
            }
            string file = Path.GetFileName(Encoding.Unicode.GetString(offer, 11, offer.Length - 11));
            Console.WriteLine("< file " + offer[6] + " " + file + " (" + BitConverter.ToInt32(offer, 7) + " bytes)");
            using (FileStream output = File.Create(file))
            {
                Write(stream, 137, new byte[] { 0, 0 });
                byte[] chunk;
                while ((chunk = Read(stream)) != null && chunk[3] == 10 && chunk[6] == 1)
                {
                    output.Write(chunk, 7, chunk.Length - 7);
                    Write(stream, 138, new byte[] { 0, 1 });
                }
                if (chunk == null || chunk[3] != 10)
                {
                    Print(chunk);
                    return false;
                }
                Write(stream, 138, new byte[] { 0, 0 });
                Console.WriteLine("saved " + file + " (" + output.Length + " bytes)");
            }
            byte[] reply = Read(stream);
            Print(reply);
            return reply != null;
        }

        static void Write(NetworkStream stream, int command, byte[] payload)
        {
            int length = 6 + payload.Length;
            byte[] frame = new byte[length];
            frame[0] = H1;
            frame[1] = H2;
            frame[2] = API;
            frame[3] = (byte)command;
            frame[4] = (byte)(length / 256);
            frame[5] = (byte)(length % 256);
            Array.Copy(payload, 0, frame, 6, payload.Length);
            stream.Write(frame, 0, length);
        }

        // One reply frame, or null when none comes within the timeout or the player hangs up. The
        // length stands at index 4 and 5, or at 3 and 4 in the agent's frames (no API byte).
        static byte[] Read(NetworkStream stream, int lengthAt = 4)
        {
            try
            {
                byte[] header = ReadExactly(stream, 6);
                if (header == null) return null;
                int length = header[lengthAt] * 256 + header[lengthAt + 1];
                byte[] frame = new byte[Math.Max(length, 6)];
                Array.Copy(header, frame, 6);
                if (length > 6)
                {
                    byte[] rest = ReadExactly(stream, length - 6);
                    if (rest == null) return null;
                    Array.Copy(rest, 0, frame, 6, rest.Length);
                }
                return frame;
            }
            catch (IOException)
            {
                return null;
            }
        }

        static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n == 0) return null;
                done += n;
            }
            return buffer;
        }

        static void PrintRaw(byte[] frame)
        {
            Console.WriteLine(frame == null ? "< no reply" : "< " + BitConverter.ToString(frame).Replace("-", " "));
        }

        static void Print(byte[] frame)
        {
            if (frame == null)
            {
                Console.WriteLine("< no reply");
                return;
            }
            StringBuilder sb = new StringBuilder("< command " + frame[3] + " length " + frame.Length);
            if (frame.Length > 6 && frame[3] != 143) sb.Append(" result " + frame[6]);
            if (frame[3] == 129 && frame[6] == 0)
            {
                // Login: machine ID, computer name, version, activation key and status, each
                // behind its byte length.
                string[] names = { "machine_id", "computer_name", "version", "activate_key", "status" };
                int at = 7;
                foreach (string field in names)
                {
                    int n = frame[at];
                    sb.Append(" " + field + "=" + Encoding.Unicode.GetString(frame, at + 1, n));
                    at += 1 + n;
                }
            }
            else if (frame[3] == 137 || frame[3] == 138 || frame[3] == 148)
            {
                // File info and file chunk replies, and the application check, carry a second
                // flag byte.
                sb.Append(" flag " + frame[7]);
            }
            else
            {
                // The text starts after the result byte; the RS232 reply has no result byte and
                // the activation info has a second one.
                int start = frame[3] == 143 ? 6 : frame[3] == 135 ? 8 : 7;
                if (frame.Length > start) sb.Append(" text \"" + Encoding.Unicode.GetString(frame, start, frame.Length - start) + "\"");
            }
            Console.WriteLine(sb.ToString());
        }
    }
}
