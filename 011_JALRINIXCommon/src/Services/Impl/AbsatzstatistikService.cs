/*
 * Returns the AbsatzstatistikPoco records linked to one AktionenSessionPoco by passing the session
 * to IAbsatzstatistikDao. The logger and the transaction manager are stored but play no part in
 * that lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Obleza.DB;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services.Impl
{
	public class AbsatzstatistikService : IAbsatzstatistikService
	{
		private readonly ILogger _logger;
		private readonly ITransactionManagerSingleDS _txManager;
		private readonly IAbsatzstatistikDao _absatzstatistikDao;
		public AbsatzstatistikService(ILogger logger, ITransactionManagerSingleDS txManager, IAbsatzstatistikDao absatzstatistikDao)
		{
			_logger = logger;
			_txManager = txManager;
			_absatzstatistikDao = absatzstatistikDao;
		}

		public List<AbsatzstatistikPoco> GetAbsatzstatistikBySession(AktionenSessionPoco session)
		{
			// ToList copies the DAO's sequence into a new list that the caller can modify. The
			// false argument is passed through unchanged.
			return _absatzstatistikDao.FindByFKeyZuAktionenSession(session, false).ToList();
		}
	}
}
