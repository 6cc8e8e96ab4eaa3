/*
 * Holds the account settings of one VertriebswegPoco: an ExportAktiv flag plus account strings for
 * Kreditor, SammelkontoKreditor, Vorsteuerkonto, VorsteuerminderungSkontoerloes and one
 * Skontoerloes and one Aufwandskonto per MWStEnum rate. Identity rests on Id alone: EqualsKey,
 * CompareKey, GetHashCode and the nested KeyEqualityComparer all look only at Id, while EqualsFull
 * compares every property and also compares the Vertriebsweg through its own EqualsFull.
 * GetChangedProperties walks the same properties in the same order and reports each one that
 * differs from an older instance. CopyIntoInternal shares the Vertriebsweg reference, while
 * CopyDeepIntoInternal gives the copy its own deep copy of it. The helper getters pick the account
 * for a tax rate and, in the overloads that take an error set, record a message naming the
 * Vertriebsweg Id when the account is null or empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Klasse fuer die Parameter des welche Konten sie fuer die Buchung bezoegen sollen.
    /// </summary>
    [DataContract]
    public class FibuParameterPoco : BasePoco
    {
        #region Properties

        /// <summary>
        /// ID des Vertriebswegs von welchen die Parameters wird herausgezogen.
        /// </summary>
        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        /// <summary>
        /// Vertriebsweg von dem die Konfigurationen sind.
        /// </summary>
        [DataMember]
        public virtual VertriebswegPoco Vertriebsweg { get; set; }

        /// <summary>
        /// Identifier ob die Fibu Aktiv ist und ob der FibuService die Daten exportieren soll oder nicht.
        /// </summary>
        [DataMember]
        public virtual Boolean ExportAktiv { get; set; }

        /// <summary>
        /// Kreditorenkonto.
        /// </summary>
        [DataMember]
        public virtual String Kreditor { get; set; }

        /// <summary>
        /// Sammelkonto Kreditorenkonto.
        /// </summary>
        [DataMember]
        public virtual String SammelkontoKreditor { get; set; }

        /// <summary>
        /// Skontoerlöskonto für Mehrwertsteuer 0%.
        /// </summary>
        [DataMember]
        public virtual String Skontoerloes0 { get; set; }

        /// <summary>
        /// Skontoerlöskonto für Mehrwertsteuer 10%
        /// </summary>
        [DataMember]
        public virtual String Skontoerloes10 { get; set; }

        /// <summary>
        /// Skontoerlöskonto für Mehrwertsteuer 13%
        /// </summary>
        [DataMember]
        public virtual String Skontoerloes13 { get; set; }

        /// <summary>
        /// Skontoerlöskonto für Mehrwertsteuer 20%
        /// </summary>
        [DataMember]
        public virtual String Skontoerloes20 { get; set; }

        /// <summary>
        /// Sachkonto.
        /// </summary>
        [DataMember]
        public virtual String Aufwandskonto0 { get; set; }

        /// <summary>
        /// Returned by GetAufwandskontoByTaxRate for MWStEnum.MWSt10; checked in EqualsFull,
        /// GetChangedProperties and both copy methods like every other account.
        /// </summary>
        [DataMember]
        public virtual String Aufwandskonto10 { get; set; }

        /// <summary>
        /// Returned by GetAufwandskontoByTaxRate for MWStEnum.MWSt13.
        /// </summary>
        [DataMember]
        public virtual String Aufwandskonto13 { get; set; }

        /// <summary>
        /// Returned by GetAufwandskontoByTaxRate for MWStEnum.MWSt20.
        /// </summary>
        [DataMember]
        public virtual String Aufwandskonto20 { get; set; }

        /// <summary>
        /// Vorsteuerkonto.
        /// </summary>
        [DataMember]
        public virtual String Vorsteuerkonto { get; set; }

        /// <summary>
        /// Vorsteuerminderungskonto (Skontoerlös)
        /// </summary>
        [DataMember]
        public virtual String VorsteuerminderungSkontoerloes { get; set; }
        
        #endregion Properties

        #region Create Comparer
        /// <summary>
        /// Shared comparer instance; handing it to a HashSet, Dictionary or Distinct makes two
        /// instances with the same Id and the same runtime type count as one entry, whatever their
        /// account values.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();
        #endregion

        #region Implementation of IComparable

        /// <summary>
        /// Checks reference identity first, then requires the exact same runtime type, so a
        /// subclass instance never equals a FibuParameterPoco even with the same Id; after that
        /// check the cast cannot yield null and only Id decides.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (this == obj) return true;
            if (obj == null || GetType() != obj.GetType()) return false;
            return ((obj as FibuParameterPoco)?.Id == Id);
        }

        /// <summary>
        /// Orders by Id only: Id 3 against Id 7 gives a negative result, equal Ids give 0. Both
        /// ints have values, so Nullable.Compare behaves like plain int comparison; x and y
        /// themselves must not be null, since reading Id from a null reference throws.
        /// </summary>
        public static int CompareKey(FibuParameterPoco x, FibuParameterPoco y)
        {
            int returnCode = 0;

            returnCode = Nullable.Compare<int>(x.Id, y.Id);

            return returnCode;
        }

        /// <summary>
        /// Agrees with EqualsKey, not EqualsFull: two instances that differ only in their accounts
        /// hash alike. Because Id is settable, it must not change while the instance sits in a
        /// hash-based collection, or lookups will miss it.
        /// </summary>
        public override int GetHashCode()
        {
            // Use the unique ID of this instance
            return Id.GetHashCode();
        }

        /// <summary>
        /// Builds one ChangedPropertyPoco per property whose value differs between oldObj and this
        /// instance, with NewValue from this and OldValue from oldObj, and Key always set to this
        /// instance's Id as a string. Example: old Kreditor "A" and new Kreditor "B", all else
        /// equal, yields a single entry with Property "Kreditor", OldValue "A", NewValue "B".
        /// Entries appear in property order.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            FibuParameterPoco obj = oldObj as FibuParameterPoco;
            // A null oldObj is accepted and treated as a blank instance; only a non-null object of
            // another type is rejected.
            if ((obj == null) && (oldObj != null))
            {
                throw new ArgumentException("Das Argument muss vom Typ FibuParameterPoco sein.", nameof(oldObj));
            }

            List<ChangedPropertyPoco> changedProperties = new List<ChangedPropertyPoco>();

            if (obj == null)
            {
                // The blank instance has Id 0, no Vertriebsweg, ExportAktiv false and null
                // strings, so comparing against null reports every property that differs from
                // those values, e.g. any non-zero Id and each set account.
                obj = new FibuParameterPoco();
            }

            if (obj.Id != this.Id)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "Id",
                    NewValue = this.Id,
                    OldValue = obj.Id,
                    Key = this.Id.ToString()
                });
            }

            // If the old Vertriebsweg exists, it is compared in full through EqualsFull; if it is
            // null, the ?? falls back to reference comparison, which is true only when the new one
            // is null as well. Example: old null and new set gives false, so the change is
            // reported.
            if (!(obj.Vertriebsweg?.EqualsFull(this.Vertriebsweg) ?? obj.Vertriebsweg == this.Vertriebsweg))
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "Vertriebsweg",
                    NewValue = this.Vertriebsweg,
                    OldValue = obj.Vertriebsweg,
                    Key = this.Id.ToString()
                });
            }

            if (obj.ExportAktiv != this.ExportAktiv)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "ExportAktiv",
                    NewValue = this.ExportAktiv,
                    OldValue = obj.ExportAktiv,
                    Key = this.Id.ToString()
                });
            }

            // String inequality compares values ordinally, so null and "" count as different and
            // produce an entry even though the helper getters treat both as not configured.
            if (obj.Kreditor != this.Kreditor)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "Kreditor",
                    NewValue = this.Kreditor,
                    OldValue = obj.Kreditor,
                    Key = this.Id.ToString()
                });
            }

            if (obj.SammelkontoKreditor != this.SammelkontoKreditor)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "SammelkontoKreditor",
                    NewValue = this.SammelkontoKreditor,
                    OldValue = obj.SammelkontoKreditor,
                    Key = this.Id.ToString()
                });
            }

            if (obj.Skontoerloes0 != this.Skontoerloes0)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "Skontoerloes0",
                    NewValue = this.Skontoerloes0,
                    OldValue = obj.Skontoerloes0,
                    Key = this.Id.ToString()
                });
            }

            if (obj.Skontoerloes10 != this.Skontoerloes10)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "Skontoerloes10",
                    NewValue = this.Skontoerloes10,
                    OldValue = obj.Skontoerloes10,
                    Key = this.Id.ToString()
                });
            }

            if (obj.Skontoerloes13 != this.Skontoerloes13)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "Skontoerloes13",
                    NewValue = this.Skontoerloes13,
                    OldValue = obj.Skontoerloes13,
                    Key = this.Id.ToString()
                });
            }

            if (obj.Skontoerloes20 != this.Skontoerloes20)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "Skontoerloes20",
                    NewValue = this.Skontoerloes20,
                    OldValue = obj.Skontoerloes20,
                    Key = this.Id.ToString()
                });
            }

            if (obj.Aufwandskonto0 != this.Aufwandskonto0)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "Aufwandskonto0",
                    NewValue = this.Aufwandskonto0,
                    OldValue = obj.Aufwandskonto0,
                    Key = this.Id.ToString()
                });
            }

            if (obj.Aufwandskonto10 != this.Aufwandskonto10)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "Aufwandskonto10",
                    NewValue = this.Aufwandskonto10,
                    OldValue = obj.Aufwandskonto10,
                    Key = this.Id.ToString()
                });
            }

            if (obj.Aufwandskonto13 != this.Aufwandskonto13)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "Aufwandskonto13",
                    NewValue = this.Aufwandskonto13,
                    OldValue = obj.Aufwandskonto13,
                    Key = this.Id.ToString()
                });
            }

            if (obj.Aufwandskonto20 != this.Aufwandskonto20)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "Aufwandskonto20",
                    NewValue = this.Aufwandskonto20,
                    OldValue = obj.Aufwandskonto20,
                    Key = this.Id.ToString()
                });
            }

            if (obj.Vorsteuerkonto != this.Vorsteuerkonto)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "Vorsteuerkonto",
                    NewValue = this.Vorsteuerkonto,
                    OldValue = obj.Vorsteuerkonto,
                    Key = this.Id.ToString()
                });
            }

            if (obj.VorsteuerminderungSkontoerloes != this.VorsteuerminderungSkontoerloes)
            {
                changedProperties.Add(new ChangedPropertyPoco
                {
                    Class = "FibuParameterPoco",
                    Property = "VorsteuerminderungSkontoerloes",
                    NewValue = this.VorsteuerminderungSkontoerloes,
                    OldValue = obj.VorsteuerminderungSkontoerloes,
                    Key = this.Id.ToString()
                });
            }
            
            // Empty when nothing differs.
            return changedProperties;
        }

        /// <summary>
        /// Returns false for null or for an object that does not cast to FibuParameterPoco; unlike
        /// EqualsKey, a subclass instance passes the cast. It stops at the first differing property
        /// and checks the same properties as GetChangedProperties, so a property added to the class
        /// belongs in both, and in both copy methods.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            FibuParameterPoco obj2 = obj as FibuParameterPoco;
            if (obj2 == null)
            {
                return false;
            }

            if (obj2.Id != this.Id)
            {
                return false;
            }

            // Same null handling as in GetChangedProperties: a full comparison when obj2 has a
            // Vertriebsweg, otherwise true only when both are null.
            if (!(obj2.Vertriebsweg?.EqualsFull(this.Vertriebsweg) ?? obj2.Vertriebsweg == this.Vertriebsweg))
            {
                return false;
            }

            if (obj2.ExportAktiv != this.ExportAktiv)
            {
                return false;
            }

            if (obj2.Kreditor != this.Kreditor)
            {
                return false;
            }

            if (obj2.SammelkontoKreditor != this.SammelkontoKreditor)
            {
                return false;
            }

            if (obj2.Skontoerloes0 != this.Skontoerloes0)
            {
                return false;
            }

            if (obj2.Skontoerloes10 != this.Skontoerloes10)
            {
                return false;
            }

            if (obj2.Skontoerloes13 != this.Skontoerloes13)
            {
                return false;
            }

            if (obj2.Skontoerloes20 != this.Skontoerloes20)
            {
                return false;
            }

            if (obj2.Aufwandskonto0 != this.Aufwandskonto0)
            {
                return false;
            }

            if (obj2.Aufwandskonto10 != this.Aufwandskonto10)
            {
                return false;
            }

            if (obj2.Aufwandskonto13 != this.Aufwandskonto13)
            {
                return false;
            }

            if (obj2.Aufwandskonto20 != this.Aufwandskonto20)
            {
                return false;
            }

            if (obj2.Vorsteuerkonto != this.Vorsteuerkonto)
            {
                return false;
            }

            if (obj2.VorsteuerminderungSkontoerloes != this.VorsteuerminderungSkontoerloes)
            {
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Factory that returns a blank instance of this exact type, so a copy made through it has
        /// the type that the copy methods below require.
        /// </summary>
        public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
        {
            return new FibuParameterPoco();
        }

        /// <summary>
        /// Shallow copy: the base state is copied first, then each property of this class. The
        /// argument must be a FibuParameterPoco or a subclass, else an ArgumentException names its
        /// actual type.
        /// </summary>
        public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            FibuParameterPoco destinationCasted = destination as FibuParameterPoco;
            // Check if the test worked ok.
            if (destinationCasted == null)
            {
                throw new ArgumentException(String.Format("Argument is not of required type FibuParameterPoco but of type {0}.", destination.GetType()),
                                            nameof(destination));
            }
            // do the actual copy
            base.CopyIntoInternal(destinationCasted);

            // Base state has already been copied at this point; from here every property of this
            // class is assigned, so a property left out here would keep its old value in the
            // destination.
            destinationCasted.Id = Id;
            // The destination refers to the same VertriebswegPoco object, so a change made to it
            // through either instance is seen by both.
            destinationCasted.Vertriebsweg = Vertriebsweg;
            destinationCasted.ExportAktiv = ExportAktiv;
            destinationCasted.Kreditor = Kreditor;
            destinationCasted.SammelkontoKreditor = SammelkontoKreditor;
            destinationCasted.Skontoerloes0 = Skontoerloes0;
            destinationCasted.Skontoerloes10 = Skontoerloes10;
            destinationCasted.Skontoerloes13 = Skontoerloes13;
            destinationCasted.Skontoerloes20 = Skontoerloes20;
            destinationCasted.Aufwandskonto0 = Aufwandskonto0;
            destinationCasted.Aufwandskonto10 = Aufwandskonto10;
            destinationCasted.Aufwandskonto13 = Aufwandskonto13;
            destinationCasted.Aufwandskonto20 = Aufwandskonto20;
            destinationCasted.Vorsteuerkonto = Vorsteuerkonto;
            destinationCasted.VorsteuerminderungSkontoerloes = VorsteuerminderungSkontoerloes;
        }

        /// <summary>
        /// Same steps as CopyIntoInternal, with one difference: the destination receives its own
        /// copy of the Vertriebsweg.
        /// </summary>
        public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            FibuParameterPoco destinationCasted = destination as FibuParameterPoco;
            // Check if the test worked ok.
            if (destinationCasted == null)
            {
                throw new ArgumentException(String.Format("Argument is not of required type FibuParameterPoco but of type {0}.", destination.GetType()),
                                            nameof(destination));
            }
            // do the actual copy
            base.CopyDeepIntoInternal(destinationCasted);

            destinationCasted.Id = Id;
            // CopyDeep gives the destination a separate Vertriebsweg object; a null Vertriebsweg
            // stays null. The strings are shared, which is harmless because strings are immutable.
            destinationCasted.Vertriebsweg = Vertriebsweg?.CopyDeep();
            destinationCasted.ExportAktiv = ExportAktiv;
            destinationCasted.Kreditor = Kreditor;
            destinationCasted.SammelkontoKreditor = SammelkontoKreditor;
            destinationCasted.Skontoerloes0 = Skontoerloes0;
            destinationCasted.Skontoerloes10 = Skontoerloes10;
            destinationCasted.Skontoerloes13 = Skontoerloes13;
            destinationCasted.Skontoerloes20 = Skontoerloes20;
            destinationCasted.Aufwandskonto0 = Aufwandskonto0;
            destinationCasted.Aufwandskonto10 = Aufwandskonto10;
            destinationCasted.Aufwandskonto13 = Aufwandskonto13;
            destinationCasted.Aufwandskonto20 = Aufwandskonto20;
            destinationCasted.Vorsteuerkonto = Vorsteuerkonto;
            destinationCasted.VorsteuerminderungSkontoerloes = VorsteuerminderungSkontoerloes;
        }

        #region Helper Methods

        /// <summary>
        /// Holt das Kreditorenkonto.
        /// </summary>
        /// <returns></returns>
        public string GetKreditorkonto(ISet<string> errorMsgs, out bool hasError)
        {
            // Returns Kreditor unchanged in every case. When it is null or empty, hasError becomes
            // true and a message naming Vertriebsweg.Id is added; in that case Vertriebsweg and
            // errorMsgs must not be null. Because errorMsgs is a set, repeated calls for the same
            // Vertriebsweg add the message only once.
            var kreditorKonto = Kreditor;

            if (string.IsNullOrEmpty(kreditorKonto))
            {
                var errMsg = $"Das Kreditorkonto in Vertriebsweg {Vertriebsweg.Id} wurde nicht konfiguriert.";
                hasError = true;
                errorMsgs.Add(errMsg);
                return kreditorKonto;
            }
            hasError = false;
            return kreditorKonto;
        }

        /// <summary>
        /// Holt das Vorsteuerkonto.
        /// </summary>
        /// <returns></returns>
        public string GetVorsteuerkonto(ISet<string> errorMsgs, out bool hasError)
        {
            // Works like GetKreditorkonto, but checks Vorsteuerkonto: the value is returned as is,
            // and null or empty sets hasError and adds one message for the Vertriebsweg Id.
            var vorsteuerKonto = Vorsteuerkonto;

            if (string.IsNullOrEmpty(vorsteuerKonto))
            {
                var errMsg = $"Das Vorsteuerkonto in Vertriebsweg {Vertriebsweg.Id} wurde nicht konfiguriert.";
                hasError = true;
                errorMsgs.Add(errMsg);
                return vorsteuerKonto;
            }
            hasError = false;
            return vorsteuerKonto;
        }


        /// <summary>
        /// Holt das Aufwandskonto zur angeforderten STS.
        /// </summary>
        /// <returns>Fehler bei nicht Konfiguration</returns>
        public string GetAufwandskontoByTaxRate(MWStEnum taxRate, ISet<string> errorMsgs, out bool hasError)
        {
            // The overload without the error set picks the account. A taxRate outside its four
            // cases throws ArgumentOutOfRangeException before any message is added or hasError is
            // set.
            var aufwandskonto = GetAufwandskontoByTaxRate(taxRate);

            if (string.IsNullOrEmpty(aufwandskonto))
            {
                // The message shows the integer value of taxRate, not a looked-up percentage.
                var errMsg = $"Das Aufwandskonto für USt {(int)taxRate}% in Vertriebsweg {Vertriebsweg.Id} wurde nicht konfiguriert.";
                hasError = true;
                errorMsgs.Add(errMsg);
                return aufwandskonto;
            }
            hasError = false;
            return aufwandskonto;
        }

        /// <summary>
        /// Holt das Aufwandskonto zur angeforderten STS.
        /// </summary>
        /// <returns></returns>
        public string GetAufwandskontoByTaxRate(MWStEnum taxRate)
        {
            // Maps exactly four MWStEnum members to their fields; any other value, such as an
            // integer cast to MWStEnum that no case matches, reaches default and throws.
            switch (taxRate)
            {
                case MWStEnum.MWSt0:
                    return Aufwandskonto0;
                case MWStEnum.MWSt10:
                    return Aufwandskonto10;
                case MWStEnum.MWSt13:
                    return Aufwandskonto13;
                case MWStEnum.MWSt20:
                    return Aufwandskonto20;
                default:
                    throw new ArgumentOutOfRangeException(nameof(taxRate), taxRate, null);
            }
        }

        /// <summary>
        /// Holt das Skontoerlöskonto zur angeforderten STS.
        /// </summary>
        /// <returns></returns>
        public string GetSkontokontoByTaxRate(MWStEnum taxRate, ISet<string> errorMsgs, out bool hasError)
        {
            // Like the Aufwandskonto overload: the account is picked first, then null or empty
            // sets hasError and adds a message with the integer value of taxRate and the
            // Vertriebsweg Id.
            var skontokonto = GetSkontokontoByTaxRate(taxRate);

            if (string.IsNullOrEmpty(skontokonto))
            {
                var errMsg = $"Das Skontoerlöskonto für USt {(int)taxRate}% in Vertriebsweg {Vertriebsweg.Id} wurde nicht konfiguriert.";
                hasError = true;
                errorMsgs.Add(errMsg);
                return skontokonto;
            }
            hasError = false;
            return skontokonto;
        }

        /// <summary>
        /// Holt das Skontoerlöskonto zur angeforderten STS.
        /// </summary>
        /// <returns></returns>
        public string GetSkontokontoByTaxRate(MWStEnum taxRate)
        {
            // Same mapping as GetAufwandskontoByTaxRate, but onto the Skontoerloes fields; a value
            // outside the four cases throws ArgumentOutOfRangeException.
            switch (taxRate)
            {
                case MWStEnum.MWSt0:
                    return Skontoerloes0;
                case MWStEnum.MWSt10:
                    return Skontoerloes10;
                case MWStEnum.MWSt13:
                    return Skontoerloes13;
                case MWStEnum.MWSt20:
                    return Skontoerloes20;
                default:
                    throw new ArgumentOutOfRangeException(nameof(taxRate), taxRate, null);
            }
        }

        #endregion Helper Methods

        #region Nested type: KeyEqualityComparer

        /// <summary>
        /// Equality Comparer fuer die eindeutigen Felder in diesem DTO.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<FibuParameterPoco>
        {
            #region Implementation of IEqualityComparer<in FibuParameterPoco>

            /// <summary>
            /// Two nulls or the same reference give true, exactly one null gives false, and
            /// otherwise EqualsKey decides by runtime type and Id.
            /// </summary>
            public bool Equals(FibuParameterPoco obj1, FibuParameterPoco obj2)
            {
                if (obj1 == obj2) return true;
                if (obj1 == null || obj2 == null) return false;

                return obj1.EqualsKey(obj2);
            }

            /// <summary>
            /// Uses the instance's Id-based hash so that it agrees with Equals; obj must not be
            /// null here.
            /// </summary>
            public int GetHashCode(FibuParameterPoco obj)
            {
                return obj.GetHashCode();
            }

            #endregion
        }

        #endregion
    }
}
