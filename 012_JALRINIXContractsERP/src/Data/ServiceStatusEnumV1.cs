namespace JALRINIX.Contracts.ERP.Data
{
  /// <summary>
  /// Values number from zero in declaration order. The line comments give the retry interval for
  /// each status.
  /// </summary>
  public enum ServiceStatusEnumV1
  {
    LoadingService, //Loading data from ERP, retrying in mid term
    OfflineNoData,  //Loading data from sharefiles, retrying in short term
    Offline,  //Operates offline, retrying in mid term.
    WaitForFullUpdate,  //Operates with incomplete data due to initial update, retrying in short term.
    Online,  //Operates with actual and complete data, retrying in long term.
    // Connection states checked by the ERP clients before each call (JALRINIX.Clients.ERP StatusHolder).
    NotIntialized,
    Intitializing,
    NotConnected,
    Connected,
    Synching,
    RedundandService
  }
}
