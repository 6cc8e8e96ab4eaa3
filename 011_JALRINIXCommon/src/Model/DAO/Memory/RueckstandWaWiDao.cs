/*
 * Serves the in-memory list of RueckstandWaWiPoco entries held by an IMemorySource through the
 * usual data access interfaces. The constructor reads that list once to set the next id, and
 * ReadAll answers from the same list. ReadAll builds a new list from the Copy result of each
 * stored entry, so adding to or removing from the returned list leaves the shared source list
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
/// <summary>
/// Data access object for the RueckstandWaWiPoco table.
/// </summary>
public class RueckstandWaWiDao : IRueckstandWaWiDao, IDataAccess<RueckstandWaWiPoco>, IQueryRangeDataAccess<RueckstandWaWiPoco>, IQueryDataAccess<RueckstandWaWiPoco>, IReadDataAccess<RueckstandWaWiPoco>, IWriteDataAccess<RueckstandWaWiPoco>, IResetData
{
	/// <summary>
	/// In-Memory-Quelle der gecachten POCOs.
	/// </summary>
	private IMemorySource _memorySource;

	/// <summary>
	/// Temporäre Hilfsmittel zur Simulation von Autoincrement-IDs.
	/// </summary>
	private int _currentId;

	public RueckstandWaWiDao(IMemorySource memorySource)
	{
		_memorySource = memorySource;
		// The next id is one above the highest stored Id. For example, stored Ids 3 and 7 give 8,
		// and an empty list leaves the field at 0 for the check below.
		if (_memorySource.RueckstandWaWiPocos.Any())
		{
			_currentId = _memorySource.RueckstandWaWiPocos.Max((RueckstandWaWiPoco m) => m.Id) + 1;
		}
		// Raises the counter to 1 when the list is empty or its highest Id is below 0. For
		// example, a highest Id of -5 gives -4, which becomes 1.
		if (_currentId < 1)
		{
			_currentId = 1;
		}
	}

	public void Delete(RueckstandWaWiPoco poco)
	{
		throw new NotImplementedException();
	}

	public int Delete(IEnumerable<RueckstandWaWiPoco> pocos)
	{
		throw new NotImplementedException();
	}

	public void DeleteAll()
	{
		throw new NotImplementedException();
	}

	public ICollection<RueckstandWaWiPoco> FindByFKeyKopf(RueckstandKopfPoco foreignKey, bool includeRelations)
	{
		throw new NotImplementedException();
	}

	public ICollection<RueckstandWaWiPoco> FindByFKeyZuSession(RueckstandSessionPoco foreignKey, bool includeRelations)
	{
		throw new NotImplementedException();
	}

	public ICollection<RueckstandWaWiPoco> FindByKey(IEnumerable<RueckstandWaWiPoco> primaryKeys, bool includeRelations = true)
	{
		throw new NotImplementedException();
	}

	public RueckstandWaWiPoco FindOneByKey(RueckstandWaWiPoco poco, bool includeRelations = true)
	{
		throw new NotImplementedException();
	}

	public void Insert(RueckstandWaWiPoco poco)
	{
		throw new NotImplementedException();
	}

	public int Insert(IEnumerable<RueckstandWaWiPoco> pocos)
	{
		throw new NotImplementedException();
	}

	public ICollection<RueckstandWaWiPoco> ReadAll(bool includeRelations = true)
	{
		// Each entry goes through Copy before it is collected, so the result is a fresh list
		// rather than the source list itself.
		return _memorySource.RueckstandWaWiPocos.Select((RueckstandWaWiPoco a) => a.Copy<RueckstandWaWiPoco>()).ToList<RueckstandWaWiPoco>();
	}

	public bool Update(RueckstandWaWiPoco poco)
	{
		throw new NotImplementedException();
	}

	public int Update(IEnumerable<RueckstandWaWiPoco> pocos)
	{
		throw new NotImplementedException();
	}
}
}
