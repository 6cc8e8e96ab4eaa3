/*
 * Handles /rueckstandAbsagen by loading one record by the integer key in args[1], forcing the web
 * service settings on, and cancelling the record through the service. It then triggers two sync
 * jobs, push first. Exactly three arguments are required: any other count throws
 * ArgumentException, and a non-numeric key makes int.Parse throw FormatException.
 */
namespace JALRINIX.DataService.Commands;

using System;
using Common.Model.DAO;
using Common.Model.Poco;
using Common.Services;
using Common.Services.Impl;
using Jobs;

[Command(@"/rueckstandAbsagen", cmdParameters: @"<PK des abzusagenden Rueckstands>")]
internal class RueckstandAbsagenCommand : ICommand
{
    private readonly IJobScheduler _hdJobScheduler;
    private readonly IRueckstandSAPDao _rueckstandSAPDao;
    private readonly RueckstandService _rueckstandService;
    private readonly IEinstellungenService _einstellungenService;

    public RueckstandAbsagenCommand(IJobScheduler hdJobScheduler, RueckstandService rueckstandService, IRueckstandSAPDao rueckstandSAPDao, IEinstellungenService einstellungenService)
    {
        _hdJobScheduler = hdJobScheduler;
        _rueckstandSAPDao = rueckstandSAPDao;
        _rueckstandService = rueckstandService;
        _einstellungenService = einstellungenService;
    }

    public bool Execute(string[] args)
    {
        RueckstandSAPPoco found;
        if (args.Length == 3)
        {
            found = _rueckstandSAPDao.FindOneByKey(
                new RueckstandSAPPoco() { Id = int.Parse(args[1]) }, true
            );
        }
        else
        {
            throw new ArgumentException();
        }

        // The settings are overridden before the cancellation, so the cancel call and both syncs
        // run with the web service active and forced.
        var einstellungen = _einstellungenService.GetEinstellungen();
        einstellungen.SapWebserviceActive = true;
        einstellungen.WebserviceForce = true;
        _einstellungenService.Override(einstellungen, false);

        _rueckstandService.RueckstandAbsagen(found);
        // The push sync is triggered before the regular sync, and both run after the cancellation
        // has been applied.
        _hdJobScheduler.SyncRueckstaendePushSAP();
        _hdJobScheduler.SyncRueckstaendeSAP();
        return false;
    }
}
