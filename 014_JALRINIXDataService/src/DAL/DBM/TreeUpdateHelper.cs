/*
 * Writes archive tree nodes and supplier configuration rows, and reads back identities and sort
 * positions, using SQL commands from a factory the caller supplies. Each public database operation
 * exists as a static method that takes the factory and as an instance wrapper that passes the
 * stored one. The instance keeps a sort counter that is seeded once, from the current maximum
 * SortIndex, when it is constructed. Archive nodes inserted through the instance without an
 * explicit sort index therefore get consecutive values above everything already stored. Each
 * database method creates its own command, runs one statement and disposes the command and reader
 * before it returns.
 */
#nullable enable
using System;
using System.Linq;
using System.Data.SqlClient;
using JALRINIX.Common.Model;

namespace JALRINIX.DataService.DAL.DBM
{
    internal class TreeUpdateHelper
    {
        /// <summary>
        /// Invoked once per statement, so every query and insert here runs on the connection and
        /// transaction that the returned command carries.
        /// </summary>
        private readonly Func<SqlCommand> _buildSqlCommandInTransaction;
        /// <summary>
        /// Holds the last sort index handed out or read from the table. Only NextSortIndex advances
        /// it, and explicit sort indexes passed to InsertArchiveNode leave it unchanged.
        /// </summary>
        private int _sortIndex;

        public TreeUpdateHelper(Func<SqlCommand> buildSqlCommandInTransaction)
        {
            _buildSqlCommandInTransaction = buildSqlCommandInTransaction ?? throw new ArgumentNullException(nameof(buildSqlCommandInTransaction));
            // Seeding queries the database during construction, so the factory must already yield
            // a usable command. Example: a stored maximum of 7 makes the next generated indexes 8,
            // 9 and 10.
            _sortIndex = FindLastSortIndex();
        }

        /// <summary>
        /// Pre-increment returns the new value, so the first call after seeding from an empty table
        /// yields 1.
        /// </summary>
        int NextSortIndex() => ++_sortIndex;

        public int FindLastSortIndex() => FindLastSortIndex(_buildSqlCommandInTransaction);

        public static int FindLastSortIndex(Func<SqlCommand> buildSqlCommandInTransaction)
        {
            using var cmd = buildSqlCommandInTransaction();
            // COALESCE turns the NULL that MAX gives on an empty table into 0, so GetInt32 reads 0
            // instead of hitting a DBNull.
            cmd.CommandText = $"SELECT COALESCE(MAX(SortIndex), 0) FROM ArchiveNode";

            using var reader = cmd.ExecuteReader();
            if (reader.Read())
                return reader.GetInt32(0);

            return 0;
        }


        public int? FindArchiveNodeIdBySystemGuid(Guid searchGuid) => FindArchiveNodeIdBySystemGuid(_buildSqlCommandInTransaction, searchGuid);

        public static int? FindArchiveNodeIdBySystemGuid(Func<SqlCommand> buildSqlCommandInTransaction, Guid searchGuid)
        {
            using var cmd = buildSqlCommandInTransaction();

            // Returns the Id of the first row read, or null when no node carries that GUID. With
            // several matches, which row comes first is not fixed because the query has no ORDER
            // BY.
            cmd.CommandText = $@"SELECT Id from ArchiveNode where SystemGuid = @SystemGuid";

            cmd.Parameters.AddWithValue("@SystemGuid", searchGuid);

            using (var reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                    return reader.GetInt32(0);
            }

            return null;
        }

        /// <summary>
        /// A null sortIndex draws the next counter value. The forwarding call reorders the last two
        /// arguments because the static overload takes sortIndex before systemGuid.
        /// </summary>
        public int InsertArchiveNode(
            int? parentId,
            string name,
            ArchiveNodeTyp typ,
            ArchiveNodeAktivStatus aktivStatus,
            int? rekoLieferantConfigId = null,
            Guid? systemGuid = null,
            int? sortIndex = null
            ) => InsertArchiveNode(_buildSqlCommandInTransaction, parentId, name, typ, aktivStatus, rekoLieferantConfigId, sortIndex ?? NextSortIndex(), systemGuid);

