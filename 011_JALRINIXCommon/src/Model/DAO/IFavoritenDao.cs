namespace JALRINIX.Common.Model.DAO
{
  public partial interface IFavoritenDao : IDataAccess<JALRINIX.Common.Model.Poco.FavoritenPoco>
  {
    void DeleteAll();
  }
}
