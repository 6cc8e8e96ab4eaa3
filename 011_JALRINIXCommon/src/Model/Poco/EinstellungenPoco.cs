/*
 * Holds one settings record as a data-contract object keyed by Id, and supplies the comparison,
 * diffing and copying operations its base type asks for. Identity runs through Id alone.
 * EqualsKey, CompareKey, GetHashCode and the nested KeyEqualityComparer all look only at Id, so
 * two records with the same Id count as the same key even when every other value differs.
 * EqualsFull and GetChangedProperties walk the same DataMember properties in declaration order:
 * one answers yes or no, the other lists each difference as a ChangedPropertyPoco.
 * CopyIntoInternal and CopyDeepIntoInternal first let the base type copy its part, then assign
 * each DataMember property onto the destination.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
	/// <summary>
    /// A simple class for Einstellung.
    /// </summary>
    [DataContract]
    public class EinstellungenPoco : BasePoco
    {
		/// <summary>
		/// Runtime-only flag. It carries no DataMember attribute, so under the DataContract opt-in
		/// model it is not serialized. GetChangedProperties, EqualsFull and both copy methods below
		/// never read or write it.
		/// </summary>
		public bool IsNotPersisted { get; set; }

		/// <summary>
		/// Returns a copy that also keeps IsNotPersisted. CopyIntoInternal and CopyDeepIntoInternal
		/// never assign that flag, so it is set on the result explicitly once Copy() has returned.
		/// Use this rather than Copy() whenever the flag must carry over to the copy.
		/// </summary>
		public EinstellungenPoco CopyWithIsNotPersisted()
		{
			var copy = this.Copy();
			// Assigned after Copy() so the flag on the copy matches this instance, whatever Copy()
			// left there.
			copy.IsNotPersisted = this.IsNotPersisted;
			return copy;
		}

		/// <summary>
		/// Primary key (DataAnnotations Key attribute) and the only value used for key identity:
		/// EqualsKey, CompareKey, GetHashCode and KeyEqualityComparer depend on it alone. Changing
		/// Id while the object sits in a hash-based collection changes its hash, so it should not
		/// be changed while the object is stored there.
		/// </summary>
		[DataMember]
		[Key]
        public virtual int Id { get; set; }
        /// <summary>
        /// Each DataMember property is also listed by hand in GetChangedProperties, EqualsFull,
        /// CopyIntoInternal and CopyDeepIntoInternal. A new property must be added to all four, or
        /// diffing, equality and copying silently ignore it.
        /// </summary>
        [DataMember]
        public virtual DateTime StartDatum { get; set; }
        [DataMember]
        public virtual int EvidenzTage { get; set; }
        [DataMember]
        public virtual int AgendaTage { get; set; }
        [DataMember]
        public virtual int AktionTage { get; set; }
        [DataMember]
        public virtual ExchangeMode EmailDienst { get; set; }
        [DataMember]
        public virtual string EmailAbsender { get; set; }
        [DataMember]
        public virtual string EmailPasswort { get; set; }
        [DataMember]
        public virtual string EmailBenutzer { get; set; }
        [DataMember]
        public virtual string OwaExchangeUrl { get; set; }
        [DataMember]
        public virtual bool AutoPrepMail { get; set; }
        [DataMember]
        public virtual string EmailSignatur { get; set; }
        [DataMember]
        public virtual string SapKundennummer { get; set; }
        [DataMember]
        public virtual string WawiUserId { get; set; }
        [DataMember]
        public virtual RueckstandStornierenArt StornierenArt { get; set; }
        [DataMember]
        public virtual bool RechnungskontrolleAktiv { get; set; }
        [DataMember]
        public virtual bool FibuExportAktiv { get; set; }
        [DataMember]
        public virtual bool FibuDateiExportAktiv { get; set; }
        [DataMember]
        public virtual string FibuExportPath { get; set; }
        [DataMember]
        public virtual string SteuerberaterEmail { get; set; }
        [DataMember]
        public virtual FibuExportEntwurfEnum FibuExportEntwurf { get; set; }
        [DataMember]
        public virtual string FibuExportErwartetBemerkung { get; set; }
        [DataMember]
        public virtual int Betriebsnummer { get; set; }
        [DataMember]
        public virtual string ApothekenName { get; set; }
        [DataMember]
        public virtual string Strasse { get; set; }
        [DataMember]
        public virtual string Ort { get; set; }
        [DataMember]
        public virtual string WebserviceURL { get; set; }
        [DataMember]
        public virtual string WebserviceUser { get; set; }
        [DataMember]
        public virtual string WebservicePassword { get; set; }
        [DataMember]
        public virtual string WebserviceIDF { get; set; }
        [DataMember]
        public virtual bool WebserviceForce { get; set; }
        [DataMember]
        public virtual int? AVSMandantId { get; set; }
        [DataMember]
        public virtual string AVSTNS { get; set; }
        [DataMember]
        public virtual WawiTyp WawiTyp { get; set; }
        [DataMember]
        public virtual bool SicherungsstreckeAktiv { get; set; }
        [DataMember]
        public virtual string SicherungsstreckePfad { get; set; }
        [DataMember]
        public virtual string SicherungsstreckeBenutzer { get; set; }
        [DataMember]
        public virtual string SicherungsstreckeKennwort { get; set; }
        [DataMember]
        public virtual string BackupPath { get; set; }
        [DataMember]
        public virtual DateTime? BackupTime { get; set; }
        [DataMember]
        public virtual int? BackupGenerations { get; set; }
        [DataMember]
        public virtual bool SapWebserviceActive { get; set; }
        [DataMember]
        public virtual bool ErpWebserviceActive { get; set; }
        [DataMember]
        public virtual string SapWebserviceDeactivationField { get; set; }
        [DataMember]
        public virtual string ErpWebserviceDeactivationField { get; set; }
        [DataMember]
        public virtual string Channel { get; set; }
        [DataMember]
        public virtual string OblezaPointUser { get; set; }
        [DataMember]
        public virtual string OblezaPointPassword { get; set; }
        [DataMember]
        public virtual AktionenPlanungFreigabeArt AktionenPlanungFreigabeArt { get; set; }
        [DataMember]
        public virtual int AktionenAbruferWarnungTage { get; set; }
        [DataMember]
        public virtual string ExportStandardPfad { get; set; }
        [DataMember]
        public virtual string AVSRestUrl { get; set; }
        [DataMember]
        public virtual string AVSUser { get; set; }
        [DataMember]
        public virtual string AVSPassword { get; set; }
        [DataMember]
        public virtual bool AktionenAktiv { get; set; }
        [DataMember]
        public virtual bool AVSTraceEnabled { get; set; }
        [DataMember]
        public virtual bool SentryDisabled { get; set; }
		
		/// <summary>
		/// A key equality comparer for EinstellungenPoco.
		/// </summary>
		public class KeyEqualityComparer : IEqualityComparer<EinstellungenPoco>
		{
			/// <summary>
			/// Key equality for dictionaries and sets. The same reference, including both null, is
			/// equal, and exactly one null is unequal. Otherwise the decision goes to EqualsKey,
			/// which also requires both objects to have the identical runtime type.
			/// </summary>
			public bool Equals(EinstellungenPoco obj1, EinstellungenPoco obj2)
			{
				if (ReferenceEquals(obj1, obj2))
					return true;
				if (obj1 == null || obj2 == null)
					return false;
				return obj1.EqualsKey(obj2);
			}

		    /// <summary>
		    /// Delegates to the overridden GetHashCode, which hashes only Id, so objects that
		    /// Equals reports as equal always land on the same hash. obj must not be null, since
		    /// the call is made on it directly.
		    /// </summary>
		    public int GetHashCode(EinstellungenPoco obj)
			{
				return obj.GetHashCode();
			}
		}

		/// <summary>
		/// Shared comparer instance. For example, new
		/// HashSet&lt;EinstellungenPoco&gt;(EinstellungenPoco.KeyEqComparer) keeps at most one
		/// record per Id.
		/// </summary>
		public static EinstellungenPoco.KeyEqualityComparer KeyEqComparer = new EinstellungenPoco.KeyEqualityComparer();

		/// <summary>
		/// Compares identity only. A different runtime type, including a subclass of
		/// EinstellungenPoco, is never key-equal. Two same-type records are key-equal exactly when
		/// their Id values match, e.g. a record with Id 4 and another with Id 4 but different
		/// settings return true.
		/// </summary>
		public override bool EqualsKey(object obj)
        {
            if (ReferenceEquals(this, obj))
			    return true;
            if (obj == null || GetType() != obj.GetType())
				return false;
			// The exact type check above guarantees this cast succeeds, so poco is never null
			// here.
			var poco = obj as EinstellungenPoco;
			return poco.Id == this.Id;
		}

		/// <summary>
		/// Orders two records by Id for sorting, e.g. list.Sort(EinstellungenPoco.CompareKey). Both
		/// arguments must be non-null, because Id is read from each without a check.
		/// </summary>
		public static int CompareKey(EinstellungenPoco x, EinstellungenPoco y)
		{
			int cmp = 0;
			// The int values are converted to int? for Nullable.Compare, which for two set values
			// gives the usual ordering. Id 3 against Id 7 yields a negative number, 7 against 3 a
			// positive one, and equal Ids zero.
			cmp = Nullable.Compare<int>(x.Id, y.Id);
			return cmp;
		}

		/// <summary>
		/// The hash depends only on Id, matching EqualsKey. For an int, GetHashCode returns the
		/// value itself, so a record with Id 12 hashes to 12.
		/// </summary>
		public override int GetHashCode()
		{
			return (Id.GetHashCode());
		}

		/// <summary>
		/// Lists each DataMember property whose value here differs from oldObj. Each entry holds
		/// the class name, property name, new value (from this instance), old value and this
		/// instance's Id as text. Properties are checked in declaration order and the list keeps
		/// that order. IsNotPersisted and base-type state are not compared, since no base method is
		/// called.
		/// </summary>
		public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
		{
			var oldObjTyped = oldObj as EinstellungenPoco;
			// A non-null argument of another type is rejected with ArgumentException; a null
			// argument is allowed and handled below.
			if (oldObjTyped == null && oldObj != null)
				throw new ArgumentException("Das Argument muss vom Typ EinstellungenPoco sein.", nameof(oldObj));
		    var diff = new List<ChangedPropertyPoco>();
		    // With no old object, the comparison runs against a freshly constructed default
		    // record, so every property that differs from its default is reported. Example: Id 5,
		    // EvidenzTage 14 and everything else at default gives two entries, Id 0 to 5 and
		    // EvidenzTage 0 to 14. Each non-null string property would add one more entry.
		    if (oldObjTyped == null)
		        oldObjTyped = new EinstellungenPoco();
		    // Key is taken from the current Id even for this entry. When Id goes from 3 to 8, the
		    // entry reads OldValue 3, NewValue 8, Key "8".
		    if (oldObjTyped.Id != Id)
		    {
		        // Class is a fixed literal, so a subclass instance still reports
		        // "EinstellungenPoco" in every entry.
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "Id", NewValue = Id, OldValue = oldObjTyped.Id, Key = Id.ToString() });
		    }
		    // DateTime != compares ticks only, so two values with the same clock time but
		    // different DateTimeKind are not reported as a change.
		    if (oldObjTyped.StartDatum != StartDatum)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "StartDatum", NewValue = StartDatum, OldValue = oldObjTyped.StartDatum, Key = Id.ToString() });
		    }
		    if (oldObjTyped.EvidenzTage != EvidenzTage)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "EvidenzTage", NewValue = EvidenzTage, OldValue = oldObjTyped.EvidenzTage, Key = Id.ToString() });
		    }
		    if (oldObjTyped.AgendaTage != AgendaTage)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "AgendaTage", NewValue = AgendaTage, OldValue = oldObjTyped.AgendaTage, Key = Id.ToString() });
		    }
		    if (oldObjTyped.AktionTage != AktionTage)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "AktionTage", NewValue = AktionTage, OldValue = oldObjTyped.AktionTage, Key = Id.ToString() });
		    }
		    if (oldObjTyped.EmailDienst != EmailDienst)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "EmailDienst", NewValue = EmailDienst, OldValue = oldObjTyped.EmailDienst, Key = Id.ToString() });
		    }
		    // String != compares content ordinally and case-sensitively. Null and an empty string
		    // count as different, so changing a field from null to "" is reported.
		    if (oldObjTyped.EmailAbsender != EmailAbsender)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "EmailAbsender", NewValue = EmailAbsender, OldValue = oldObjTyped.EmailAbsender, Key = Id.ToString() });
		    }
		    if (oldObjTyped.EmailPasswort != EmailPasswort)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "EmailPasswort", NewValue = EmailPasswort, OldValue = oldObjTyped.EmailPasswort, Key = Id.ToString() });
		    }
		    if (oldObjTyped.EmailBenutzer != EmailBenutzer)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "EmailBenutzer", NewValue = EmailBenutzer, OldValue = oldObjTyped.EmailBenutzer, Key = Id.ToString() });
		    }
		    if (oldObjTyped.OwaExchangeUrl != OwaExchangeUrl)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "OwaExchangeUrl", NewValue = OwaExchangeUrl, OldValue = oldObjTyped.OwaExchangeUrl, Key = Id.ToString() });
		    }
		    if (oldObjTyped.AutoPrepMail != AutoPrepMail)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "AutoPrepMail", NewValue = AutoPrepMail, OldValue = oldObjTyped.AutoPrepMail, Key = Id.ToString() });
		    }
		    if (oldObjTyped.EmailSignatur != EmailSignatur)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "EmailSignatur", NewValue = EmailSignatur, OldValue = oldObjTyped.EmailSignatur, Key = Id.ToString() });
		    }
		    if (oldObjTyped.SapKundennummer != SapKundennummer)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "SapKundennummer", NewValue = SapKundennummer, OldValue = oldObjTyped.SapKundennummer, Key = Id.ToString() });
		    }
		    if (oldObjTyped.WawiUserId != WawiUserId)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "WawiUserId", NewValue = WawiUserId, OldValue = oldObjTyped.WawiUserId, Key = Id.ToString() });
		    }
		    if (oldObjTyped.StornierenArt != StornierenArt)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "StornierenArt", NewValue = StornierenArt, OldValue = oldObjTyped.StornierenArt, Key = Id.ToString() });
		    }
		    if (oldObjTyped.RechnungskontrolleAktiv != RechnungskontrolleAktiv)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "RechnungskontrolleAktiv", NewValue = RechnungskontrolleAktiv, OldValue = oldObjTyped.RechnungskontrolleAktiv, Key = Id.ToString() });
		    }
		    if (oldObjTyped.FibuExportAktiv != FibuExportAktiv)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "FibuExportAktiv", NewValue = FibuExportAktiv, OldValue = oldObjTyped.FibuExportAktiv, Key = Id.ToString() });
		    }
		    if (oldObjTyped.FibuDateiExportAktiv != FibuDateiExportAktiv)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "FibuDateiExportAktiv", NewValue = FibuDateiExportAktiv, OldValue = oldObjTyped.FibuDateiExportAktiv, Key = Id.ToString() });
		    }
		    if (oldObjTyped.FibuExportPath != FibuExportPath)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "FibuExportPath", NewValue = FibuExportPath, OldValue = oldObjTyped.FibuExportPath, Key = Id.ToString() });
		    }
		    if (oldObjTyped.SteuerberaterEmail != SteuerberaterEmail)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "SteuerberaterEmail", NewValue = SteuerberaterEmail, OldValue = oldObjTyped.SteuerberaterEmail, Key = Id.ToString() });
		    }
		    if (oldObjTyped.FibuExportEntwurf != FibuExportEntwurf)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "FibuExportEntwurf", NewValue = FibuExportEntwurf, OldValue = oldObjTyped.FibuExportEntwurf, Key = Id.ToString() });
		    }
		    if (oldObjTyped.FibuExportErwartetBemerkung != FibuExportErwartetBemerkung)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "FibuExportErwartetBemerkung", NewValue = FibuExportErwartetBemerkung, OldValue = oldObjTyped.FibuExportErwartetBemerkung, Key = Id.ToString() });
		    }
		    // A plain int has no unset state. When compared against a default record, a value of 0
		    // is never reported, while any other number is.
		    if (oldObjTyped.Betriebsnummer != Betriebsnummer)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "Betriebsnummer", NewValue = Betriebsnummer, OldValue = oldObjTyped.Betriebsnummer, Key = Id.ToString() });
		    }
		    if (oldObjTyped.ApothekenName != ApothekenName)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "ApothekenName", NewValue = ApothekenName, OldValue = oldObjTyped.ApothekenName, Key = Id.ToString() });
		    }
		    if (oldObjTyped.Strasse != Strasse)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "Strasse", NewValue = Strasse, OldValue = oldObjTyped.Strasse, Key = Id.ToString() });
		    }
		    if (oldObjTyped.Ort != Ort)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "Ort", NewValue = Ort, OldValue = oldObjTyped.Ort, Key = Id.ToString() });
		    }
		    if (oldObjTyped.WebserviceURL != WebserviceURL)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "WebserviceURL", NewValue = WebserviceURL, OldValue = oldObjTyped.WebserviceURL, Key = Id.ToString() });
		    }
		    if (oldObjTyped.WebserviceUser != WebserviceUser)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "WebserviceUser", NewValue = WebserviceUser, OldValue = oldObjTyped.WebserviceUser, Key = Id.ToString() });
		    }
		    if (oldObjTyped.WebservicePassword != WebservicePassword)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "WebservicePassword", NewValue = WebservicePassword, OldValue = oldObjTyped.WebservicePassword, Key = Id.ToString() });
		    }
		    if (oldObjTyped.WebserviceIDF != WebserviceIDF)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "WebserviceIDF", NewValue = WebserviceIDF, OldValue = oldObjTyped.WebserviceIDF, Key = Id.ToString() });
		    }
		    if (oldObjTyped.WebserviceForce != WebserviceForce)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "WebserviceForce", NewValue = WebserviceForce, OldValue = oldObjTyped.WebserviceForce, Key = Id.ToString() });
		    }
		    // Lifted comparison on int?: null to 0 or 0 to null is a change, null to null is not.
		    // The same rule holds for BackupGenerations below.
		    if (oldObjTyped.AVSMandantId != AVSMandantId)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "AVSMandantId", NewValue = AVSMandantId, OldValue = oldObjTyped.AVSMandantId, Key = Id.ToString() });
		    }
		    if (oldObjTyped.AVSTNS != AVSTNS)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "AVSTNS", NewValue = AVSTNS, OldValue = oldObjTyped.AVSTNS, Key = Id.ToString() });
		    }
		    if (oldObjTyped.WawiTyp != WawiTyp)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "WawiTyp", NewValue = WawiTyp, OldValue = oldObjTyped.WawiTyp, Key = Id.ToString() });
		    }
		    if (oldObjTyped.SicherungsstreckeAktiv != SicherungsstreckeAktiv)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "SicherungsstreckeAktiv", NewValue = SicherungsstreckeAktiv, OldValue = oldObjTyped.SicherungsstreckeAktiv, Key = Id.ToString() });
		    }
		    if (oldObjTyped.SicherungsstreckePfad != SicherungsstreckePfad)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "SicherungsstreckePfad", NewValue = SicherungsstreckePfad, OldValue = oldObjTyped.SicherungsstreckePfad, Key = Id.ToString() });
		    }
		    if (oldObjTyped.SicherungsstreckeBenutzer != SicherungsstreckeBenutzer)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "SicherungsstreckeBenutzer", NewValue = SicherungsstreckeBenutzer, OldValue = oldObjTyped.SicherungsstreckeBenutzer, Key = Id.ToString() });
		    }
		    if (oldObjTyped.SicherungsstreckeKennwort != SicherungsstreckeKennwort)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "SicherungsstreckeKennwort", NewValue = SicherungsstreckeKennwort, OldValue = oldObjTyped.SicherungsstreckeKennwort, Key = Id.ToString() });
		    }
		    if (oldObjTyped.BackupPath != BackupPath)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "BackupPath", NewValue = BackupPath, OldValue = oldObjTyped.BackupPath, Key = Id.ToString() });
		    }
		    // Nullable DateTime: null against any set time is a change, and two set times are
		    // compared by ticks as with StartDatum.
		    if (oldObjTyped.BackupTime != BackupTime)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "BackupTime", NewValue = BackupTime, OldValue = oldObjTyped.BackupTime, Key = Id.ToString() });
		    }
		    if (oldObjTyped.BackupGenerations != BackupGenerations)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "BackupGenerations", NewValue = BackupGenerations, OldValue = oldObjTyped.BackupGenerations, Key = Id.ToString() });
		    }
		    if (oldObjTyped.SapWebserviceActive != SapWebserviceActive)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "SapWebserviceActive", NewValue = SapWebserviceActive, OldValue = oldObjTyped.SapWebserviceActive, Key = Id.ToString() });
		    }
		    if (oldObjTyped.ErpWebserviceActive != ErpWebserviceActive)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "ErpWebserviceActive", NewValue = ErpWebserviceActive, OldValue = oldObjTyped.ErpWebserviceActive, Key = Id.ToString() });
		    }
		    if (oldObjTyped.SapWebserviceDeactivationField != SapWebserviceDeactivationField)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "SapWebserviceDeactivationField", NewValue = SapWebserviceDeactivationField, OldValue = oldObjTyped.SapWebserviceDeactivationField, Key = Id.ToString() });
		    }
		    if (oldObjTyped.ErpWebserviceDeactivationField != ErpWebserviceDeactivationField)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "ErpWebserviceDeactivationField", NewValue = ErpWebserviceDeactivationField, OldValue = oldObjTyped.ErpWebserviceDeactivationField, Key = Id.ToString() });
		    }
		    if (oldObjTyped.Channel != Channel)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "Channel", NewValue = Channel, OldValue = oldObjTyped.Channel, Key = Id.ToString() });
		    }
		    if (oldObjTyped.OblezaPointUser != OblezaPointUser)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "OblezaPointUser", NewValue = OblezaPointUser, OldValue = oldObjTyped.OblezaPointUser, Key = Id.ToString() });
		    }
		    if (oldObjTyped.OblezaPointPassword != OblezaPointPassword)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "OblezaPointPassword", NewValue = OblezaPointPassword, OldValue = oldObjTyped.OblezaPointPassword, Key = Id.ToString() });
		    }
		    if (oldObjTyped.AktionenPlanungFreigabeArt != AktionenPlanungFreigabeArt)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "AktionenPlanungFreigabeArt", NewValue = AktionenPlanungFreigabeArt, OldValue = oldObjTyped.AktionenPlanungFreigabeArt, Key = Id.ToString() });
		    }
		    if (oldObjTyped.AktionenAbruferWarnungTage != AktionenAbruferWarnungTage)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "AktionenAbruferWarnungTage", NewValue = AktionenAbruferWarnungTage, OldValue = oldObjTyped.AktionenAbruferWarnungTage, Key = Id.ToString() });
		    }
		    if (oldObjTyped.ExportStandardPfad != ExportStandardPfad)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "ExportStandardPfad", NewValue = ExportStandardPfad, OldValue = oldObjTyped.ExportStandardPfad, Key = Id.ToString() });
		    }
		    if (oldObjTyped.AVSRestUrl != AVSRestUrl)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "AVSRestUrl", NewValue = AVSRestUrl, OldValue = oldObjTyped.AVSRestUrl, Key = Id.ToString() });
		    }
		    if (oldObjTyped.AVSUser != AVSUser)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "AVSUser", NewValue = AVSUser, OldValue = oldObjTyped.AVSUser, Key = Id.ToString() });
		    }
		    if (oldObjTyped.AVSPassword != AVSPassword)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "AVSPassword", NewValue = AVSPassword, OldValue = oldObjTyped.AVSPassword, Key = Id.ToString() });
		    }
		    if (oldObjTyped.AktionenAktiv != AktionenAktiv)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "AktionenAktiv", NewValue = AktionenAktiv, OldValue = oldObjTyped.AktionenAktiv, Key = Id.ToString() });
		    }
		    if (oldObjTyped.AVSTraceEnabled != AVSTraceEnabled)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "AVSTraceEnabled", NewValue = AVSTraceEnabled, OldValue = oldObjTyped.AVSTraceEnabled, Key = Id.ToString() });
		    }
		    // Last check. A property added to the class needs its own block here, or changes to it
		    // never appear in the list.
		    if (oldObjTyped.SentryDisabled != SentryDisabled)
		    {
		        diff.Add(new ChangedPropertyPoco()
		            { Class = "EinstellungenPoco", Property = "SentryDisabled", NewValue = SentryDisabled, OldValue = oldObjTyped.SentryDisabled, Key = Id.ToString() });
		    }
		    // For a non-null oldObj, an empty list means EqualsFull between the two would return
		    // true, since both methods test the same properties with the same operators.
		    return diff;
		}
		
		/// <inheritDoc />
		public override bool EqualsFull(object obj)
		{
		    // The as cast accepts EinstellungenPoco and any subclass, unlike EqualsKey, which
		    // demands the exact runtime type. Null or another type gives false.
		    var other = obj as EinstellungenPoco;
		    if (other == null)
		        return false;

		    // Checks stop at the first differing property, with Id tested first, so a record with
		    // another Id is rejected without looking at the rest.
		    if (other.Id != Id)
				return false;
		    // The same != operators as in GetChangedProperties are used throughout, so strings
		    // compare by content, DateTime by ticks and nullable values with null distinct from
		    // any value.
		    if (other.StartDatum != StartDatum)
				return false;
		    if (other.EvidenzTage != EvidenzTage)
				return false;
		    if (other.AgendaTage != AgendaTage)
				return false;
		    if (other.AktionTage != AktionTage)
				return false;
		    if (other.EmailDienst != EmailDienst)
				return false;
		    if (other.EmailAbsender != EmailAbsender)
				return false;
		    if (other.EmailPasswort != EmailPasswort)
				return false;
		    if (other.EmailBenutzer != EmailBenutzer)
				return false;
		    if (other.OwaExchangeUrl != OwaExchangeUrl)
				return false;
		    if (other.AutoPrepMail != AutoPrepMail)
				return false;
		    if (other.EmailSignatur != EmailSignatur)
				return false;
		    if (other.SapKundennummer != SapKundennummer)
				return false;
            if (other.WawiUserId != WawiUserId)
                return false;
            if (other.StornierenArt != StornierenArt)
		        return false;
		    if (other.RechnungskontrolleAktiv != RechnungskontrolleAktiv)
				return false;
		    if (other.FibuExportAktiv != FibuExportAktiv)
				return false;
		    if (other.FibuDateiExportAktiv != FibuDateiExportAktiv)
				return false;
		    if (other.FibuExportPath != FibuExportPath)
				return false;
		    if (other.SteuerberaterEmail != SteuerberaterEmail)
				return false;
		    if (other.FibuExportEntwurf != FibuExportEntwurf)
				return false;
		    if (other.FibuExportErwartetBemerkung != FibuExportErwartetBemerkung)
				return false;
		    if (other.Betriebsnummer != Betriebsnummer)
				return false;
		    if (other.ApothekenName != ApothekenName)
				return false;
		    if (other.Strasse != Strasse)
				return false;
		    if (other.Ort != Ort)
				return false;
		    if (other.WebserviceURL != WebserviceURL)
				return false;
		    if (other.WebserviceUser != WebserviceUser)
				return false;
		    if (other.WebservicePassword != WebservicePassword)
				return false;
		    if (other.WebserviceIDF != WebserviceIDF)
				return false;
		    if (other.WebserviceForce != WebserviceForce)
				return false;
		    if (other.AVSMandantId != AVSMandantId)
				return false;
		    if (other.AVSTNS != AVSTNS)
				return false;
		    if (other.WawiTyp != WawiTyp)
				return false;
		    if (other.SicherungsstreckeAktiv != SicherungsstreckeAktiv)
				return false;
		    if (other.SicherungsstreckePfad != SicherungsstreckePfad)
				return false;
		    if (other.SicherungsstreckeBenutzer != SicherungsstreckeBenutzer)
				return false;
		    if (other.SicherungsstreckeKennwort != SicherungsstreckeKennwort)
				return false;
		    if (other.BackupPath != BackupPath)
				return false;
		    if (other.BackupTime != BackupTime)
				return false;
		    if (other.BackupGenerations != BackupGenerations)
				return false;
		    if (other.SapWebserviceActive != SapWebserviceActive)
				return false;
		    if (other.ErpWebserviceActive != ErpWebserviceActive)
				return false;
		    if (other.SapWebserviceDeactivationField != SapWebserviceDeactivationField)
				return false;
		    if (other.ErpWebserviceDeactivationField != ErpWebserviceDeactivationField)
				return false;
		    if (other.Channel != Channel)
				return false;
		    if (other.OblezaPointUser != OblezaPointUser)
				return false;
		    if (other.OblezaPointPassword != OblezaPointPassword)
				return false;
		    if (other.AktionenPlanungFreigabeArt != AktionenPlanungFreigabeArt)
				return false;
		    if (other.AktionenAbruferWarnungTage != AktionenAbruferWarnungTage)
				return false;
		    if (other.ExportStandardPfad != ExportStandardPfad)
				return false;
            if (other.AVSRestUrl != AVSRestUrl)
                return false;
            if (other.AVSUser != AVSUser)
		        return false;
		    if (other.AVSPassword != AVSPassword)
				return false;
		    if (other.AktionenAktiv != AktionenAktiv)
				return false;
		    if (other.AVSTraceEnabled != AVSTraceEnabled)
				return false;
		    if (other.SentryDisabled != SentryDisabled)
				return false;
            // Reached only when every DataMember property matches. IsNotPersisted and base-type
            // state are not compared, so two records differing only there are still fully equal.
            return true;
		}

		/// <summary>
		/// Factory hook returning a blank record with every property at its type default: 0 for Id
		/// and the int settings, false for the flags, null for the strings and nullable values, and
		/// DateTime.MinValue for StartDatum.
		/// </summary>
		public override ISelfFactory CreateInstanceInternal()
		{
			return new EinstellungenPoco();
		}

		/// <summary>
		/// Shallow-copy hook that copies this record onto an existing destination. The destination
		/// must be an EinstellungenPoco or a subclass; any other type throws ArgumentException
		/// naming the actual type.
		/// </summary>
		public override void CopyIntoInternal(ICopyable destination)
		{
			var typedDestination = destination as EinstellungenPoco;
			if (typedDestination == null)
				throw new ArgumentException($"Argument is not of required type EinstellungenPoco but of type {destination.GetType()}.", nameof(destination));
				
			// Base-type state is copied first, then every DataMember property is overwritten from
			// this instance. IsNotPersisted keeps whatever value the destination already had.
			base.CopyIntoInternal(typedDestination);
		    // Id is copied too, so source and destination are key-equal afterwards and share a
		    // hash.
		    typedDestination.Id = Id;
		    typedDestination.StartDatum = StartDatum;
		    typedDestination.EvidenzTage = EvidenzTage;
		    typedDestination.AgendaTage = AgendaTage;
		    typedDestination.AktionTage = AktionTage;
		    typedDestination.EmailDienst = EmailDienst;
		    // Strings are assigned by reference. Because .NET strings are immutable, a later
		    // change on either object replaces its own reference and never affects the other.
		    typedDestination.EmailAbsender = EmailAbsender;
		    typedDestination.EmailPasswort = EmailPasswort;
		    typedDestination.EmailBenutzer = EmailBenutzer;
		    typedDestination.OwaExchangeUrl = OwaExchangeUrl;
		    typedDestination.AutoPrepMail = AutoPrepMail;
		    typedDestination.EmailSignatur = EmailSignatur;
		    typedDestination.SapKundennummer = SapKundennummer;
		    typedDestination.WawiUserId = WawiUserId;
		    typedDestination.StornierenArt = StornierenArt;
		    typedDestination.RechnungskontrolleAktiv = RechnungskontrolleAktiv;
		    typedDestination.FibuExportAktiv = FibuExportAktiv;
		    typedDestination.FibuDateiExportAktiv = FibuDateiExportAktiv;
		    typedDestination.FibuExportPath = FibuExportPath;
		    typedDestination.SteuerberaterEmail = SteuerberaterEmail;
		    typedDestination.FibuExportEntwurf = FibuExportEntwurf;
		    typedDestination.FibuExportErwartetBemerkung = FibuExportErwartetBemerkung;
		    typedDestination.Betriebsnummer = Betriebsnummer;
		    typedDestination.ApothekenName = ApothekenName;
		    typedDestination.Strasse = Strasse;
		    typedDestination.Ort = Ort;
		    typedDestination.WebserviceURL = WebserviceURL;
		    typedDestination.WebserviceUser = WebserviceUser;
		    typedDestination.WebservicePassword = WebservicePassword;
		    typedDestination.WebserviceIDF = WebserviceIDF;
		    typedDestination.WebserviceForce = WebserviceForce;
		    // Nullable values are copied as they are, so null stays null rather than becoming 0.
		    typedDestination.AVSMandantId = AVSMandantId;
		    typedDestination.AVSTNS = AVSTNS;
		    typedDestination.WawiTyp = WawiTyp;
		    typedDestination.SicherungsstreckeAktiv = SicherungsstreckeAktiv;
		    typedDestination.SicherungsstreckePfad = SicherungsstreckePfad;
		    typedDestination.SicherungsstreckeBenutzer = SicherungsstreckeBenutzer;
		    typedDestination.SicherungsstreckeKennwort = SicherungsstreckeKennwort;
		    typedDestination.BackupPath = BackupPath;
		    typedDestination.BackupTime = BackupTime;
		    typedDestination.BackupGenerations = BackupGenerations;
		    typedDestination.SapWebserviceActive = SapWebserviceActive;
		    typedDestination.ErpWebserviceActive = ErpWebserviceActive;
		    typedDestination.SapWebserviceDeactivationField = SapWebserviceDeactivationField;
		    typedDestination.ErpWebserviceDeactivationField = ErpWebserviceDeactivationField;
		    typedDestination.Channel = Channel;
		    typedDestination.OblezaPointUser = OblezaPointUser;
		    typedDestination.OblezaPointPassword = OblezaPointPassword;
		    typedDestination.AktionenPlanungFreigabeArt = AktionenPlanungFreigabeArt;
		    typedDestination.AktionenAbruferWarnungTage = AktionenAbruferWarnungTage;
		    typedDestination.ExportStandardPfad = ExportStandardPfad;
		    typedDestination.AVSRestUrl = AVSRestUrl;
		    typedDestination.AVSUser = AVSUser;
		    typedDestination.AVSPassword = AVSPassword;
		    typedDestination.AktionenAktiv = AktionenAktiv;
		    typedDestination.AVSTraceEnabled = AVSTraceEnabled;
		    // Last assignment. This list must stay in step with the DataMember properties,
		    // GetChangedProperties and EqualsFull.
		    typedDestination.SentryDisabled = SentryDisabled;
		}

		/// <summary>
		/// Deep-copy hook with the same type rule and the same ArgumentException as
		/// CopyIntoInternal.
		/// </summary>
		public override void CopyDeepIntoInternal(ICopyable destination)
		{
			var typedDestination = destination as EinstellungenPoco;
			if (typedDestination == null)
				throw new ArgumentException($"Argument is not of required type EinstellungenPoco but of type {destination.GetType()}.", nameof(destination));
				
			// Only this base call differs from CopyIntoInternal. The property assignments after it
			// are identical, so any extra depth in a deep copy comes from the base type.
			base.CopyDeepIntoInternal(typedDestination);
		    typedDestination.Id = Id;
		    typedDestination.StartDatum = StartDatum;
		    typedDestination.EvidenzTage = EvidenzTage;
		    typedDestination.AgendaTage = AgendaTage;
		    typedDestination.AktionTage = AktionTage;
		    typedDestination.EmailDienst = EmailDienst;
		    typedDestination.EmailAbsender = EmailAbsender;
		    typedDestination.EmailPasswort = EmailPasswort;
		    typedDestination.EmailBenutzer = EmailBenutzer;
		    typedDestination.OwaExchangeUrl = OwaExchangeUrl;
		    typedDestination.AutoPrepMail = AutoPrepMail;
		    typedDestination.EmailSignatur = EmailSignatur;
		    typedDestination.SapKundennummer = SapKundennummer;
		    typedDestination.WawiUserId = WawiUserId;
		    typedDestination.StornierenArt = StornierenArt;
		    typedDestination.RechnungskontrolleAktiv = RechnungskontrolleAktiv;
		    typedDestination.FibuExportAktiv = FibuExportAktiv;
		    typedDestination.FibuDateiExportAktiv = FibuDateiExportAktiv;
		    typedDestination.FibuExportPath = FibuExportPath;
		    typedDestination.SteuerberaterEmail = SteuerberaterEmail;
		    typedDestination.FibuExportEntwurf = FibuExportEntwurf;
		    typedDestination.FibuExportErwartetBemerkung = FibuExportErwartetBemerkung;
		    typedDestination.Betriebsnummer = Betriebsnummer;
		    typedDestination.ApothekenName = ApothekenName;
		    typedDestination.Strasse = Strasse;
		    typedDestination.Ort = Ort;
		    typedDestination.WebserviceURL = WebserviceURL;
		    typedDestination.WebserviceUser = WebserviceUser;
		    typedDestination.WebservicePassword = WebservicePassword;
		    typedDestination.WebserviceIDF = WebserviceIDF;
		    typedDestination.WebserviceForce = WebserviceForce;
		    typedDestination.AVSMandantId = AVSMandantId;
		    typedDestination.AVSTNS = AVSTNS;
		    typedDestination.WawiTyp = WawiTyp;
		    typedDestination.SicherungsstreckeAktiv = SicherungsstreckeAktiv;
		    typedDestination.SicherungsstreckePfad = SicherungsstreckePfad;
		    typedDestination.SicherungsstreckeBenutzer = SicherungsstreckeBenutzer;
		    typedDestination.SicherungsstreckeKennwort = SicherungsstreckeKennwort;
		    typedDestination.BackupPath = BackupPath;
		    typedDestination.BackupTime = BackupTime;
		    typedDestination.BackupGenerations = BackupGenerations;
		    typedDestination.SapWebserviceActive = SapWebserviceActive;
		    typedDestination.ErpWebserviceActive = ErpWebserviceActive;
		    typedDestination.SapWebserviceDeactivationField = SapWebserviceDeactivationField;
		    typedDestination.ErpWebserviceDeactivationField = ErpWebserviceDeactivationField;
		    typedDestination.Channel = Channel;
		    typedDestination.OblezaPointUser = OblezaPointUser;
		    typedDestination.OblezaPointPassword = OblezaPointPassword;
		    typedDestination.AktionenPlanungFreigabeArt = AktionenPlanungFreigabeArt;
		    typedDestination.AktionenAbruferWarnungTage = AktionenAbruferWarnungTage;
		    typedDestination.ExportStandardPfad = ExportStandardPfad;
		    typedDestination.AVSRestUrl = AVSRestUrl;
		    typedDestination.AVSUser = AVSUser;
		    typedDestination.AVSPassword = AVSPassword;
		    typedDestination.AktionenAktiv = AktionenAktiv;
		    typedDestination.AVSTraceEnabled = AVSTraceEnabled;
		    // As in CopyIntoInternal, a newly added property must be assigned here as well, or
		    // deep copies leave it at the destination's old value.
		    typedDestination.SentryDisabled = SentryDisabled;
		}

	}

}
