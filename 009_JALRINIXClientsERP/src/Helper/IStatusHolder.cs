/*
 * Declares the readiness check a service client runs before each remote call.
 */
namespace JALRINIX.Clients.ERP.Helper
{
	internal interface IStatusHolder
	{
		void EnsureConnected();
	}
}
