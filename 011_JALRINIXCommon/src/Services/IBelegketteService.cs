/*
 * Single entry point that builds a BelegketteInfo from a start record or search text. The
 * CancellationToken lets callers cancel the run.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using System.Threading;

namespace JALRINIX.Common.Services
{
    public interface IBelegketteService {
        BelegketteInfo StartBelegkette(bool onlyKeysAsResult, BasePoco startPoco, string searchText, int? changeToTab, CancellationToken ct);
    }
}
