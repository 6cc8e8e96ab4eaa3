using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;
using QUAVABEX.WCF.Behaviors;
using QUAVABEX.WCF.Config;
using QUAVABEX.WCF.Serialization;
using Unity;
using Unity.Wcf;
using Xunit;

namespace QUAVABEX.WCF.Tests
{
    [ServiceContract]
    public interface IRechner
    {
        [OperationContract]
        int Addiere(int a, int b);

        [OperationContract]
        [FaultContract(typeof(ArgumentException))]
        int Teile(int a, int b);
    }

    public interface IBasis
    {
        int Wert { get; }
    }

    public class Basis : IBasis
    {
        public int Wert => 100;
    }

    public class Rechner : IRechner
    {
        private readonly IBasis _basis;

        public Rechner(IBasis basis)
        {
            _basis = basis;
        }

        public int Addiere(int a, int b) => _basis.Wert + a + b;

        public int Teile(int a, int b)
        {
            if (b == 0)
                throw new ArgumentOutOfRangeException(nameof(b), "Division durch 0");
            return a / b;
        }
    }

    public class ServiceHostFactoryTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static ServiceHostFactory CreateFactory(int port)
        {
            var container = new UnityContainer();
            container.RegisterType<IBasis, Basis>();
            return new ServiceHostFactory(container, $"net.tcp://localhost:{port}/Test/", $"http://localhost:{port}/Test/",
                "net.pipe://localhost/Test/", new AutoExToFaultServiceBehavior(null));
        }

        [Fact]
        public void TcpHost_ServesServiceBuiltByContainer()
        {
            var port = FreePort();
            var host = CreateFactory(port).StartUnityServiceHost<Rechner, IRechner>("IRechner", DataServiceHostModeEnum.TCP);
            var channelFactory = new ChannelFactory<IRechner>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress($"net.tcp://localhost:{port}/Test/IRechner"));
            try
            {
                var rechner = channelFactory.CreateChannel();
                Assert.Equal(105, rechner.Addiere(2, 3));
                Assert.Equal(4, rechner.Teile(8, 2));
            }
            finally
            {
                channelFactory.Abort();
                host.Close();
            }
        }

        [Fact]
        public void HttpHost_UsesHyperionFormatterLikeTheClients()
        {
            var port = FreePort();
            var host = CreateFactory(port).StartUnityServiceHost<Rechner, IRechner>("IRechner", DataServiceHostModeEnum.HTTP);
            var channelFactory = new ChannelFactory<IRechner>(new BasicHttpBinding(),
                new EndpointAddress($"http://localhost:{port}/Test/IRechner"));
            foreach (var operation in channelFactory.Endpoint.Contract.Operations)
                operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
            try
            {
                Assert.Equal(110, channelFactory.CreateChannel().Addiere(4, 6));
            }
            finally
            {
                channelFactory.Abort();
                host.Close();
            }
        }

        [Fact]
        public void Host_WithOneContractOnTwoHyperionEndpoints_OpensAndServes()
        {
            var port = FreePort();
            var container = new UnityContainer();
            container.RegisterType<IBasis, Basis>();
            var host = new UnityServiceHost(container, typeof(Rechner), new Uri($"http://localhost:{port}/Test/"));
            host.Description.Behaviors.Add(new AutoExToFaultServiceBehavior(null));
            foreach (var address in new[] { "Eins", "Zwei" })
                host.AddServiceEndpoint(typeof(IRechner), new BasicHttpBinding(), address).EndpointBehaviors.Add(new HyperionFormatterEndpointBehavior());
            var channelFactory = new ChannelFactory<IRechner>(new BasicHttpBinding(),
                new EndpointAddress($"http://localhost:{port}/Test/Zwei"));
            foreach (var operation in channelFactory.Endpoint.Contract.Operations)
                operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
            try
            {
                host.Open();
                Assert.Equal(110, channelFactory.CreateChannel().Addiere(4, 6));
            }
            finally
            {
                channelFactory.Abort();
                host.Abort();
            }
        }
    
        private class ThrowingInvoker : IOperationInvoker
        {
            public Exception ToThrow;
            public bool IsSynchronous => true;
            public object[] AllocateInputs() => new object[0];
            public object Invoke(object instance, object[] inputs, out object[] outputs) => throw ToThrow;
            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) => throw new NotSupportedException();
            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) => throw new NotSupportedException();
        }

        [Fact]
        public void AutoExToFaultInvoker_UsesMostSpecificDeclaredFaultAndPassesOthersOn()
        {
            var inner = new ThrowingInvoker();
            var invoker = new AutoExToFaultOpInvoker("Teile", inner, new[] { typeof(Exception), typeof(ArgumentException) }, null);
            var onlyArgument = new AutoExToFaultOpInvoker("Teile", inner, new[] { typeof(ArgumentException) }, null);

            inner.ToThrow = new ArgumentOutOfRangeException("b");
            Assert.Throws<FaultException<ArgumentException>>(() => invoker.Invoke(null, new object[0], out _));
            inner.ToThrow = new InvalidOperationException();
            Assert.Throws<FaultException<Exception>>(() => invoker.Invoke(null, new object[0], out _));
            Assert.Throws<InvalidOperationException>(() => onlyArgument.Invoke(null, new object[0], out _));
        }
    }
}
