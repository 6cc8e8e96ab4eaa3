namespace JALRINIX.DataService.Modules.Legacy
{
    /// <summary>
    /// Exit codes of the import program (JALRINIX.Import.exe /importdatendienst): it ends with 0
    /// both when it imported the file and when there was nothing to import.
    /// </summary>
    public enum ExitCodeConstants
    {
        Import_Success = 0,
        Import_NichtsGemacht = 0,
    }
}
