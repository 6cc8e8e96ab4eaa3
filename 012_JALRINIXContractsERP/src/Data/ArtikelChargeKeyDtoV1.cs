/*
 * Composite key of PZN and Charge with value equality. Two instances are equal when PZN matches
 * and Charge matches ordinally; two null Charges count as equal.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public sealed class ArtikelChargeKeyDtoV1 : IEquatable<ArtikelChargeKeyDtoV1>
{
    [DataMember]
    [Key]
    public int PZN { get; set; }

    [DataMember]
    [Key]
    public string? Charge { get; set; }

    public override bool Equals(object obj)
    {
        // Because the parameter is typed object, the overloaded == is not chosen here, so this is
        // a plain reference check.
        if (this == obj)
        {
            return true;
        }
        if (obj is null || GetType() != obj.GetType())
        {
            return false;
        }
        return Equals(obj as ArtikelChargeKeyDtoV1);
    }

    public override int GetHashCode()
    {
        int pZN = PZN;
        string charge = Charge;
        // A null Charge adds 0, so PZN 1234 with no Charge hashes to 1234. Equal keys always
        // produce the same hash.
        return pZN + ((charge != null) ? (charge.GetHashCode() * 31) : 0);
    }

    public bool Equals(ArtikelChargeKeyDtoV1 other)
    {
        if (other is not null && PZN == other.PZN)
        {
            return Charge == other.Charge;
        }
        return false;
    }

    public static bool operator ==(ArtikelChargeKeyDtoV1 x, ArtikelChargeKeyDtoV1 y)
    {
        return x is null ? y is null : x.Equals(y);
    }

    public static bool operator !=(ArtikelChargeKeyDtoV1 x, ArtikelChargeKeyDtoV1 y)
    {
        return !(x == y);
    }
}
