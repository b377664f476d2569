/*
 * Keeps one TCP connection to the audio player and sends commands over it one at a time, each
 * awaiting its reply line. Connect must succeed before any command; every command returns "" on
 * success or a message. A timeout, a read error or a closed connection drops the connection, so
 * Connect is needed again after any of them.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace ExpSuite
{
    // speaks to the audio player over TCP: one command line (address, then arguments separated by tabs),
    // one reply line ("OK" or the error)
    internal static class Output
    {
        private static TcpClient mClient;
        private static StreamReader mReader;
        private static StreamWriter mWriter;

        public static string Connect()
        {
            // Any earlier connection is closed first, so a failed Connect leaves no connection.
            Disconnect();
            try
            {
                mClient = new TcpClient(INIOptions.gszPlayerHost, INIOptions.glPlayerPort);
                NetworkStream ns = mClient.GetStream();
                mReader = new StreamReader(ns);
                // AutoFlush sends each command at once; "\n" ends each line.
                mWriter = new StreamWriter(ns) { AutoFlush = true, NewLine = "\n" };
            }
            catch (Exception ex)
            {
                return "Player at " + INIOptions.gszPlayerHost + ":" + Proc.TStr(INIOptions.glPlayerPort) + " not reached: " + ex.Message;
            }
            return "";
        }

        public static void Disconnect()
        {
            // Closing the client also ends its stream; reader and writer are not used again until
            // the next Connect replaces them.
            if (mClient != null) mClient.Close();
            mClient = null;
        }

        public static string Send(string szAddress, double dValue)
        {
            // Address and value go on one line, separated by a tab, with the number formatted by
            // Proc.TStr.
            return Command(szAddress + "\t" + Proc.TStr(dValue), 5000);
        }

        public static string LoadStimulationFile(string szLeft, string szRight)
        {
            return Command("/DAC/Load\t" + szLeft + "\t" + szRight, 5000);
        }

        public static string StartStimulation()
        {
            return Command("/DAC/Start", 5000);
        }

        // the player answers when the playback has ended
        public static string WaitForReady(int lTimeout, int lFlags = 0)
        {
            return Command("/DAC/Wait", lTimeout);
        }

        private static string Command(string szLine, int lTimeout)
        {
            if (mClient == null) return "Player not connected";
            string szReply;
            try
            {
                // A ReceiveTimeout of 0 means waiting without limit, so at least 1 ms is set; a
                // read that runs over throws an IOException, caught below.
                mClient.ReceiveTimeout = Math.Max(lTimeout, 1);
                mWriter.WriteLine(szLine);
                szReply = mReader.ReadLine();
            }
            catch (IOException ex)
            {
                Disconnect();
                return "No answer from the player: " + ex.Message;
            }
            // ReadLine returns null when the player has closed its end.
            if (szReply == null)
            {
                Disconnect();
                return "The player closed the connection";
            }
            // "OK" means success; any other reply is passed on as the error text.
            return szReply == "OK" ? "" : szReply;
        }
    }
}
