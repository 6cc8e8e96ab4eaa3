/*
 * Supplies the table metadata that RueckstandSAPInfoDao hands to its DaoBaseRange base: the table
 * name, the qualifier, the column lists and the reader index of each column in a default select.
 * The constructor derives the joined table and column strings from the qualifier and records the
 * highest joined ordinal. The Add helpers create typed OLE DB parameters with the same types and
 * sizes as the read/write statements. ColumnOrdinals tells ReaderToPoco which reader index holds
 * each column.
 */
using JALRINIX.Common.Model.Poco;
using System;
using System.Linq;
using System.Data.OleDb;
using Obleza.DB.DAO;
using Obleza.DB;
using QUAVABEX.Collections;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    public sealed partial class RueckstandSAPInfoDao : DaoBaseRange<RueckstandSAPInfoPoco, RueckstandSAPInfoDao.ColumnOrdinals>, IRueckstandSAPInfoDao
    {
        #region Constructors

        /// <summary>
        /// Throws ArgumentNullException for a null factory. Instance field initializers run before
        /// this body, so DefaultSelectOrdinals is already set when GetJoinedOrdinals reads it.
        /// </summary>
        public RueckstandSAPInfoDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException("oleDbCmdFactory");
            _tableQualifier = string.Intern("rsapi");
            // Yields "[RueckstandSAPInfo] rsapi", the alias that the qualified Where clauses in
            // the read methods refer to.
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier);
            // Prefixes each bracketed column with the qualifier, so "[Id], [Kopf_Id]" becomes
            // "rsapi.[Id], rsapi.[Kopf_Id]".
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
            GetJoinedOrdinals(true, DefaultSelectOrdinals, out var maxOrdinal);
            // With no joined columns, this equals the default max ordinal, 8.
            _defaultJoinedSelectMaxOrdinal = maxOrdinal;
            this.JoinedSelectReading = null;
        }

        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        #endregion

        #region Table related

        public override string Table => _table;
        const string _table = "[RueckstandSAPInfo]";

        public override string TableQualifier => _tableQualifier;
        readonly string _tableQualifier;

        public override string JoinedSelectTables => _joinedSelectTables;
        readonly string _joinedSelectTables;

        public override string DefaultSelectColumns => _defaultSelectColumns;
        const string _defaultSelectColumns = "[Id], [Kopf_Id], [PosNr], [Code], [Text], [ExternalText1], [ExternalText2], [ExternalText3], [ExternalText4]";

        public override string JoinedSelectColumns => _joinedSelectColumns;
        readonly string _joinedSelectColumns;

        /// <summary>
        /// Each helper adds a parameter under the given name, or the bracketed column name by
        /// default. Types and sizes match the inline parameters in the read/write code; for
        /// example, Code is VarWChar of size 4.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null) => 
            dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);

        internal static OleDbParameter AddKopf_Id(OleDbParameterCollection dbParams, string paramName = null) => 
            dbParams.Add(paramName ?? "[Kopf_Id]", OleDbType.Integer);

        internal static OleDbParameter AddPosNr(OleDbParameterCollection dbParams, string paramName = null) => 
            dbParams.Add(paramName ?? "[PosNr]", OleDbType.Integer);

        internal static OleDbParameter AddCode(OleDbParameterCollection dbParams, string paramName = null) => 
            dbParams.Add(paramName ?? "[Code]", OleDbType.VarWChar, 4);

        internal static OleDbParameter AddText(OleDbParameterCollection dbParams, string paramName = null) => 
            dbParams.Add(paramName ?? "[Text]", OleDbType.VarWChar, 45);

        internal static OleDbParameter AddExternalText1(OleDbParameterCollection dbParams, string paramName = null) => 
            dbParams.Add(paramName ?? "[ExternalText1]", OleDbType.VarWChar, 45);

        internal static OleDbParameter AddExternalText2(OleDbParameterCollection dbParams, string paramName = null) => 
            dbParams.Add(paramName ?? "[ExternalText2]", OleDbType.VarWChar, 45);

        internal static OleDbParameter AddExternalText3(OleDbParameterCollection dbParams, string paramName = null) => 
            dbParams.Add(paramName ?? "[ExternalText3]", OleDbType.VarWChar, 45);

        internal static OleDbParameter AddExternalText4(OleDbParameterCollection dbParams, string paramName = null) => 
            dbParams.Add(paramName ?? "[ExternalText4]", OleDbType.VarWChar, 45);
        #endregion

        # region Ordinals
        /// <summary>
        /// Holds the reader index of each column; null means the column is not in the select and is
        /// skipped when reading.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? Kopf_Id;
            public int? PosNr;
            public int? Code;
            public int? Text;
            public int? ExternalText1;
            public int? ExternalText2;
            public int? ExternalText3;
            public int? ExternalText4;

            /// <summary>
            /// Max and Min over nullable ints ignore nulls and return null when all values are
            /// null, which becomes -1. With the defaults below, MaxOrdinal is 8 and MinOrdinal is
            /// 0.
            /// </summary>
            public int MaxOrdinal => new int?[] { Id, Kopf_Id, PosNr, Code, Text, ExternalText1, ExternalText2, ExternalText3, ExternalText4 }.Max() ?? -1;
            public int MinOrdinal => new int?[] { Id, Kopf_Id, PosNr, Code, Text, ExternalText1, ExternalText2, ExternalText3, ExternalText4 }.Min() ?? -1;
        }

        public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;
        /// <summary>
        /// Indexes 0 to 8 follow the order of _defaultSelectColumns, so changing one without the
        /// other misreads columns.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals { Id = 0, Kopf_Id = 1, PosNr = 2, Code = 3, Text = 4, ExternalText1 = 5, ExternalText2 = 6, ExternalText3 = 7, ExternalText4 = 8 };

        public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;

        public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;
        readonly int _defaultJoinedSelectMaxOrdinal;
        public Action<OleDbDataReader, RueckstandSAPInfoPoco, IntPtr> JoinedSelectReading { get; }

        /// <summary>
        /// Returns null, so ReadAllFromCmd skips joined reading, and maxOrdinal is just the table's
        /// own highest ordinal.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }

        #endregion

        #region Manual Coding Region

        /// <summary>
        /// Number of keys per group that DoFindByKey passes to Batch.
        /// </summary>
        const int _findByKeyBatchSize = 500;

        #endregion
    }
}
