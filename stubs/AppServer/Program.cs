// Stand-in for the application server that KNmPretr calls: it listens on
// net.tcp://<host:port>/KNmPretrWCF and, since .NET has no WCF service host, speaks the net.tcp
// framing itself with WCF's binary encoder. One connection is one session with its own Session.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmPretrBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public static class Program
    {
        private static readonly string NS = typeof(IKNmPretrWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;

        public static void Main(string[] args)
        {
            Start(args[0], args.Length > 1 ? int.Parse(args[1]) : 600, args.Length > 2 ? args[2] : ".");
            Console.WriteLine("Listening on net.tcp://" + args[0] + "/KNmPretrWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on host:port (port 0 takes a free one); stopping the listener that it returns
        /// stops the server.
        /// </summary>
        public static TcpListener Start(string hostPort, int idleSeconds, string programs)
        {
            string[] parts = hostPort.Split(':');
            IPAddress address = Array.Find(Dns.GetHostAddresses(parts[0]), a => a.AddressFamily == AddressFamily.InterNetwork);
            TcpListener listener = new TcpListener(address, int.Parse(parts[1]));
            listener.Start();
            SqliteConnection store = new SqliteConnection("Data Source=:memory:");
            store.Open();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client, new Session(store, programs), idleSeconds)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    store.Dispose();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Serve(TcpClient client, Session session, int idleSeconds)
        {
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            using (client)
            {
                // A session idle past the limit ends in an IOException and is closed.
                client.ReceiveTimeout = idleSeconds * 1000;
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        switch (stream.ReadByte())
                        {
                            case 0x00: // version
                                stream.ReadExactly(new byte[2]);
                                break;
                            case 0x01: // mode
                            case 0x03: // known encoding
                                stream.ReadByte();
                                break;
                            case 0x02: // via
                                stream.ReadExactly(new byte[ReadSize(stream)]);
                                break;
                            case 0x0C: // preamble end
                                stream.WriteByte(0x0B);
                                break;
                            case 0x06: // sized envelope
                                int size = ReadSize(stream);
                                byte[] data = buffers.TakeBuffer(size);
                                stream.ReadExactly(data, 0, size);
                                Message request = encoder.ReadMessage(new ArraySegment<byte>(data, 0, size), buffers);
                                ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(session, request), int.MaxValue, buffers);
                                stream.WriteByte(0x06);
                                WriteSize(stream, reply.Count);
                                stream.Write(reply);
                                buffers.ReturnBuffer(reply.Array);
                                break;
                            case 0x07: // end
                                stream.WriteByte(0x07);
                                return;
                            default:
                                return;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                size |= (b & 0x7F) << shift;
                if (b < 0x80)
                    return size;
            }
        }

        private static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
                stream.WriteByte((byte)(size | 0x80));
            stream.WriteByte((byte)size);
        }

        /// <summary>
        /// Reads the request's in and ref parameters, calls the operation of the same name on the
        /// session and writes its result and out and ref parameters; an exception goes back as a fault.
        /// </summary>
        private static Message Dispatch(Session session, Message request)
        {
            string action = request.Headers.Action;
            Message reply;
            try
            {
                MethodInfo method = typeof(IKNmPretrWCF).GetMethod(action.Substring(action.LastIndexOf('/') + 1));
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                XmlDictionaryReader reader = request.GetReaderAtBodyContents();
                reader.ReadStartElement(method.Name, NS);
                for (int i = 0; i < parameters.Length; i++)
                    if (!parameters[i].IsOut)
                        args[i] = Serializer(parameters[i].ParameterType, parameters[i].Name).ReadObject(reader);
                if (session.User == null && method.Name != "ProgramLogin" && method.Name != "BuscarFechaServidor")
                    throw new FaultException("No session: call ProgramLogin first");
                object result = method.Invoke(session, args);
                reply = Message.CreateMessage(request.Version, action + "Response", new Body(writer =>
                {
                    writer.WriteStartElement(method.Name + "Response", NS);
                    if (method.ReturnType != typeof(void))
                        Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                    for (int i = 0; i < parameters.Length; i++)
                        if (parameters[i].ParameterType.IsByRef)
                            Serializer(parameters[i].ParameterType, parameters[i].Name).WriteObject(writer, args[i]);
                    writer.WriteEndElement();
                }));
            }
            catch (Exception e)
            {
                // Every exception's message goes back as the fault reason, unlike a WCF service
                // host, which by default sends a generic reason for any exception other than
                // FaultException.
                reply = Message.CreateMessage(request.Version, FaultCode.CreateSenderFaultCode(null),
                    (e.InnerException ?? e).Message, NS + "/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        private static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, NS, new[] { typeof(object[]) });
        }

        private class Body(Action<XmlDictionaryWriter> write) : BodyWriter(true)
        {
            protected override void OnWriteBodyContents(XmlDictionaryWriter writer) => write(writer);
        }
    }
}
