/*
 * Resolves services for the CommonServiceLocator base class from a Unity container that this
 * instance owns. Dispose disposes that container and clears the field, after which Container,
 * DoGetInstance and DoGetAllInstances throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Unity;

namespace QUAVABEX.UI.Base.Regions
{
    /// <summary>
    /// ServiceLocator implementation that resolves instances from a Unity container
    /// and disposes the container when it is disposed itself.
    /// </summary>
    public class ServiceLocator : ServiceLocatorImplBase, IDisposable
    {
        private IUnityContainer _container;

        public IUnityContainer Container
        {
            get
            {
                if (_container == null)
                {
                    throw new ObjectDisposedException("container");
                }

                return _container;
            }
        }

        public ServiceLocator(IUnityContainer container) {
            _container = container;
        }

        public void Dispose() {
            // The null check makes a second Dispose call do nothing instead of disposing the
            // container twice.
            if (_container != null) {
                _container.Dispose();
                _container = null;
            }
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            if (_container == null)
            {
                throw new ObjectDisposedException("container");
            }

            // Null and empty keys both become null, so they resolve the unnamed registration
            // rather than one named by an empty string.
            var registrationName = string.IsNullOrEmpty(key) ? null : key;

            return _container.Resolve(serviceType, registrationName);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            if (_container == null)
            {
                throw new ObjectDisposedException("container");
            }

            return _container.ResolveAll(serviceType);
        }

    }
}
