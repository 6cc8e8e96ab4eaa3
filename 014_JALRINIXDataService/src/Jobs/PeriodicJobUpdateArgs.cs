/*
 * Periodic job arguments that add a host name to the force flag.
 */
namespace JALRINIX.DataService.Jobs
{
	public class PeriodicJobUpdateArgs : PeriodicJobArgs
	{
		public PeriodicJobUpdateArgs(bool force, string hostname) : base(force)
		{
			Force = force;
			Hostname = hostname;
		}

		public string Hostname { get; set; }
	}
}
