namespace QUAVABEX.UI.Base
{
	/// <summary>
	/// Das Modul, zu dem die Views eines Containers gehören.
	/// </summary>
	public interface IModuleService
	{
		string CurrentModule { get; }
	}
}
