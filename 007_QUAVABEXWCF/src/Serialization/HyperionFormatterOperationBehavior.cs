using System;
using System.IO;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using Hyperion;

namespace QUAVABEX.WCF.Serialization
{
    /// <summary>
    /// Ersetzt den Formatter einer Operation auf Client- und Dienstseite durch einen, der Parameter und
    /// Rückgabewerte mit Hyperion binär serialisiert und Base64-kodiert als Nachrichtenrumpf überträgt.
    /// Beide Seiten müssen das Behavior verwenden.
    /// </summary>
    public class HyperionFormatterOperationBehavior : IOperationBehavior
    {
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
            clientOperation.Formatter = new HyperionMessageFormatter(operationDescription);
            clientOperation.SerializeRequest = true;
            clientOperation.DeserializeReply = true;
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            dispatchOperation.Formatter = new HyperionMessageFormatter(operationDescription);
            dispatchOperation.DeserializeRequest = true;
            dispatchOperation.SerializeReply = true;
        }

        public void Validate(OperationDescription operationDescription)
        {
        }
    }

    /// <summary>
    /// Anfrage: die Eingabeparameter als object[]; Antwort: Rückgabewert gefolgt von den
    /// out/ref-Parametern als object[].
    /// </summary>
    internal class HyperionMessageFormatter : IClientMessageFormatter, IDispatchMessageFormatter
    {
        private const string BodyElementName = "Hyperion";
        private const string BodyElementNamespace = "urn:QUAVABEX.WCF.Serialization";

        private static readonly Serializer Serializer =
            new Serializer(new SerializerOptions(versionTolerance: true, preserveObjectReferences: true));

        private readonly string _action;
        private readonly string _replyAction;

        public HyperionMessageFormatter(OperationDescription operationDescription)
        {
            _action = operationDescription.Messages[0].Action;
            _replyAction = operationDescription.Messages.Count > 1 ? operationDescription.Messages[1].Action : null;
        }

        public Message SerializeRequest(MessageVersion messageVersion, object[] parameters)
        {
            return CreateMessage(messageVersion, _action, parameters);
        }

        public object DeserializeReply(Message message, object[] parameters)
        {
            var values = ReadValues(message);
            Array.Copy(values, 1, parameters, 0, Math.Min(parameters.Length, values.Length - 1));
            return values[0];
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            var values = ReadValues(message);
            Array.Copy(values, parameters, Math.Min(parameters.Length, values.Length));
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            var values = new object[parameters.Length + 1];
            values[0] = result;
            Array.Copy(parameters, 0, values, 1, parameters.Length);
            return CreateMessage(messageVersion, _replyAction, values);
        }

        private static Message CreateMessage(MessageVersion messageVersion, string action, object[] values)
        {
            byte[] content;
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(values, stream);
                content = stream.ToArray();
            }

            return Message.CreateMessage(messageVersion, action, new HyperionBodyWriter(content));
        }

        private static object[] ReadValues(Message message)
        {
            byte[] content;
            using (var reader = message.GetReaderAtBodyContents())
            {
                content = reader.ReadElementContentAsBase64();
            }

            using (var stream = new MemoryStream(content))
            {
                return Serializer.Deserialize<object[]>(stream);
            }
        }

        private class HyperionBodyWriter : BodyWriter
        {
            private readonly byte[] _content;

            public HyperionBodyWriter(byte[] content) : base(true)
            {
                _content = content;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(BodyElementName, BodyElementNamespace);
                writer.WriteBase64(_content, 0, _content.Length);
                writer.WriteEndElement();
            }
        }
    }
}
