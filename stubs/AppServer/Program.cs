// Stand-in for the application server, which is a whole business server and is not rebuilt here:
// it serves the contract IKNmDchgcWCF over net.tcp (.NET Message Framing, duplex session, binary
// session encoding, no security) on the loopback address, backed by one SQLite file.
// Usage: AppServer PORT DATABASE_FILE
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.Xml;
using AppServer;
using KNmDchgcBD.ServiceReference;

const string ns = "http://kactus";
Type[] known = { typeof(object[]) };
var operations = typeof(IKNmDchgcWCF).GetMethods().ToDictionary(m => ns + "/IKNmDchgcWCF/" + m.Name);
string database = args[1];
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
while (true)
{
    TcpClient client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)).Start();
}

void Serve(TcpClient client)
{
    using var stream = client.GetStream();
    using var session = new KNmDchgcSession(database);
    MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
    BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
    try
    {
        while (true)
        {
            switch (stream.ReadByte())
            {
                case 0x00: stream.ReadExactly(new byte[2]); break;  // version
                case 0x01: case 0x03: stream.ReadByte(); break;     // mode, known encoding
                case 0x02: stream.ReadExactly(new byte[ReadSize(stream)]); break;  // via
                case 0x0C: stream.WriteByte(0x0B); break;           // preamble end -> ack
                case 0x06:
                    byte[] bytes = new byte[ReadSize(stream)];
                    stream.ReadExactly(bytes);
                    Message request = encoder.ReadMessage(new ArraySegment<byte>(bytes), buffers, encoder.ContentType);
                    ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(session, request), int.MaxValue, buffers);
                    stream.WriteByte(0x06);
                    WriteSize(stream, reply.Count);
                    stream.Write(reply.Array, reply.Offset, reply.Count);
                    break;
                case 0x07: stream.WriteByte(0x07); return;          // end
                default: return;
            }
        }
    }
    catch (IOException) { }
    finally { client.Close(); }
}

Message Dispatch(KNmDchgcSession session, Message request)
{
    MethodInfo operation = operations[request.Headers.Action];
    ParameterInfo[] parameters = operation.GetParameters();
    object[] values = new object[parameters.Length];
    XmlDictionaryReader body = request.GetReaderAtBodyContents();
    body.ReadStartElement(operation.Name, ns);
    for (int i = 0; i < parameters.Length; i++)
        if (!parameters[i].IsOut)
            values[i] = Serializer(parameters[i].ParameterType, parameters[i].Name).ReadObject(body);
    Message reply;
    try
    {
        object result = operation.Invoke(session, values);
        var attribute = operation.GetCustomAttribute<System.ServiceModel.OperationContractAttribute>();
        reply = Message.CreateMessage(request.Version, attribute.ReplyAction, new Body(writer =>
        {
            writer.WriteStartElement(operation.Name + "Response", ns);
            if (operation.ReturnType != typeof(void))
                Serializer(operation.ReturnType, operation.Name + "Result").WriteObject(writer, result);
            for (int i = 0; i < parameters.Length; i++)
                if (parameters[i].ParameterType.IsByRef)
                    Serializer(parameters[i].ParameterType, parameters[i].Name).WriteObject(writer, values[i]);
            writer.WriteEndElement();
        }));
    }
    catch (TargetInvocationException exc)
    {
        reply = Message.CreateMessage(request.Version, new System.ServiceModel.FaultCode("Receiver"), exc.InnerException.Message,
            "http://www.w3.org/2005/08/addressing/soap/fault");
    }
    reply.Headers.RelatesTo = request.Headers.MessageId;
    return reply;
}

DataContractSerializer Serializer(Type type, string name) =>
    new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, ns, known);

static int ReadSize(Stream stream)
{
    int size = 0, shift = 0, b;
    do
    {
        b = stream.ReadByte();
        if (b < 0) throw new IOException("connection closed");
        size |= (b & 0x7F) << shift;
        shift += 7;
    } while ((b & 0x80) != 0);
    return size;
}

static void WriteSize(Stream stream, int size)
{
    for (; size >= 0x80; size >>= 7)
        stream.WriteByte((byte)(size | 0x80));
    stream.WriteByte((byte)size);
}

class Body(Action<XmlDictionaryWriter> write) : BodyWriter(true)
{
    protected override void OnWriteBodyContents(XmlDictionaryWriter writer) => write(writer);
}
