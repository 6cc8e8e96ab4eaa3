/*
 * Declares asynchronous maintenance operations, namely a release channel change, a table drop,
 * several imports, an export and a data reset, each taking a reload Action, plus
 * SetEventAggregator to hand over an IEventAggregator. ImportParameter bundles the file paths that
 * the import methods receive.
 */
using System;
using System.Threading.Tasks;
using JALRINIX.Common.Model;
using JALRINIX.Common.Services;
using JALRINIX.Common;
using JALRINIX.Client.App_.Events;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.SyncService;
using Prism.Events;
using Unity.Microsoft.Logging;
using Task = System.Threading.Tasks.Task;

namespace JALRINIX.Client.Services
{
    public interface IServiceInteropHelperService
    {
        void SetEventAggregator(IEventAggregator eventAggregator);

        /// <summary>
        /// reload defaults to null here and in DropDBTables, so callers may omit it; the other
        /// operations require it.
        /// </summary>
        Task ChangeReleaseChannel(string channel,
         Action reload = null);

        Task DropDBTables(Action reload = null);


        /// <summary>
        /// importParameter defaults to default(ImportParameter), in which every path field is null.
        /// </summary>
        Task ImportFresh(
          Action reload,

          string description,
          ImportParameter importParameter = default);

        Task ImportAdd(
           Action reload,

           string description,
           ImportParameter importParameter);

        Task ImportAlternativen(
           Action reload,

           string description,
           AktionenAlternativeTyp typ,
           ImportParameter importParameter);

        Task ImportDatendienst(
         Action reload,

         string description,
         ImportParameter importParameter);

        Task ExportFavAlt(
          Action reload,

          string description,
          string type,
          ImportParameter importParameter);

        Task ResetData(
           Action reload);

        /// <summary>
        /// Takes a single path string instead of an ImportParameter.
        /// </summary>
        Task ImportAddDirektlieferanten(
            Action reload,
            string path);

    }

    /// <summary>
    /// A mutable struct with public fields passed by value, so changes a callee makes to its copy
    /// do not reach the caller.
    /// </summary>
    public struct ImportParameter
    {
        public string belegPath;

        public string wareneingangPath;

        public string matchPath;

        public string rueckrufPath;

        public string aktionenPath;

        public string datendienstPath;

        public string wawiDatenPath;

        public string alternativenPath;

        public string favoritenPath;




    }
}
