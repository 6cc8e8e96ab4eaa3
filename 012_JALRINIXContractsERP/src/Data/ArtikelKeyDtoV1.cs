/*
 * Single-field key wrapping a PZN. Equals, GetHashCode and the == and != operators all rely on
 * that number alone, so instances work as dictionary keys.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public sealed class ArtikelKeyDtoV1 : IEquatable<ArtikelKeyDtoV1>
{
    [DataMember]
    [Key]
    public int PZN { get; set; }

    public override bool Equals(object obj)
    {
        if (this == obj)
        {
            return true;
        }
        if (obj is null || GetType() != obj.GetType())
        {
            return false;
        }
        return Equals(obj as ArtikelKeyDtoV1);
    }

    public override int GetHashCode()
    {
        // The PZN itself serves as the hash, which matches Equals because Equals compares nothing
        // else.
        return PZN;
    }

    public bool Equals(ArtikelKeyDtoV1 other)
    {
        return other is not null && PZN == other.PZN;
    }

    public static bool operator ==(ArtikelKeyDtoV1 x, ArtikelKeyDtoV1 y)
    {
        // Two nulls are equal; a null and a non-null are not.
        return x is null ? y is null : x.Equals(y);
    }

    public static bool operator !=(ArtikelKeyDtoV1 x, ArtikelKeyDtoV1 y)
    {
        return !(x == y);
    }
}
