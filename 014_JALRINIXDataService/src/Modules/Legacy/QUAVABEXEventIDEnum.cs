namespace JALRINIX.DataService.Modules.Legacy
{
    /// <summary>
    /// Event ids of the program update upload.
    /// </summary>
    public enum QUAVABEXEventIDEnum
    {
        UploadProgrammupdateBegonnen = 7000,
        UploadProgrammupdateNichtGefunden = 7010,
    }
}
