using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using QUAVABEX.LoggingMS;
using Unity;
using Unity.Injection;
using Unity.Interception;
using Unity.Interception.ContainerIntegration;
using Unity.Interception.Interceptors.InstanceInterceptors.InterfaceInterception;
using Unity.Lifetime;
using Xunit;

namespace QUAVABEX.Tests
{
    public interface IRechner
    {
        int Addiere(int a, int b);
        void Teile(int a, int b, out int ergebnis);
    }

    public class Rechner : IRechner
    {
        public int Addiere(int a, int b) => a + b;

        public void Teile(int a, int b, out int ergebnis) => ergebnis = a / b;
    }

    public class InterceptionTests
    {
        private class ListLoggerProvider : ILoggerProvider, ILogger
        {
            public readonly List<string> Messages = new List<string>();
            public ILogger CreateLogger(string categoryName) => this;
            public void Dispose() { }
            public IDisposable BeginScope<TState>(TState state) => null;
            public bool IsEnabled(LogLevel logLevel) => true;
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) =>
                Messages.Add(logLevel + ": " + formatter(state, exception));
        }

        [Fact]
        public void LoggingBehaviorRunsAroundInterfaceCallsAsContainerSetupRegistersThem()
        {
            var provider = new ListLoggerProvider();
            IUnityContainer container = new UnityContainer();
            container.AddNewExtension<Interception>();
            container.RegisterInstance<ILoggerFactory>(new LoggerFactory(new[] { provider }));
            // As JALRINIX ContainerSetup.GetInjectionMembers registers the services.
            container.RegisterType(typeof(IRechner), typeof(Rechner), null, new ContainerControlledLifetimeManager(),
                new InjectionMember[] { new Interceptor<InterfaceInterceptor>(), new InterceptionBehavior<LoggingInterfaceCallInterceptionBehavior>() });

            var rechner = container.Resolve<IRechner>();

            Assert.False(rechner is Rechner);
            Assert.Same(rechner, container.Resolve<IRechner>());
            Assert.Equal(5, rechner.Addiere(2, 3));
            Assert.Equal(new[] { "Information: Calling method Addiere", "Debug: Returned from calling method Addiere" }, provider.Messages);

            rechner.Teile(7, 2, out var ergebnis);
            Assert.Equal(3, ergebnis);
            Assert.Throws<DivideByZeroException>(() => rechner.Teile(1, 0, out _));
            Assert.Equal("Debug: Returned from calling method Teile", provider.Messages[provider.Messages.Count - 1]);
        }
    }
}