        public static int InsertArchiveNode(
            Func<SqlCommand> buildSqlCommandInTransaction,
            int? parentId,
            string name,
            ArchiveNodeTyp typ,
            ArchiveNodeAktivStatus aktivStatus,
            int? rekoLieferantConfigId,
            int sortIndex,
            Guid? systemGuid

            )
        {
            using var cmd = buildSqlCommandInTransaction();


            // OUTPUT INSERTED.[Id] returns the new row's identity as a one-row result set, which
            // is why the insert runs through ExecuteReader.
            cmd.CommandText = $@"Insert into [ArchiveNode]([Parent_Id], [Name], [Typ], [AktivStatus], [RekoLieferantConfig_Id], [SortIndex], [SystemGuid]) OUTPUT INSERTED.[Id] Values (@Parent_Id, @Name, @Typ, @AktivStatus, @RekoLieferantConfigId, @SortIndex, @SystemGuid)";


            // Null optional values are bound as DBNull.Value, so the row stores SQL NULL for the
            // parent, the config link and the GUID.
            if (parentId.HasValue)
                cmd.Parameters.AddWithValue("@Parent_Id", parentId);
            else
                cmd.Parameters.AddWithValue("@Parent_Id", DBNull.Value);

            cmd.Parameters.AddWithValue("@Name", name);
            cmd.Parameters.AddWithValue("@Typ", typ);
            cmd.Parameters.AddWithValue("@AktivStatus", aktivStatus);
            if (rekoLieferantConfigId.HasValue)
                cmd.Parameters.AddWithValue("@RekoLieferantConfigId", rekoLieferantConfigId.Value);
            else
                cmd.Parameters.AddWithValue("@RekoLieferantConfigId", DBNull.Value);

            cmd.Parameters.AddWithValue("@SortIndex", sortIndex);

            if (systemGuid.HasValue)
                cmd.Parameters.AddWithValue("@SystemGuid", systemGuid);
            else
                cmd.Parameters.AddWithValue("@SystemGuid", DBNull.Value);

            cmd.CommandType = System.Data.CommandType.Text;

            // The single output row is read, and its first column is returned as the new node Id.
            using var reader = cmd.ExecuteReader();
            reader.Read();
            return reader.GetInt32(0);

        }

        /// <summary>
        /// Inserts through the stored factory only and returns the new identity via OUTPUT
        /// INSERTED.[Id], the same way InsertArchiveNode does.
        /// </summary>
        public int InsertRekoLieferantConfig(string name, string forderungMailAdresse, string ghKennungen, bool offeneLieferungen, RechnungsKontrolleTyp rechnungsKontrolleTyp)
        {
            using var cmd = _buildSqlCommandInTransaction();


            cmd.CommandText = $@"Insert into [RekoLieferantConfig]([Name], [RekoTyp], [GHKennungen], [ForderungMailAdresse], [OffeneLieferungen], [FibuParameter_Id]) OUTPUT INSERTED.[Id] Values (@Name, @RekoTyp, @GHKennungen, @ForderungMailAdresse, @OffeneLieferungen, @FibuParameter_Id)";


            cmd.Parameters.AddWithValue("@Name", name);
            // The control type argument is stored in the RekoTyp column.
            cmd.Parameters.AddWithValue("@RekoTyp", rechnungsKontrolleTyp);
            cmd.Parameters.AddWithValue("@GHKennungen", ghKennungen);
            cmd.Parameters.AddWithValue("@ForderungMailAdresse", forderungMailAdresse);
            cmd.Parameters.AddWithValue("@OffeneLieferungen", offeneLieferungen);
            // FibuParameter_Id is always written as NULL by this method.
            cmd.Parameters.AddWithValue("@FibuParameter_Id", DBNull.Value);

            cmd.CommandType = System.Data.CommandType.Text;

            using var reader = cmd.ExecuteReader();
            reader.Read();
            return reader.GetInt32(0);


        }
    }

}
