// Stand-in for the pipe server to worker processes (fmIPC.PipeServer): a named pipe that answers line requests and broadcasts messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Xml;

namespace fmIPC.PipeServer {
    /// <summary>Serves a named pipe: each line a client writes is a request (XML when it starts with '&lt;'), answered by one line.</summary>
    public class PipeManager : IDisposable {
        public delegate string HandleServerStringRequestDelegate(string request);
        public delegate string HandleServerXMLRequestDelegate(XmlNode request);
        public event HandleServerStringRequestDelegate HandleServerStringRequest;
        public event HandleServerXMLRequestDelegate HandleServerXMLRequest;

        private readonly string mPipeName;
        private readonly List<StreamWriter> mClients = new List<StreamWriter>();
        private volatile bool mRunning;
        private NamedPipeServerStream mWaiting;

        public PipeManager(string pipeName) {
            mPipeName = pipeName;
        }

        /// <summary>Starts accepting clients on a background thread.</summary>
        public void Initialize() {
            if (mRunning)
                return;
            mRunning = true;
            new Thread(Listen) { IsBackground = true, Name = mPipeName }.Start();
        }

        /// <summary>Writes the message as one line to every connected client.</summary>
        public void SendBroadcastMessage(string message) {
            string line = (message ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
            lock (mClients) {
                foreach (StreamWriter client in mClients.ToArray()) {
                    try {
                        lock (client)
                            client.WriteLine(line);
                    } catch (Exception) {
                        mClients.Remove(client);
                    }
                }
            }
        }

        public void Dispose() {
            mRunning = false;
            mWaiting?.Dispose();
            lock (mClients) {
                foreach (StreamWriter client in mClients)
                    client.Dispose();
                mClients.Clear();
            }
        }

        private void Listen() {
            while (mRunning) {
                NamedPipeServerStream pipe;
                try {
                    pipe = new NamedPipeServerStream(mPipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    mWaiting = pipe;
                    pipe.WaitForConnectionAsync().Wait(); // Dispose ends the wait
                } catch (Exception) {
                    return; // disposed, or the pipe can't be created
                }
                new Thread(() => Serve(pipe)) { IsBackground = true }.Start();
            }
        }

        private void Serve(NamedPipeServerStream pipe) {
            var reader = new StreamReader(pipe);
            var writer = new StreamWriter(pipe) { AutoFlush = true };
            lock (mClients)
                mClients.Add(writer);
            try {
                string line;
                while (mRunning && (line = reader.ReadLine()) != null) {
                    string answer = Answer(line);
                    lock (writer)
                        writer.WriteLine(answer);
                }
            } catch (Exception) {
                // client gone or server disposed
            } finally {
                lock (mClients)
                    mClients.Remove(writer);
                pipe.Dispose();
            }
        }

        private string Answer(string request) {
            if (!request.TrimStart().StartsWith("<"))
                return HandleServerStringRequest?.Invoke(request) ?? "0";
            var doc = new XmlDocument { XmlResolver = null };
            try {
                doc.LoadXml(request);
            } catch (XmlException) {
                return "0";
            }
            return HandleServerXMLRequest?.Invoke(doc.DocumentElement) ?? "0";
        }
    }
}
