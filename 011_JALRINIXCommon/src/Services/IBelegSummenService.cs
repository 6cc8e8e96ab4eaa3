/*
 * Looks up BelegSummenPoco collections by the foreign key of a Tageslieferschein, Gutschrift,
 * Rechnung or any IRekoElement. Each lookup also takes an includeRelations flag.
 */
using System.Collections.Generic;
using Obleza.DB;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services
{
    public interface IBelegSummenService {
        ICollection<BelegSummenPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations);
        ICollection<BelegSummenPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations);
        ICollection<BelegSummenPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations);
        ICollection<BelegSummenPoco> FindBYFKeyBeleg(IRekoElement foreignKey, bool includeRelations);
    }
}
