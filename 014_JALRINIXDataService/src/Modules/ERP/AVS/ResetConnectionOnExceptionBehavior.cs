/*
 * Unity interception behavior that runs the intercepted call first. If the call returned an
 * exception, it resets the connection on the target when the target is an AVSErpService, then
 * passes the original result back unchanged.
 */
using System;
using System.Collections.Generic;
using Unity.Interception.InterceptionBehaviors;
using Unity.Interception.PolicyInjection.Pipeline;

namespace JALRINIX.DataService.Modules.ERP.AVS
{
	public class ResetConnectionOnExceptionBehavior : IInterceptionBehavior
	{
		public IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
		{
			var result = getNext()(input, getNext);

			if (result.Exception != null)
			{
				// A failure in the reset is discarded, so the caller still gets the original
				// exception through result.
				try
				{
					// Reset the connection.
					(input.Target as AVSErpService)?.ResetConnection();
				}
				catch { }
			}

			return result;
		}

		public IEnumerable<Type> GetRequiredInterfaces()
		{
			var ret = new List<Type>();
			// The proxy generated with this behavior implements IErpService.
			ret.Add(typeof(IErpService));
			return ret;
		}

		public bool WillExecute
		{
			get { return true; }
		}
	}
}
