/*
 * Holds a single local setting, RechnungskontrolleTheme of type GuiThemeEnum, as a data-contract
 * object with no key property. With no identity field, EqualsKey falls back to full equality, and
 * the change list marks its entries with a placeholder key. Both copy methods assign the same enum
 * value after their base calls.
 */
namespace JALRINIX.Common.Model.Poco
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;

    /// <summary>
    /// Hält lokale Einstellungen.
    /// </summary>
    [DataContract]
    public class EinstellungenLokalPoco : BasePoco
    {
        /// <summary>
        /// Gets or sets rechnungskontrolle theme.
        /// </summary>
        [DataMember]
        public virtual GuiThemeEnum RechnungskontrolleTheme { get; set; }

        /// <summary>
        /// Gets a value indicating whether equals key.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            // The same reference is a match; null or another runtime type never is.
            if (this == obj) return true;
            if (obj == default || GetType() != obj.GetType()) return false;
            // There is no key property, so key equality is the same as EqualsFull: the
            // RechnungskontrolleTheme values must match.
            EinstellungenLokalPoco other = obj as EinstellungenLokalPoco;
            return EqualsFull(other);
        }

        /// <summary>
        /// Vergleicht jedes Attribut dieser Klasse, auch den möglichen Inhalt von Objektreferenzen wie ArtikelPoco.
        /// Mögliche Orders des Inhalts von Objektreferenzen werden dabei ignoriert!
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            // Null or this type is accepted. Any other type throws ArgumentException, and null is
            // compared against a default instance below.
            EinstellungenLokalPoco oldEinstellungen = oldObj as EinstellungenLokalPoco;
            if (oldEinstellungen == null && oldObj != null)
                throw new System.ArgumentException("Das Argument muss vom Typ EinstellungenLokalPoco sein.", nameof(oldObj));

            List<ChangedPropertyPoco> diffList = new List<ChangedPropertyPoco>();

            // A default instance holds the enum's default value 0, so with no old object any other
            // theme is reported as changed.
            if (oldEinstellungen == null)
                oldEinstellungen = new EinstellungenLokalPoco();

            // The entry's Key is the literal "?" because the class has no key value to report.
            if (oldEinstellungen.RechnungskontrolleTheme != this.RechnungskontrolleTheme)
                diffList.Add(new ChangedPropertyPoco() { Class = "EinstellungenLokalPoco", Property = "RechnungskontrolleTheme", NewValue = this.RechnungskontrolleTheme, OldValue = oldEinstellungen.RechnungskontrolleTheme, Key = "?" });

            return diffList;
        }

        /// <summary>
        /// Checks if all members match.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            EinstellungenLokalPoco other = obj as EinstellungenLokalPoco;
            if (other == null) return false;
            if (other.RechnungskontrolleTheme != RechnungskontrolleTheme) return false;

            return true;
        }

        /// <summary>
        /// Returns a new default instance of this type through ISelfFactory.
        /// </summary>
        public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
        {
            return new EinstellungenLokalPoco();
        }

        public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            // A destination of another type throws ArgumentException. A null destination throws
            // NullReferenceException from the GetType call in the message.
            var typedDestination = destination as EinstellungenLokalPoco;
            if (typedDestination == null)
            {
                throw new ArgumentException(
                    string.Format("Argument is not of required type EinstellungenLokalPoco but of type {0}.", destination.GetType()),
                    nameof(destination));
            }

            base.CopyIntoInternal(typedDestination);
            typedDestination.RechnungskontrolleTheme = this.RechnungskontrolleTheme;
        }

        /// <summary>
        /// The deep and shallow copy match here, since the only property is an enum copied by
        /// value.
        /// </summary>
        public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            var typedDestination = destination as EinstellungenLokalPoco;
            if (typedDestination == null)
            {
                throw new ArgumentException(
                    string.Format("Argument is not of required type EinstellungenLokalPoco but of type {0}.", destination.GetType()),
                    nameof(destination));
            }

            base.CopyDeepIntoInternal(typedDestination);
            typedDestination.RechnungskontrolleTheme = this.RechnungskontrolleTheme;
        }
    }
}
