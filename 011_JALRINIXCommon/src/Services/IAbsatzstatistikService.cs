/*
 * Returns the Absatzstatistik list for one given AktionenSessionPoco.
 */
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services {
   public interface IAbsatzstatistikService {
      List<AbsatzstatistikPoco> GetAbsatzstatistikBySession(AktionenSessionPoco session);
   }
}
