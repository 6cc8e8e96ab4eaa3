using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    public sealed partial class AlphascheinPositionDao : DaoBaseRange<AlphascheinPositionPoco, AlphascheinPositionDao.ColumnOrdinals>, IAlphascheinPositionDao
    {
        /// <summary>
        /// Bracketed table name. UpdateFreigabe puts it straight into its SQL, and the constructor
        /// builds the joined FROM clause from it as "[AlphascheinPosition] ap".
        /// </summary>
        private const string _table = "[AlphascheinPosition]";
        private readonly string _tableQualifier;
        private readonly string _joinedSelectTables;
        /// <summary>
        /// Column order here is a contract. Position n in this list must equal the ordinal n in
        /// _defaultSelectColumnsOrdinals, or ReaderToPoco reads values into the wrong properties.
        /// The constructor and the Extras queries prefix every "[" with a qualifier, so no other
        /// "[" may appear in this string.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [Kopf_Id], [PosNrSAP], [PosNr], [PZN], [Bezeichnung], [BestellDatum], [BestellNummer], [NettoPreis], [NettoWert], [MWSt], [UStInland], [UStAusland], [AVP], [AVPAusland], [ImportService], [Menge], [MengeApi], [MengeEffektivApi], [Typ], [Kiste], [Charge], [Code], [IstManuelleEvidenzPosition], [FreigegebenDurch_Id], [FreigegebenAm], [FreigabeBemerkung], [IstBeigabe], [IstDifferenz], [IstErwarteteAlphaPos], [Rabatt], [ExcludeFromMatching], [IstDifferenzBuchungsdaten]";
        private readonly string _joinedSelectColumns;
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Keys handed to DoFindByKey are grouped into chunks of this many before lookup.
        /// </summary>
        private const int _findByKeyBatchSize = 500;
        /// <summary>
        /// Every command comes from this factory, which the caller supplies in the constructor.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        /// <summary>
        /// Get table name
        /// </summary>
        public override string Table { get { return _table; } }
        /// <summary>
        /// Get table qualifier
        /// </summary>
        public override string TableQualifier { get { return _tableQualifier; } }
        /// <summary>
        /// Get Joined Select Tables
        /// </summary>
        public override string JoinedSelectTables { get { return _joinedSelectTables; } }
        /// <summary>
        /// Get Default Select Columns
        /// </summary>
        public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
        /// <summary>
        /// Get Joined Select Columns
        /// </summary>
        public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            // Each Add* helper declares the same OleDbType and size that Insert and Update use for
            // this column. Keep the two in step when a column type changes.
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddKopf_Id(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[Kopf_Id]", OleDbType.Integer);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddPosNrSAP(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[PosNrSAP]", OleDbType.Integer);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddPosNr(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[PosNr]", OleDbType.Integer);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddPZN(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[PZN]", OleDbType.Integer);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddBezeichnung(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            // Size 255 is the declared length of the parameter. It must match the length Insert
            // and Update declare for [Bezeichnung].
            return dbParams.Add(paramName ?? "[Bezeichnung]", OleDbType.VarWChar, 255);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddBestellDatum(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[BestellDatum]", OleDbType.Date);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddBestellNummer(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[BestellNummer]", OleDbType.VarWChar, 50);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddNettoPreis(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            // Decimal columns use Precision 15 and Scale 2, as in the Insert and Update
            // statements, e.g. a value like 1234567890123.45. The unnamed trailing brace on the
            // next line only closes this method.
            return dbParams.Add(new OleDbParameter(paramName ?? "[NettoPreis]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
            }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddNettoWert(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[NettoWert]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
            }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddMWSt(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            // MWSt is stored as the integer value of MWStEnum, so this is Integer, not Decimal.
            return dbParams.Add(paramName ?? "[MWSt]", OleDbType.Integer);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddUStInland(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[UStInland]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
            }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddUStAusland(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[UStAusland]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
            }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddAVP(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[AVP]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
            }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddAVPAusland(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[AVPAusland]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
            }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddImportService(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[ImportService]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
            }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddMenge(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[Menge]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
            }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddMengeApi(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[MengeApi]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
            }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddMengeEffektivApi(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[MengeEffektivApi]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
            }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddTyp(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[Typ]", OleDbType.VarWChar, 10);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddKiste(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[Kiste]", OleDbType.VarWChar, 100);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddCharge(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[Charge]", OleDbType.VarWChar, 100);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddCode(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[Code]", OleDbType.VarWChar, 20);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddIstManuelleEvidenzPosition(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            // Boolean parameters pair with the flag columns that ReaderToPoco reads with
            // GetFieldValue<bool>.
            return dbParams.Add(paramName ?? "[IstManuelleEvidenzPosition]", OleDbType.Boolean);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddFreigegebenDurch_Id(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            // Foreign key to the user who released the item. Insert and Update send DBNull when
            // FreigegebenDurch is null.
            return dbParams.Add(paramName ?? "[FreigegebenDurch_Id]", OleDbType.Integer);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddFreigegebenAm(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[FreigegebenAm]", OleDbType.Date);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddFreigabeBemerkung(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            // 1000 is the largest string length declared for this table. It must match the length
            // used in Insert and Update.
            return dbParams.Add(paramName ?? "[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddIstBeigabe(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[IstBeigabe]", OleDbType.Boolean);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddIstDifferenz(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[IstDifferenz]", OleDbType.Boolean);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddIstErwarteteAlphaPos(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[IstErwarteteAlphaPos]", OleDbType.Boolean);
        }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddRabatt(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[Rabatt]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
            }

        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddExcludeFromMatching(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[ExcludeFromMatching]", OleDbType.Boolean);
        }
        /// <summary>
        /// Helper method to add out-parameters with an appropriate type to a given OleDbParameterCollection and return the added OleDbParameter.
        /// </summary>
        /// <param name="dbParams">OleDbParameterCollection to add a parameter to.</param>
        /// <param name="paramName">Optional parameter name. If ommitted the name of the database column the function is generated for will be used.</param>
        /// <returns>OleDbParameter with appropriate type.</returns>
#pragma warning disable IDE1006 // Namensstile
        internal static OleDbParameter AddIstDifferenzBuchungsdaten(OleDbParameterCollection dbParams, string paramName = null)
#pragma warning restore IDE1006 // Namensstile
        {
            return dbParams.Add(paramName ?? "[IstDifferenzBuchungsdaten]", OleDbType.Boolean);
        }

        /// <summary>
        /// Structure to store ordinal references to reader-columns.
        /// </summary>
        public struct ColumnOrdinals
        {
            /// <summary>
            /// Id - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? Id;
            /// <summary>
            /// Kopf_Id - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? Kopf_Id;
            /// <summary>
            /// PosNrSAP - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? PosNrSAP;
            /// <summary>
            /// PosNr - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? PosNr;
            /// <summary>
            /// PZN - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? PZN;
            /// <summary>
            /// Bezeichnung - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? Bezeichnung;
            /// <summary>
            /// BestellDatum - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? BestellDatum;
            /// <summary>
            /// BestellNummer - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? BestellNummer;
            /// <summary>
            /// NettoPreis - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? NettoPreis;
            /// <summary>
            /// NettoWert - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? NettoWert;
            /// <summary>
            /// MWSt - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? MWSt;
            /// <summary>
            /// UStInland - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? UStInland;
            /// <summary>
            /// UStAusland - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? UStAusland;
            /// <summary>
            /// AVP - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? AVP;
            /// <summary>
            /// AVPAusland - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? AVPAusland;
            /// <summary>
            /// ImportService - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? ImportService;
            /// <summary>
            /// Menge - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? Menge;
            /// <summary>
            /// MengeApi - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? MengeApi;
            /// <summary>
            /// MengeEffektivApi - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? MengeEffektivApi;
            /// <summary>
            /// Typ - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? Typ;
            /// <summary>
            /// Kiste - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? Kiste;
            /// <summary>
            /// Charge - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? Charge;
            /// <summary>
            /// Code - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? Code;
            /// <summary>
            /// IstManuelleEvidenzPosition - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? IstManuelleEvidenzPosition;
            /// <summary>
            /// FreigegebenDurch_Id - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? FreigegebenDurch_Id;
            /// <summary>
            /// FreigegebenAm - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? FreigegebenAm;
            /// <summary>
            /// FreigabeBemerkung - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? FreigabeBemerkung;
            /// <summary>
            /// IstBeigabe - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? IstBeigabe;
            /// <summary>
            /// IstDifferenz - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? IstDifferenz;
            /// <summary>
            /// IstErwarteteAlphaPos - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? IstErwarteteAlphaPos;
            /// <summary>
            /// Rabatt - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? Rabatt;
            /// <summary>
            /// ExcludeFromMatching - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? ExcludeFromMatching;
            /// <summary>
            /// IstDifferenzBuchungsdaten - In case that the default select is used, the Get-methods can be used to determine if the Ordinals structure is referencing a non existing column
            /// </summary>
            public int? IstDifferenzBuchungsdaten;


            /// <summary>
            /// -1 in case there is no column with an ordinal
            /// </summary>
            public int MaxOrdinal
            {
                get
                {
                    // Nullable Max skips null entries, so only columns that are actually selected
                    // count. With the default ordinals it yields 32. When every entry is null, Max
                    // returns null and the result falls back to -1.
                    return new int?[] {Id, Kopf_Id, PosNrSAP, PosNr, PZN, Bezeichnung, BestellDatum, BestellNummer, NettoPreis, NettoWert, MWSt, UStInland, UStAusland, AVP, AVPAusland, ImportService, Menge, MengeApi, MengeEffektivApi, Typ, Kiste, Charge, Code, IstManuelleEvidenzPosition, FreigegebenDurch_Id, FreigegebenAm, FreigabeBemerkung, IstBeigabe, IstDifferenz, IstErwarteteAlphaPos, Rabatt, ExcludeFromMatching, IstDifferenzBuchungsdaten}.Max() ?? -1;
                }
            }

            /// <summary>
            /// -1 in case there is no column with an ordinal
            /// </summary>
            public int MinOrdinal
            {
                get
                {
                    // Same null handling as MaxOrdinal. With the default ordinals it yields 0, and
                    // with nothing selected it yields -1.
                    return new int?[] {Id, Kopf_Id, PosNrSAP, PosNr, PZN, Bezeichnung, BestellDatum, BestellNummer, NettoPreis, NettoWert, MWSt, UStInland, UStAusland, AVP, AVPAusland, ImportService, Menge, MengeApi, MengeEffektivApi, Typ, Kiste, Charge, Code, IstManuelleEvidenzPosition, FreigegebenDurch_Id, FreigegebenAm, FreigabeBemerkung, IstBeigabe, IstDifferenz, IstErwarteteAlphaPos, Rabatt, ExcludeFromMatching, IstDifferenzBuchungsdaten}.Min() ?? -1;
                }
            }

        }


        /// <summary>
        /// Default column ordinals (initialized with default select)
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals 
        {
            Id = 0,
            Kopf_Id = 1,
            PosNrSAP = 2,
            PosNr = 3,
            PZN = 4,
            Bezeichnung = 5,
            BestellDatum = 6,
            BestellNummer = 7,
            NettoPreis = 8,
            NettoWert = 9,
            MWSt = 10,
            UStInland = 11,
            UStAusland = 12,
            AVP = 13,
            AVPAusland = 14,
            ImportService = 15,
            Menge = 16,
            MengeApi = 17,
            MengeEffektivApi = 18,
            Typ = 19,
            Kiste = 20,
            Charge = 21,
            Code = 22,
            IstManuelleEvidenzPosition = 23,
            FreigegebenDurch_Id = 24,
            FreigegebenAm = 25,
            FreigabeBemerkung = 26,
            IstBeigabe = 27,
            IstDifferenz = 28,
            IstErwarteteAlphaPos = 29,
            Rabatt = 30,
            ExcludeFromMatching = 31,
            IstDifferenzBuchungsdaten = 32,
        };

        /// <summary>
        /// Use this constructor to create an instance of AlphascheinPositionDao
        /// </summary>
        /// <param name="oleDbCmdFactory">OleDbCommand factory</param>
        public AlphascheinPositionDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            // The factory is stored before anything else, because every query method creates its
            // commands through it.
            _cmdFactory = oleDbCmdFactory;
            // The qualifier "ap" is the alias the Extras queries also write by hand. Changing it
            // here does not change those queries.
            _tableQualifier = string.Intern("ap");
            // Yields "[AlphascheinPosition] ap", the FROM part used when relations are included.
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier);
            // Every "[" gets the qualifier in front, so "[Id], [Kopf_Id]" becomes "ap.[Id],
            // ap.[Kopf_Id]". The column order, and with it the ordinals, stays unchanged.
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
            //Initialize Joined Ordinals        
            GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);
            // JoinedSelectReading is getter-only, so it can only be set here. ReadAllFromCmd never
            // calls it, because GetJoinedOrdinals always returns null.
            JoinedSelectReading = null;
        }
        /// <summary>
        /// Always returns null, so no joined-relation columns are ever read. maxOrdinal is just the
        /// highest ordinal of the passed set: 32 for the default select, -1 for an empty one.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }

        /// <summary>
        /// See DaoBase
        /// </summary>
        public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
        /// <summary>
        /// See DaoBase
        /// </summary>
        public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
        /// <summary>
        /// See DaoBase
        /// </summary>
        public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }

        /// <summary>
        /// Reads the columns of joined relations into a poco
        /// </summary>
        public Action<OleDbDataReader, AlphascheinPositionPoco, IntPtr> JoinedSelectReading { get; }

        /// <summary>
        /// Reads every row of the table with no filter. The size of the result grows with the whole
        /// table.
        /// </summary>
        protected override ICollection<AlphascheinPositionPoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand
            (
                "Select " + SelectColumns(includeRelations) + 
                " From " + SelectTables(includeRelations)
                ))
            {
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }

        /// <summary>
        /// Find one object by its key in the database.
        /// </summary>
        public override AlphascheinPositionPoco FindOneByKey(AlphascheinPositionPoco poco, bool includeRelations = true)
        {
            // Only the Id of the passed poco is used. All other properties are ignored.
            using (var cmd = _cmdFactory.CreateOleDbCommand
            (
                "Select " + SelectColumns(includeRelations) +
                " From " + SelectTables(includeRelations) + 
                "\r\n Where " + TableQualifier + ".[Id]=?"
            ))
            {
                // OLE DB binds "?" markers by position, not by name. The name "[Id]" is only a
                // label and the order of Add calls is what counts.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                // SingleOrDefault returns null when the Id is absent and throws if more than one
                // row matched.
                return ReadAllFromCmd(cmd, includeRelations, null).SingleOrDefault();
            }
        }

        /// <summary>
        /// See DaoBase
        /// </summary>
        protected override ICollection<AlphascheinPositionPoco> DoFindByKey(IEnumerable<AlphascheinPositionPoco> primaryKeys, bool includeRelations)
        {
            // Each key runs its own FindOneByKey query, so n keys cost n round trips. The batch
            // grouping changes neither the count nor the order of the queries.
            var result = new List<AlphascheinPositionPoco>();
            foreach (var pocoKeysBatch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var key in pocoKeysBatch)
                {
                    // An Id without a row adds a null entry. The result therefore has one element
                    // per key, in key order, and may contain nulls.
                    result.Add(FindOneByKey(key, includeRelations));
                }
            }
            return result;
        }


        public ICollection<AlphascheinPositionPoco> FindByFKeyKopf(AlphascheinPoco foreignKey, bool includeRelations)
        {
            // The poco only carries the foreign key into the parameter below. It is never saved.
            var poco= new AlphascheinPositionPoco() {Kopf = foreignKey};
            using (var cmd = _cmdFactory.CreateOleDbCommand
            (
                "Select " + SelectColumns(includeRelations) +
                " From " + SelectTables(includeRelations) +
                "\r\n Where " + TableQualifier + ".[Kopf_Id]=?"
            ))
            {
                // With a null header or a null header Id, the parameter is DBNull. A plain "=?"
                // against NULL matches no rows under standard SQL null comparison, so the result
                // is then empty.
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = poco.Kopf?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }

        public ICollection<AlphascheinPositionPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations)
        {
            // Same pattern as FindByFKeyKopf. The temporary poco only supplies the user key.
            var poco= new AlphascheinPositionPoco() {FreigegebenDurch = foreignKey};
            using (var cmd = _cmdFactory.CreateOleDbCommand
            (
                "Select " + SelectColumns(includeRelations) +
                " From " + SelectTables(includeRelations) +
                "\r\n Where " + TableQualifier + ".[FreigegebenDurch_Id]=?"
            ))
            {
                // A null user sends DBNull, and "=NULL" matches nothing. This method therefore
                // cannot find unreleased items, whose FreigegebenDurch_Id is NULL.
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }

        /// <summary>
        /// Runs the command and maps every row. Rows are mapped only while the reader is open, and
        /// post-processing runs after it is closed.
        /// </summary>
        protected override List<AlphascheinPositionPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, AlphascheinPositionPoco, int> readCustomColumns = null)
        {
            var readAllResult = new List<AlphascheinPositionPoco>();
            using (var rdr = cmd.ExecuteReader())
            {
                // maxOrdinal is the last ordinal the mapping consumes. Extra custom columns
                // appended to the SELECT start at maxOrdinal + 1, e.g. ordinal 33 after the 33
                // default columns.
                IntPtr? joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out var maxOrdinal);
                while (rdr.Read())
                {
                    var poco = ReaderToPoco(rdr, includeRelations, ordinals);
                    // A row that maps to null is skipped, so the result can hold fewer items than
                    // the reader returned rows.
                    if (poco == null) continue;
                    if (includeRelations)
                    {
                        // joinedOrdinals is always null here, so this branch never runs and
                        // relation objects stay key-only.
                        if (joinedOrdinals != null)
                        {
                            JoinedSelectReading(rdr, poco, (IntPtr)joinedOrdinals);
                        }
                    }
                    if (readCustomColumns != null)
                    {
                        // The callback receives the last used ordinal so it can read its own
                        // columns after it without overlapping the default ones.
                        readCustomColumns(rdr, poco, maxOrdinal);
                    }
                    readAllResult.Add(poco);
                }
            }
            // The list passes through unchanged, because ReadAllFromCmdPostProcessRelations
            // returns its input.
            readAllResult = ReadAllFromCmdPostProcessRelations(readAllResult, includeRelations);
            return readAllResult;
        }

        /// <summary>
        /// Read one instance from an OleDbDataReader by position
        /// </summary>
        protected override AlphascheinPositionPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            // Both relations start as key-only placeholders holding just an Id. When their FK
            // column is not selected they stay placeholders with a default Id.
            var result = new AlphascheinPositionPoco();
            result.Kopf = new AlphascheinPoco() {IsKeyOnly=true};
            result.FreigegebenDurch = new UserPoco() {IsKeyOnly=true};
            if (ordinals.Id != null)
            {
                // GetFieldValue throws on DBNull. Every column read this way (Id, PosNrSAP, PosNr,
                // BestellDatum, NettoPreis, NettoWert, MWSt, Menge, MengeApi, MengeEffektivApi and
                // the flags) must be non-null in the data.
                result.Id = reader.GetFieldValue<int>((int)ordinals.Id);
            }
            // The "result.Kopf != null" check always holds here, because Kopf was just assigned
            // above.
            if (ordinals.Kopf_Id != null && result.Kopf != null)
            {
                var value = reader.GetValue((int)ordinals.Kopf_Id);
                if (value!=null && value!=DBNull.Value)
                {
                    // The unboxing cast (int) requires the provider to return an Int32. A column
                    // of another integer width would throw InvalidCastException here.
                    result.Kopf.Id = (int) value;
                }
                else
                {
                    // A NULL header key replaces the placeholder with null. Callers can therefore
                    // tell "no header" apart from "header with Id 0".
                    result.Kopf = null;
                }
            }
            if (ordinals.PosNrSAP != null)
            {
                result.PosNrSAP = reader.GetFieldValue<int>((int)ordinals.PosNrSAP);
            }
            if (ordinals.PosNr != null)
            {
                result.PosNr = reader.GetFieldValue<int>((int)ordinals.PosNr);
            }
            if (ordinals.PZN != null)
            {
                // CheckForDBNull maps DBNull to the default of the target type, so a missing PZN
                // comes back as null, not 0.
                result.PZN = reader.CheckForDBNull<int?>((int)ordinals.PZN);
            }
            if (ordinals.Bezeichnung != null)
            {
                result.Bezeichnung = reader.CheckForDBNull<string>((int)ordinals.Bezeichnung);
            }
            if (ordinals.BestellDatum != null)
            {
                result.BestellDatum = reader.GetFieldValue<DateTime>((int)ordinals.BestellDatum);
            }
            if (ordinals.BestellNummer != null)
            {
                result.BestellNummer = reader.CheckForDBNull<string>((int)ordinals.BestellNummer);
            }
            if (ordinals.NettoPreis != null)
            {
                result.NettoPreis = reader.GetFieldValue<decimal>((int)ordinals.NettoPreis);
            }
            if (ordinals.NettoWert != null)
            {
                result.NettoWert = reader.GetFieldValue<decimal>((int)ordinals.NettoWert);
            }
            if (ordinals.MWSt != null)
            {
                // The stored integer is cast to MWStEnum without a range check, so an unknown
                // number becomes an undefined enum value instead of an error.
                result.MWSt = (MWStEnum)reader.GetFieldValue<int>((int)ordinals.MWSt);
            }
            if (ordinals.UStInland != null)
            {
                result.UStInland = reader.CheckForDBNull<decimal?>((int)ordinals.UStInland);
            }
            if (ordinals.UStAusland != null)
            {
                result.UStAusland = reader.CheckForDBNull<decimal?>((int)ordinals.UStAusland);
            }
            if (ordinals.AVP != null)
            {
                result.AVP = reader.CheckForDBNull<decimal?>((int)ordinals.AVP);
            }
            if (ordinals.AVPAusland != null)
            {
                result.AVPAusland = reader.CheckForDBNull<decimal?>((int)ordinals.AVPAusland);
            }
            if (ordinals.ImportService != null)
            {
                result.ImportService = reader.CheckForDBNull<decimal?>((int)ordinals.ImportService);
            }
            if (ordinals.Menge != null)
            {
                result.Menge = reader.GetFieldValue<decimal>((int)ordinals.Menge);
            }
            if (ordinals.MengeApi != null)
            {
                result.MengeApi = reader.GetFieldValue<decimal>((int)ordinals.MengeApi);
            }
            if (ordinals.MengeEffektivApi != null)
            {
                result.MengeEffektivApi = reader.GetFieldValue<decimal>((int)ordinals.MengeEffektivApi);
            }
            if (ordinals.Typ != null)
            {
                result.Typ = reader.CheckForDBNull<string>((int)ordinals.Typ);
            }
            if (ordinals.Kiste != null)
            {
                result.Kiste = reader.CheckForDBNull<string>((int)ordinals.Kiste);
            }
            if (ordinals.Charge != null)
            {
                result.Charge = reader.CheckForDBNull<string>((int)ordinals.Charge);
            }
            if (ordinals.Code != null)
            {
                result.Code = reader.CheckForDBNull<string>((int)ordinals.Code);
            }
            if (ordinals.IstManuelleEvidenzPosition != null)
            {
                result.IstManuelleEvidenzPosition = reader.GetFieldValue<bool>((int)ordinals.IstManuelleEvidenzPosition);
            }
            if (ordinals.FreigegebenDurch_Id != null && result.FreigegebenDurch != null)
            {
                var value = reader.GetValue((int)ordinals.FreigegebenDurch_Id);
                if (value!=null && value!=DBNull.Value)
                {
                    // Same Int32 unboxing rule as for Kopf_Id.
                    result.FreigegebenDurch.Id = (int) value;
                }
                else
                {
                    // NULL in FreigegebenDurch_Id yields a null user, which Insert and Update
                    // write back as DBNull.
                    result.FreigegebenDurch = null;
                }
            }
            if (ordinals.FreigegebenAm != null)
            {
                // FreigegebenAm stays null for unreleased items. FindOffene and
                // FindOffeneNichtBerechnetePositionen filter on exactly this NULL.
                result.FreigegebenAm = reader.CheckForDBNull<DateTime?>((int)ordinals.FreigegebenAm);
            }
            if (ordinals.FreigabeBemerkung != null)
            {
                result.FreigabeBemerkung = reader.CheckForDBNull<string>((int)ordinals.FreigabeBemerkung);
            }
            if (ordinals.IstBeigabe != null)
            {
                result.IstBeigabe = reader.GetFieldValue<bool>((int)ordinals.IstBeigabe);
            }
            if (ordinals.IstDifferenz != null)
            {
                result.IstDifferenz = reader.GetFieldValue<bool>((int)ordinals.IstDifferenz);
            }
            if (ordinals.IstErwarteteAlphaPos != null)
            {
                result.IstErwarteteAlphaPos = reader.GetFieldValue<bool>((int)ordinals.IstErwarteteAlphaPos);
            }
            if (ordinals.Rabatt != null)
            {
                result.Rabatt = reader.CheckForDBNull<decimal?>((int)ordinals.Rabatt);
            }
            if (ordinals.ExcludeFromMatching != null)
            {
                result.ExcludeFromMatching = reader.GetFieldValue<bool>((int)ordinals.ExcludeFromMatching);
            }
            if (ordinals.IstDifferenzBuchungsdaten != null)
            {
                result.IstDifferenzBuchungsdaten = reader.GetFieldValue<bool>((int)ordinals.IstDifferenzBuchungsdaten);
            }
            return result;
        }

        /// <summary>
        /// Inserts one row and writes the new Id back onto the poco. Id is not in the column list,
        /// so the database assigns it.
        /// </summary>
        public void Insert(AlphascheinPositionPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Insert into [AlphascheinPosition]([Kopf_Id], [PosNrSAP], [PosNr], [PZN], [Bezeichnung], [BestellDatum], [BestellNummer], [NettoPreis], [NettoWert], [MWSt], [UStInland], [UStAusland], [AVP], [AVPAusland], [ImportService], [Menge], [MengeApi], [MengeEffektivApi], [Typ], [Kiste], [Charge], [Code], [IstManuelleEvidenzPosition], [FreigegebenDurch_Id], [FreigegebenAm], [FreigabeBemerkung], [IstBeigabe], [IstDifferenz], [IstErwarteteAlphaPos], [Rabatt], [ExcludeFromMatching], [IstDifferenzBuchungsdaten]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters must be added in the same order as the columns in the INSERT list,
                // since "?" binds by position. The 32 Add calls here line up with the 32 markers.
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = poco.Kopf?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[PosNrSAP]", OleDbType.Integer).Value = poco.PosNrSAP;
                cmd.Parameters.Add("[PosNr]", OleDbType.Integer).Value = poco.PosNr;
                cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN ?? (object)DBNull.Value;
                // Null strings become DBNull. Strings longer than the declared size do not fit the
                // parameter definition.
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255).Value = poco.Bezeichnung ?? (object)DBNull.Value;
                cmd.Parameters.Add("[BestellDatum]", OleDbType.Date).Value = poco.BestellDatum;
                cmd.Parameters.Add("[BestellNummer]", OleDbType.VarWChar, 50).Value = poco.BestellNummer ?? (object)DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[NettoPreis]", OleDbType.Decimal, 15) {Value = poco.NettoPreis, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[NettoWert]", OleDbType.Decimal, 15) {Value = poco.NettoWert, Precision = 15, Scale = 2});
                // The enum is stored as its integer value, the same form ReaderToPoco casts back.
                cmd.Parameters.Add("[MWSt]", OleDbType.Integer).Value = (int)poco.MWSt;
                cmd.Parameters.Add(new OleDbParameter("[UStInland]", OleDbType.Decimal, 15) {Value = poco.UStInland ?? (object)DBNull.Value, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[UStAusland]", OleDbType.Decimal, 15) {Value = poco.UStAusland ?? (object)DBNull.Value, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[AVP]", OleDbType.Decimal, 15) {Value = poco.AVP ?? (object)DBNull.Value, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[AVPAusland]", OleDbType.Decimal, 15) {Value = poco.AVPAusland ?? (object)DBNull.Value, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[ImportService]", OleDbType.Decimal, 15) {Value = poco.ImportService ?? (object)DBNull.Value, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) {Value = poco.Menge, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[MengeApi]", OleDbType.Decimal, 15) {Value = poco.MengeApi, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[MengeEffektivApi]", OleDbType.Decimal, 15) {Value = poco.MengeEffektivApi, Precision = 15, Scale = 2});
                cmd.Parameters.Add("[Typ]", OleDbType.VarWChar, 10).Value = poco.Typ ?? (object)DBNull.Value;
                cmd.Parameters.Add("[Kiste]", OleDbType.VarWChar, 100).Value = poco.Kiste ?? (object)DBNull.Value;
                cmd.Parameters.Add("[Charge]", OleDbType.VarWChar, 100).Value = poco.Charge ?? (object)DBNull.Value;
                cmd.Parameters.Add("[Code]", OleDbType.VarWChar, 20).Value = poco.Code ?? (object)DBNull.Value;
                cmd.Parameters.Add("[IstManuelleEvidenzPosition]", OleDbType.Boolean).Value = poco.IstManuelleEvidenzPosition;
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date).Value = poco.FreigegebenAm ?? (object)DBNull.Value;
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000).Value = poco.FreigabeBemerkung ?? (object)DBNull.Value;
                cmd.Parameters.Add("[IstBeigabe]", OleDbType.Boolean).Value = poco.IstBeigabe;
                cmd.Parameters.Add("[IstDifferenz]", OleDbType.Boolean).Value = poco.IstDifferenz;
                cmd.Parameters.Add("[IstErwarteteAlphaPos]", OleDbType.Boolean).Value = poco.IstErwarteteAlphaPos;
                cmd.Parameters.Add(new OleDbParameter("[Rabatt]", OleDbType.Decimal, 15) {Value = poco.Rabatt ?? (object)DBNull.Value, Precision = 15, Scale = 2});
                cmd.Parameters.Add("[ExcludeFromMatching]", OleDbType.Boolean).Value = poco.ExcludeFromMatching;
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean).Value = poco.IstDifferenzBuchungsdaten;
                // CommandType.Text because the statement is literal SQL and not a stored procedure
                // name.
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // OUTPUT INSERTED.[Id] returns the generated key as a one-row, one-column result,
                // so ExecuteReader is used instead of ExecuteNonQuery.
                using (var rdr = cmd.ExecuteReader())
                {
                    // Read moves to that single row. GetInt32(0) would fail without it.
                    rdr.Read();
                    poco.Id = rdr.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Parameters are declared once and only their values change per item. The return value is
        /// the number of items processed, and an empty sequence executes nothing and returns 0.
        /// </summary>
        public int Insert(IEnumerable<AlphascheinPositionPoco> pocos)
        {
            var countAffected = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Insert into [AlphascheinPosition]([Kopf_Id], [PosNrSAP], [PosNr], [PZN], [Bezeichnung], [BestellDatum], [BestellNummer], [NettoPreis], [NettoWert], [MWSt], [UStInland], [UStAusland], [AVP], [AVPAusland], [ImportService], [Menge], [MengeApi], [MengeEffektivApi], [Typ], [Kiste], [Charge], [Code], [IstManuelleEvidenzPosition], [FreigegebenDurch_Id], [FreigegebenAm], [FreigabeBemerkung], [IstBeigabe], [IstDifferenz], [IstErwarteteAlphaPos], [Rabatt], [ExcludeFromMatching], [IstDifferenzBuchungsdaten]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // The declaration order must match the INSERT column list, just as in the
                // single-row Insert.
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[PosNrSAP]", OleDbType.Integer);
                cmd.Parameters.Add("[PosNr]", OleDbType.Integer);
                cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[BestellDatum]", OleDbType.Date);
                cmd.Parameters.Add("[BestellNummer]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add(new OleDbParameter("[NettoPreis]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[NettoWert]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add("[MWSt]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[UStInland]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[UStAusland]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[AVP]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[AVPAusland]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[ImportService]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[MengeApi]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[MengeEffektivApi]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add("[Typ]", OleDbType.VarWChar, 10);
                cmd.Parameters.Add("[Kiste]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[Charge]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[Code]", OleDbType.VarWChar, 20);
                cmd.Parameters.Add("[IstManuelleEvidenzPosition]", OleDbType.Boolean);
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date);
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[IstBeigabe]", OleDbType.Boolean);
                cmd.Parameters.Add("[IstDifferenz]", OleDbType.Boolean);
                cmd.Parameters.Add("[IstErwarteteAlphaPos]", OleDbType.Boolean);
                cmd.Parameters.Add(new OleDbParameter("[Rabatt]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add("[ExcludeFromMatching]", OleDbType.Boolean);
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // Each item is its own statement with no enclosing transaction in this method. If
                // item k fails, items before it are already stored and already carry their new
                // Ids.
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Kopf_Id]"].Value = poco.Kopf?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[PosNrSAP]"].Value = poco.PosNrSAP;
                    cmd.Parameters["[PosNr]"].Value = poco.PosNr;
                    cmd.Parameters["[PZN]"].Value = poco.PZN ?? (object)DBNull.Value;
                    cmd.Parameters["[Bezeichnung]"].Value = poco.Bezeichnung ?? (object)DBNull.Value;
                    cmd.Parameters["[BestellDatum]"].Value = poco.BestellDatum;
                    cmd.Parameters["[BestellNummer]"].Value = poco.BestellNummer ?? (object)DBNull.Value;
                    cmd.Parameters["[NettoPreis]"].Value = poco.NettoPreis;
                    cmd.Parameters["[NettoWert]"].Value = poco.NettoWert;
                    cmd.Parameters["[MWSt]"].Value = (int)poco.MWSt;
                    cmd.Parameters["[UStInland]"].Value = poco.UStInland ?? (object)DBNull.Value;
                    cmd.Parameters["[UStAusland]"].Value = poco.UStAusland ?? (object)DBNull.Value;
                    cmd.Parameters["[AVP]"].Value = poco.AVP ?? (object)DBNull.Value;
                    cmd.Parameters["[AVPAusland]"].Value = poco.AVPAusland ?? (object)DBNull.Value;
                    cmd.Parameters["[ImportService]"].Value = poco.ImportService ?? (object)DBNull.Value;
                    cmd.Parameters["[Menge]"].Value = poco.Menge;
                    cmd.Parameters["[MengeApi]"].Value = poco.MengeApi;
                    cmd.Parameters["[MengeEffektivApi]"].Value = poco.MengeEffektivApi;
                    cmd.Parameters["[Typ]"].Value = poco.Typ ?? (object)DBNull.Value;
                    cmd.Parameters["[Kiste]"].Value = poco.Kiste ?? (object)DBNull.Value;
                    cmd.Parameters["[Charge]"].Value = poco.Charge ?? (object)DBNull.Value;
                    cmd.Parameters["[Code]"].Value = poco.Code ?? (object)DBNull.Value;
                    cmd.Parameters["[IstManuelleEvidenzPosition]"].Value = poco.IstManuelleEvidenzPosition;
                    cmd.Parameters["[FreigegebenDurch_Id]"].Value = poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[FreigegebenAm]"].Value = poco.FreigegebenAm ?? (object)DBNull.Value;
                    cmd.Parameters["[FreigabeBemerkung]"].Value = poco.FreigabeBemerkung ?? (object)DBNull.Value;
                    cmd.Parameters["[IstBeigabe]"].Value = poco.IstBeigabe;
                    cmd.Parameters["[IstDifferenz]"].Value = poco.IstDifferenz;
                    cmd.Parameters["[IstErwarteteAlphaPos]"].Value = poco.IstErwarteteAlphaPos;
                    cmd.Parameters["[Rabatt]"].Value = poco.Rabatt ?? (object)DBNull.Value;
                    cmd.Parameters["[ExcludeFromMatching]"].Value = poco.ExcludeFromMatching;
                    cmd.Parameters["[IstDifferenzBuchungsdaten]"].Value = poco.IstDifferenzBuchungsdaten;
                    using (var rdr = cmd.ExecuteReader())
                    {
                        rdr.Read();
                        // The Id is written back per item, so the passed objects are updated in
                        // place as the loop runs.
                        poco.Id = rdr.GetInt32(0);
                    }
                    countAffected ++;
                }
            }
            return countAffected;
        }

        /// <summary>
        /// Overwrites every column of the row with the poco's values, including the release fields
        /// and flags. Returns false when no row has that Id.
        /// </summary>
        public bool Update(AlphascheinPositionPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Update [AlphascheinPosition] Set [Kopf_Id]=?, [PosNrSAP]=?, [PosNr]=?, [PZN]=?, [Bezeichnung]=?, [BestellDatum]=?, [BestellNummer]=?, [NettoPreis]=?, [NettoWert]=?, [MWSt]=?, [UStInland]=?, [UStAusland]=?, [AVP]=?, [AVPAusland]=?, [ImportService]=?, [Menge]=?, [MengeApi]=?, [MengeEffektivApi]=?, [Typ]=?, [Kiste]=?, [Charge]=?, [Code]=?, [IstManuelleEvidenzPosition]=?, [FreigegebenDurch_Id]=?, [FreigegebenAm]=?, [FreigabeBemerkung]=?, [IstBeigabe]=?, [IstDifferenz]=?, [IstErwarteteAlphaPos]=?, [Rabatt]=?, [ExcludeFromMatching]=?, [IstDifferenzBuchungsdaten]=?"
                + "\r\n  Where [Id]=?"
            ))
            {
                // The 32 SET markers come first in the statement, so these parameters must be
                // added in SET order.
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = poco.Kopf?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[PosNrSAP]", OleDbType.Integer).Value = poco.PosNrSAP;
                cmd.Parameters.Add("[PosNr]", OleDbType.Integer).Value = poco.PosNr;
                cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN ?? (object)DBNull.Value;
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255).Value = poco.Bezeichnung ?? (object)DBNull.Value;
                cmd.Parameters.Add("[BestellDatum]", OleDbType.Date).Value = poco.BestellDatum;
                cmd.Parameters.Add("[BestellNummer]", OleDbType.VarWChar, 50).Value = poco.BestellNummer ?? (object)DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[NettoPreis]", OleDbType.Decimal, 15) {Value = poco.NettoPreis, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[NettoWert]", OleDbType.Decimal, 15) {Value = poco.NettoWert, Precision = 15, Scale = 2});
                cmd.Parameters.Add("[MWSt]", OleDbType.Integer).Value = (int)poco.MWSt;
                cmd.Parameters.Add(new OleDbParameter("[UStInland]", OleDbType.Decimal, 15) {Value = poco.UStInland ?? (object)DBNull.Value, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[UStAusland]", OleDbType.Decimal, 15) {Value = poco.UStAusland ?? (object)DBNull.Value, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[AVP]", OleDbType.Decimal, 15) {Value = poco.AVP ?? (object)DBNull.Value, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[AVPAusland]", OleDbType.Decimal, 15) {Value = poco.AVPAusland ?? (object)DBNull.Value, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[ImportService]", OleDbType.Decimal, 15) {Value = poco.ImportService ?? (object)DBNull.Value, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) {Value = poco.Menge, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[MengeApi]", OleDbType.Decimal, 15) {Value = poco.MengeApi, Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[MengeEffektivApi]", OleDbType.Decimal, 15) {Value = poco.MengeEffektivApi, Precision = 15, Scale = 2});
                cmd.Parameters.Add("[Typ]", OleDbType.VarWChar, 10).Value = poco.Typ ?? (object)DBNull.Value;
                cmd.Parameters.Add("[Kiste]", OleDbType.VarWChar, 100).Value = poco.Kiste ?? (object)DBNull.Value;
                cmd.Parameters.Add("[Charge]", OleDbType.VarWChar, 100).Value = poco.Charge ?? (object)DBNull.Value;
                cmd.Parameters.Add("[Code]", OleDbType.VarWChar, 20).Value = poco.Code ?? (object)DBNull.Value;
                cmd.Parameters.Add("[IstManuelleEvidenzPosition]", OleDbType.Boolean).Value = poco.IstManuelleEvidenzPosition;
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date).Value = poco.FreigegebenAm ?? (object)DBNull.Value;
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000).Value = poco.FreigabeBemerkung ?? (object)DBNull.Value;
                cmd.Parameters.Add("[IstBeigabe]", OleDbType.Boolean).Value = poco.IstBeigabe;
                cmd.Parameters.Add("[IstDifferenz]", OleDbType.Boolean).Value = poco.IstDifferenz;
                cmd.Parameters.Add("[IstErwarteteAlphaPos]", OleDbType.Boolean).Value = poco.IstErwarteteAlphaPos;
                cmd.Parameters.Add(new OleDbParameter("[Rabatt]", OleDbType.Decimal, 15) {Value = poco.Rabatt ?? (object)DBNull.Value, Precision = 15, Scale = 2});
                cmd.Parameters.Add("[ExcludeFromMatching]", OleDbType.Boolean).Value = poco.ExcludeFromMatching;
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean).Value = poco.IstDifferenzBuchungsdaten;
                // [Id] is added last because its "?" is in the WHERE clause after all SET markers.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // More than 0 affected rows means the row existed. Rows whose values were already
                // equal still count as affected.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Returns how many items matched an existing row. Items with unknown Ids are silently
        /// skipped.
        /// </summary>
        public int Update(IEnumerable<AlphascheinPositionPoco> pocos)
        {
            var countAffected = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Update [AlphascheinPosition] Set [Kopf_Id]=?, [PosNrSAP]=?, [PosNr]=?, [PZN]=?, [Bezeichnung]=?, [BestellDatum]=?, [BestellNummer]=?, [NettoPreis]=?, [NettoWert]=?, [MWSt]=?, [UStInland]=?, [UStAusland]=?, [AVP]=?, [AVPAusland]=?, [ImportService]=?, [Menge]=?, [MengeApi]=?, [MengeEffektivApi]=?, [Typ]=?, [Kiste]=?, [Charge]=?, [Code]=?, [IstManuelleEvidenzPosition]=?, [FreigegebenDurch_Id]=?, [FreigegebenAm]=?, [FreigabeBemerkung]=?, [IstBeigabe]=?, [IstDifferenz]=?, [IstErwarteteAlphaPos]=?, [Rabatt]=?, [ExcludeFromMatching]=?, [IstDifferenzBuchungsdaten]=?"
                + "\r\n  Where [Id]=?"
            ))
            {
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[PosNrSAP]", OleDbType.Integer);
                cmd.Parameters.Add("[PosNr]", OleDbType.Integer);
                cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[BestellDatum]", OleDbType.Date);
                cmd.Parameters.Add("[BestellNummer]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add(new OleDbParameter("[NettoPreis]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[NettoWert]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add("[MWSt]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[UStInland]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[UStAusland]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[AVP]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[AVPAusland]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[ImportService]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[MengeApi]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[MengeEffektivApi]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add("[Typ]", OleDbType.VarWChar, 10);
                cmd.Parameters.Add("[Kiste]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[Charge]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[Code]", OleDbType.VarWChar, 20);
                cmd.Parameters.Add("[IstManuelleEvidenzPosition]", OleDbType.Boolean);
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date);
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[IstBeigabe]", OleDbType.Boolean);
                cmd.Parameters.Add("[IstDifferenz]", OleDbType.Boolean);
                cmd.Parameters.Add("[IstErwarteteAlphaPos]", OleDbType.Boolean);
                cmd.Parameters.Add(new OleDbParameter("[Rabatt]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2});
                cmd.Parameters.Add("[ExcludeFromMatching]", OleDbType.Boolean);
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean);
                // Declared last to match the position of the WHERE marker.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // Each item runs its own UPDATE with no transaction in this method, so a failure
                // midway keeps the earlier updates.
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Kopf_Id]"].Value = poco.Kopf?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[PosNrSAP]"].Value = poco.PosNrSAP;
                    cmd.Parameters["[PosNr]"].Value = poco.PosNr;
                    cmd.Parameters["[PZN]"].Value = poco.PZN ?? (object)DBNull.Value;
                    cmd.Parameters["[Bezeichnung]"].Value = poco.Bezeichnung ?? (object)DBNull.Value;
                    cmd.Parameters["[BestellDatum]"].Value = poco.BestellDatum;
                    cmd.Parameters["[BestellNummer]"].Value = poco.BestellNummer ?? (object)DBNull.Value;
                    cmd.Parameters["[NettoPreis]"].Value = poco.NettoPreis;
                    cmd.Parameters["[NettoWert]"].Value = poco.NettoWert;
                    cmd.Parameters["[MWSt]"].Value = (int)poco.MWSt;
                    cmd.Parameters["[UStInland]"].Value = poco.UStInland ?? (object)DBNull.Value;
                    cmd.Parameters["[UStAusland]"].Value = poco.UStAusland ?? (object)DBNull.Value;
                    cmd.Parameters["[AVP]"].Value = poco.AVP ?? (object)DBNull.Value;
                    cmd.Parameters["[AVPAusland]"].Value = poco.AVPAusland ?? (object)DBNull.Value;
                    cmd.Parameters["[ImportService]"].Value = poco.ImportService ?? (object)DBNull.Value;
                    cmd.Parameters["[Menge]"].Value = poco.Menge;
                    cmd.Parameters["[MengeApi]"].Value = poco.MengeApi;
                    cmd.Parameters["[MengeEffektivApi]"].Value = poco.MengeEffektivApi;
                    cmd.Parameters["[Typ]"].Value = poco.Typ ?? (object)DBNull.Value;
                    cmd.Parameters["[Kiste]"].Value = poco.Kiste ?? (object)DBNull.Value;
                    cmd.Parameters["[Charge]"].Value = poco.Charge ?? (object)DBNull.Value;
                    cmd.Parameters["[Code]"].Value = poco.Code ?? (object)DBNull.Value;
                    cmd.Parameters["[IstManuelleEvidenzPosition]"].Value = poco.IstManuelleEvidenzPosition;
                    cmd.Parameters["[FreigegebenDurch_Id]"].Value = poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[FreigegebenAm]"].Value = poco.FreigegebenAm ?? (object)DBNull.Value;
                    cmd.Parameters["[FreigabeBemerkung]"].Value = poco.FreigabeBemerkung ?? (object)DBNull.Value;
                    cmd.Parameters["[IstBeigabe]"].Value = poco.IstBeigabe;
                    cmd.Parameters["[IstDifferenz]"].Value = poco.IstDifferenz;
                    cmd.Parameters["[IstErwarteteAlphaPos]"].Value = poco.IstErwarteteAlphaPos;
                    cmd.Parameters["[Rabatt]"].Value = poco.Rabatt ?? (object)DBNull.Value;
                    cmd.Parameters["[ExcludeFromMatching]"].Value = poco.ExcludeFromMatching;
                    cmd.Parameters["[IstDifferenzBuchungsdaten]"].Value = poco.IstDifferenzBuchungsdaten;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        countAffected ++;
                    }
                }
            }
            return countAffected;
        }

        /// <summary>
        /// A missing Id raises no error. The statement simply affects 0 rows and the outcome is not
        /// returned.
        /// </summary>
        public void Delete(AlphascheinPositionPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Delete From [AlphascheinPosition]"
                + "\r\n  Where [Id]=?"
            ))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the number of rows actually removed. Duplicate Ids count only once, because the
        /// second delete finds nothing.
        /// </summary>
        public int Delete(IEnumerable<AlphascheinPositionPoco> pocos)
        {
            var countAffected = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Delete From [AlphascheinPosition]"
                + "\r\n  Where [Id]=?"
            ))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        countAffected ++;
                    }
                }
            }
            return countAffected;
        }

        /// <summary>
        /// See IResetData
        /// </summary>
        public void DeleteAll()
        {
            // Removes every row of the table with no condition.
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Delete From [AlphascheinPosition]"
            ))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Hook for relation post-processing. It returns the list unchanged.
        /// </summary>
        private List<AlphascheinPositionPoco> ReadAllFromCmdPostProcessRelations(List<AlphascheinPositionPoco> result, bool includeRelations)
        {
            return result;
        }
    }
}
