/*
 * CRUD over FavoritenPoco. Update and Delete report a bool result, Create returns a FavoritenPoco,
 * and GetDefaultFavoriten supplies a default.
 */
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;

namespace JALRINIX.Common.Services
{
    public interface IFavoritenService
    {
        List<FavoritenPoco> GetFavoriten();

        FavoritenPoco GetDefaultFavoriten();

        bool UpdateFavorit(FavoritenPoco favorit);

        FavoritenPoco CreateFavorit(FavoritenPoco favorit);

        bool DeleteFavorit(FavoritenPoco favorit);
    }
}
