/*
 * Listens for SMTP on the loopback address, answering just enough of the protocol for a mail
 * client to hand over a message, and stores each message's text in Messages. A background thread
 * serves one connection at a time until Dispose stops the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TorlaBex.Tests
{
    /// <summary>
    /// A small SMTP server on 127.0.0.1 (the Mail_Port of the tests' config) that keeps each
    /// message it is sent.
    /// </summary>
    sealed class SmtpListener : IDisposable
    {
        readonly TcpListener _listener;
        public readonly List<string> Messages = new List<string>();

        public SmtpListener(int iPort)
        {
            // Start throws a SocketException if the port is already taken. Starting before the
            // thread lets clients connect as soon as the constructor returns.
            _listener = new TcpListener(IPAddress.Loopback, iPort);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = _listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                    using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        // Every verb other than DATA and QUIT gets 250, so greetings, senders and
                        // recipients are all accepted.
                        writer.WriteLine("220 localhost");
                        string strLine;
                        while ((strLine = reader.ReadLine()) != null)
                        {
                            string strVerb = strLine.Split(' ')[0].ToUpper();
                            if (strVerb == "DATA")
                            {
                                writer.WriteLine("354 go on");
                                var message = new StringBuilder();
                                // Message lines, headers included, are kept until the lone '.'
                                // that ends the data, or until the client disconnects.
                                while ((strLine = reader.ReadLine()) != null && strLine != ".")
                                    message.AppendLine(strLine);
                                // Locked because this thread adds to the list while tests read it
                                // from their own thread.
                                lock (Messages) Messages.Add(message.ToString());
                                writer.WriteLine("250 kept");
                            }
                            else if (strVerb == "QUIT")
                            {
                                writer.WriteLine("221 bye");
                                // break closes this connection and goes back to waiting for the
                                // next client.
                                break;
                            }
                            else
                                writer.WriteLine("250 ok");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        public void Dispose()
        {
            // Stopping frees the port for the next test and makes the blocked AcceptTcpClient
            // throw, which ends Serve.
            _listener.Stop();
        }
    }
}
