using Obleza.DB;
using System;
using System.Buffers.Binary;
using System.Data.OleDb;
using Obleza.DB.MsSql;
using System.Diagnostics.CodeAnalysis;

namespace Obleza.DB.MsSql
{
    /// <summary>
    /// Zusätzliche Methoden rund um die OleDb Typen von dotnet. Insbesonderen ist aber darauf
    /// zu achten, dass die ORACLE ODP.NET und der MS OLEDB Provider leider unterschiedliche
    /// Datentypen verwenden, daher was JSON von dem einen gültig ist, ist es noch lange nicht von dem
    /// anderen zu lesen und/oder zu schreiben. Hierbei spielt insbesondere der Spaltentyp RAW eine wichtige
    /// Rolle.
    /// </summary>
    public static class MsSqlOleDbValueTools
    {
        /// <summary>
        /// Liest eine 8 Byte lange Rowversion als Zahl (Big Endian).
        /// </summary>
        /// <param name="reader">der reader</param>
        /// <param name="ordinal">die Spalte</param>
        /// <returns></returns>
        /// <exception cref="InvalidCastException"></exception>
        public static ulong GetRowVersion(this OleDbDataReader reader, int ordinal)
        {
            // The value must be exactly 8 bytes. Big-endian order keeps numeric order equal to
            // byte order, so for example 00..01 00 reads as 256.
            var data = reader.GetFieldValue<byte[]>(ordinal);
            if (data!.Length != 8)
            {
                throw new InvalidCastException("Hier passt etwas nicht, wir sollten genau 8 bytes bekommen.");
            }

            return BinaryPrimitives.ReadUInt64BigEndian(data);
        }


        /// <summary>
        /// <see cref="GetRowVersion(OleDbDataReader, int)"/>
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="ordinal"></param>
        /// <returns></returns>
        /// <exception cref="InvalidCastException"></exception>
        public static ulong? GetRowVersionNullable(this OleDbDataReader reader, int ordinal)
        {
            // A DBNull column returns null before the length check. A non-null value must still be
            // exactly 8 bytes.
            byte[]? data = reader.CheckForDBNull<byte[]?>(ordinal);
            if(data == null) return null;

            if (data.Length != 8)
            {
                throw new InvalidCastException("Hier passt etwas nicht, wir sollten genau 8 bytes bekommen.");
            }

            return BinaryPrimitives.ReadUInt64BigEndian(data);
        }

        /// <summary>
        /// Fixed 8-byte Binary for a non-null row version. Pair it with SetRowVersion so that the
        /// value's byte order matches GetRowVersion.
        /// </summary>
        public static OleDbParameter AddRowVersion(this OleDbParameterCollection dbParams, string? paramName = null)
        {
            // siehe auch https://github.com/dotnet/runtime/issues/56453
            return dbParams.Add(paramName, OleDbType.Binary, 8);
        }

        /// <summary>
        /// VarBinary is used so that DBNull can be sent, as SetRowVersionNullable does for a null
        /// input.
        /// </summary>
        public static OleDbParameter AddRowVersionNullable(this OleDbParameterCollection dbParams, string? paramName = null)
        {
            // siehe auch https://github.com/dotnet/runtime/issues/56453
            return dbParams.Add(paramName, OleDbType.VarBinary, 8);
        }

        public static OleDbParameter SetRowVersion(this OleDbParameter dbParam, ulong rowVersion)
        {
            // Writes big-endian to mirror GetRowVersion, so reading and writing round-trip the
            // same ulong.
            byte[] ba = new byte[8];
            BinaryPrimitives.WriteUInt64BigEndian(ba, rowVersion);
            dbParam.Value = ba;
            return dbParam;
        }

        public static OleDbParameter SetRowVersionNullable(this OleDbParameter dbParam, ulong? rowVersion)
        {
            if (rowVersion is not null)
                return SetRowVersion(dbParam, rowVersion.Value);
            dbParam.Value = DBNull.Value;
            return dbParam;
        }
    }
}
