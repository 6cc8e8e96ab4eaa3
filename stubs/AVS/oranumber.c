/*
 * oranumber: part of the AVS stand-in (stubs/AVS), a PostgreSQL server module.
 * Oracle has one number type, NUMBER, and its ODBC driver hands every number column to the
 * readers as decimal, also a plain literal such as "0 AS GesWert". PostgreSQL types such columns
 * integer. After parsing, this module turns each integer result column of a SELECT that reads an
 * AVS table (schema public) into numeric. Loaded through shared_preload_libraries (stubs/AVS/avs.sh).
 */
#include "postgres.h"
#include "fmgr.h"
#include "catalog/pg_namespace.h"
#include "catalog/pg_type.h"
#include "nodes/nodeFuncs.h"
#include "parser/analyze.h"
#include "parser/parse_coerce.h"
#include "utils/lsyscache.h"

PG_MODULE_MAGIC;

void _PG_init(void);

static post_parse_analyze_hook_type previous_hook = NULL;

static bool
reads_avs_table(Query *query)
{
	ListCell   *lc;

	foreach(lc, query->rtable)
	{
		RangeTblEntry *rte = lfirst_node(RangeTblEntry, lc);

		if (rte->rtekind == RTE_RELATION && get_rel_namespace(rte->relid) == PG_PUBLIC_NAMESPACE)
			return true;
		if (rte->rtekind == RTE_SUBQUERY && reads_avs_table(rte->subquery))
			return true;
	}
	return false;
}

static void
integers_to_numeric(ParseState *pstate, Query *query, JumbleState *jstate)
{
	ListCell   *lc;

	if (previous_hook)
		previous_hook(pstate, query, jstate);
	if (query->commandType != CMD_SELECT || !reads_avs_table(query))
		return;
	foreach(lc, query->targetList)
	{
		TargetEntry *te = lfirst_node(TargetEntry, lc);
		Oid			type = exprType((Node *) te->expr);

		if (!te->resjunk && (type == INT2OID || type == INT4OID || type == INT8OID))
			te->expr = (Expr *) coerce_to_target_type(pstate, (Node *) te->expr, type, NUMERICOID, -1,
													  COERCION_EXPLICIT, COERCE_IMPLICIT_CAST, -1);
	}
}

void
_PG_init(void)
{
	previous_hook = post_parse_analyze_hook;
	post_parse_analyze_hook = integers_to_numeric;
}
