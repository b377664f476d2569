// Stand-in for the audio player device (a stub, not the device): listens on loopback, keeps the channel
// volumes, checks and loads two WAV files, "plays" them by waiting for their length, answers Wait when
// done, and prints one line a played stimulus. One command line a request (address, then arguments
// separated by tabs), one reply line: "OK" or the error.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Player
{
    public class Player
    {
        private readonly Dictionary<int, double> mVolume = new Dictionary<int, double>();
        private string mszLeft, mszRight;
        private double mdLength = -1;
        private Stopwatch mPlaying;

        public static void Main(string[] args)
        {
            int lPort = args.Length > 0 ? int.Parse(args[0]) : 9310;
            Start(lPort);
            Console.WriteLine("Player stand-in listening on 127.0.0.1:" + lPort);
            Thread.Sleep(Timeout.Infinite);
        }

        public static TcpListener Start(int lPort)
        {
            Player player = new Player();
            TcpListener listener = new TcpListener(IPAddress.Loopback, lPort);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => player.Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream ns = client.GetStream();
                StreamReader reader = new StreamReader(ns);
                StreamWriter writer = new StreamWriter(ns) { AutoFlush = true, NewLine = "\n" };
                string szLine;
                try
                {
                    while ((szLine = reader.ReadLine()) != null)
                    {
                        string szReply;
                        lock (this) szReply = Execute(szLine.Split('\t'));
                        writer.WriteLine(szReply);
                    }
                }
                catch (IOException) { }
            }
        }

        private string Execute(string[] szCmd)
        {
            if (szCmd[0].StartsWith("/DAC/SetVol/") && szCmd.Length == 2)
            {
                mVolume[int.Parse(szCmd[0].Substring(12))] = double.Parse(szCmd[1], CultureInfo.InvariantCulture);
                return "OK";
            }
            switch (szCmd[0])
            {
                case "/DAC/Load":
                    if (szCmd.Length != 3) return "Load needs two files";
                    double dRight = 0;
                    string szError = WavLength(szCmd[1], out double dLeft);
                    if (szError == "") szError = WavLength(szCmd[2], out dRight);
                    if (szError != "") return szError;
                    mszLeft = szCmd[1];
                    mszRight = szCmd[2];
                    mdLength = Math.Max(dLeft, dRight);
                    mPlaying = null;
                    return "OK";
                case "/DAC/Start":
                    if (mdLength < 0) return "Nothing loaded";
                    mPlaying = Stopwatch.StartNew();
                    Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                        "played {0} | {1} | left {2:0.##} dB FS, right {3:0.##} dB FS | {4:0.#} ms",
                        mszLeft, mszRight, Volume(0) - 100, Volume(1) - 100, mdLength));
                    return "OK";
                case "/DAC/Wait":
                    if (mPlaying == null) return "Not playing";
                    int lRest = (int)Math.Ceiling(mdLength - mPlaying.Elapsed.TotalMilliseconds);
                    if (lRest > 0) Thread.Sleep(lRest);
                    mPlaying = null;
                    return "OK";
            }
            return "Unknown command: " + szCmd[0];
        }

        private double Volume(int lChannel) => mVolume.TryGetValue(lChannel, out double d) ? d : 100;

        // length in ms of a PCM WAV file, or the error
        private static string WavLength(string szFile, out double dLength)
        {
            dLength = 0;
            if (!File.Exists(szFile)) return "File not found: " + szFile;
            using (BinaryReader br = new BinaryReader(File.OpenRead(szFile)))
            {
                if (br.BaseStream.Length < 12 || Encoding.ASCII.GetString(br.ReadBytes(4)) != "RIFF") return "Not a WAV file: " + szFile;
                br.ReadInt32();
                if (Encoding.ASCII.GetString(br.ReadBytes(4)) != "WAVE") return "Not a WAV file: " + szFile;
                int lByteRate = 0;
                while (br.BaseStream.Position + 8 <= br.BaseStream.Length)
                {
                    string szChunk = Encoding.ASCII.GetString(br.ReadBytes(4));
                    int lSize = br.ReadInt32();
                    if (szChunk == "fmt ")
                    {
                        br.ReadBytes(8);
                        lByteRate = br.ReadInt32();
                        br.ReadBytes(lSize - 12);
                    }
                    else if (szChunk == "data" && lByteRate > 0)
                    {
                        dLength = 1000.0 * lSize / lByteRate;
                        return "";
                    }
                    else br.ReadBytes(lSize);
                }
            }
            return "Not a WAV file: " + szFile;
        }
    }
}
