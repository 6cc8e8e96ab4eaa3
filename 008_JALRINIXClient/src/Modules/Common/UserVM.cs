/*
 * Wraps a UserPoco for data binding. Every property reads straight from the Poco, and each setter
 * writes through to it, so user data is not stored a second time here. Setters act only when the
 * value really changes; they then call UpdateCalcedFields and raise notifications, and the boolean
 * flags also announce their Ja/Nein text. A handler wired in the constructor listens to this
 * object's own PropertyChanged events. It turns changes of the superuser and module flags into
 * notifications for the read-only HasAccess properties, whose values come from the Poco.
 * IsEqualKey compares two user view models by the Poco's key instead of by reference.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    public class UserVM : BackedViewModel<UserPoco>, IIdentifyVM
    {
        public UserVM()
            : this(new UserPoco())
        {
        }

        /// <summary>
        /// The parameterless constructor chains here, so every instance attaches the permission
        /// handler exactly once, before any property can be set.
        /// </summary>
        public UserVM(UserPoco poco)
            : base(poco)
        {
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(UserVM_PropertyChanged);
        }
        /// <summary>
        /// The HasAccess properties have no setters, so this is how their bindings learn of
        /// changes. It maps each raw permission flag to the computed access values it can affect.
        /// Names not listed here, such as the _EnumText notifications, fall through and do nothing.
        /// </summary>
        private void UserVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The superuser flag can change every module's access value, so all four are
                // raised.
                case "IstSuperuser":
                    RaisePropertyChanged("HasAccessRechnungskontrolle");
                    RaisePropertyChanged("HasAccessRueckrufe");
                    RaisePropertyChanged("HasAccessAktionen");
                    RaisePropertyChanged("HasAccessRueckstaende");
                    break;
                // Each module flag affects only its own HasAccess value. For example, setting
                // Rechnungskontrolle from false to true writes the Poco and raises
                // Rechnungskontrolle. This handler then raises HasAccessRechnungskontrolle, whose
                // getter reads the Poco's current value.
                case "Rechnungskontrolle":
                    RaisePropertyChanged("HasAccessRechnungskontrolle");
                    break;
                case "Rueckrufe":
                    RaisePropertyChanged("HasAccessRueckrufe");
                    break;
                case "Aktionen":
                    RaisePropertyChanged("HasAccessAktionen");
                    break;
                case "Rueckstaende":
                    RaisePropertyChanged("HasAccessRueckstaende");
                    break;

            }
        }

        /// <summary>
        /// Each setter in this class follows this order: compare with the default equality
        /// comparer, write the Poco, call UpdateCalcedFields, and then raise the name. Because the
        /// Poco is written first, listeners and the handler above already read the new value.
        /// </summary>
        public int Id
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<int>.Default.Equals(Poco.Id, value))
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Id");
                }
            }
            get
            {
                return Poco.Id;
            }
        }
        /// <summary>
        /// String comparison is ordinal and case-sensitive. Changing "meyer" to "Meyer" counts as a
        /// change. Assigning null when the value is already null does nothing. Null and the empty
        /// string count as different values.
        /// </summary>
        public string LoginName
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.LoginName, value))
                {
                    Poco.LoginName = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("LoginName");
                }
            }
            get
            {
                return Poco.LoginName;
            }
        }
        public string Vorname
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.Vorname, value))
                {
                    Poco.Vorname = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Vorname");
                }
            }
            get
            {
                return Poco.Vorname;
            }
        }
        public string Nachname
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.Nachname, value))
                {
                    Poco.Nachname = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Nachname");
                }
            }
            get
            {
                return Poco.Nachname;
            }
        }
        public string Titel
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.Titel, value))
                {
                    Poco.Titel = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Titel");
                }
            }
            get
            {
                return Poco.Titel;
            }
        }
        /// <summary>
        /// Boolean setters also raise the matching _EnumText name, because that text is computed
        /// from the flag and has no setter of its own.
        /// </summary>
        public bool Aktiv
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<bool>.Default.Equals(Poco.Aktiv, value))
                {
                    Poco.Aktiv = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Aktiv");
                    RaisePropertyChanged("Aktiv_EnumText");
                }
            }
            get
            {
                return Poco.Aktiv;
            }
        }
        /// <summary>
        /// Yields "Nein" for false and "Ja" for anything else. It is recomputed on each read and is
        /// never stored.
        /// </summary>
        public string Aktiv_EnumText { get { return (Aktiv == false ? "Nein" : "Ja"); } }

        public bool IstSuperuser
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<bool>.Default.Equals(Poco.IstSuperuser, value))
                {
                    Poco.IstSuperuser = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("IstSuperuser");
                    RaisePropertyChanged("IstSuperuser_EnumText");
                }
            }
            get
            {
                return Poco.IstSuperuser;
            }
        }
        public string IstSuperuser_EnumText { get { return (IstSuperuser == false ? "Nein" : "Ja"); } }

        public bool Rechnungskontrolle
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<bool>.Default.Equals(Poco.Rechnungskontrolle, value))
                {
                    Poco.Rechnungskontrolle = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Rechnungskontrolle");
                    RaisePropertyChanged("Rechnungskontrolle_EnumText");
                }
            }
            get
            {
                return Poco.Rechnungskontrolle;
            }
        }
        public string Rechnungskontrolle_EnumText { get { return (Rechnungskontrolle == false ? "Nein" : "Ja"); } }

        public bool Rueckstaende
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<bool>.Default.Equals(Poco.Rueckstaende, value))
                {
                    Poco.Rueckstaende = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Rueckstaende");
                    RaisePropertyChanged("Rueckstaende_EnumText");
                }
            }
            get
            {
                return Poco.Rueckstaende;
            }
        }
        public string Rueckstaende_EnumText { get { return (Rueckstaende == false ? "Nein" : "Ja"); } }

        public bool Rueckrufe
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<bool>.Default.Equals(Poco.Rueckrufe, value))
                {
                    Poco.Rueckrufe = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Rueckrufe");
                    RaisePropertyChanged("Rueckrufe_EnumText");
                }
            }
            get
            {
                return Poco.Rueckrufe;
            }
        }
        public string Rueckrufe_EnumText { get { return (Rueckrufe == false ? "Nein" : "Ja"); } }

        public bool Aktionen
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<bool>.Default.Equals(Poco.Aktionen, value))
                {
                    Poco.Aktionen = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Aktionen");
                    RaisePropertyChanged("Aktionen_EnumText");
                }
            }
            get
            {
                return Poco.Aktionen;
            }
        }
        public string Aktionen_EnumText { get { return (Aktionen == false ? "Nein" : "Ja"); } }

        public string LastLoginHDVersion
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.LastLoginHDVersion, value))
                {
                    Poco.LastLoginHDVersion = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("LastLoginHDVersion");
                }
            }
            get
            {
                return Poco.LastLoginHDVersion;
            }
        }
        /// <summary>
        /// Nullable comparison treats two nulls as equal, and treats null and any date as unequal.
        /// Clearing a timestamp that is already null therefore raises nothing.
        /// </summary>
        public DateTime? LastLoginTimestamp
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<DateTime?>.Default.Equals(Poco.LastLoginTimestamp, value))
                {
                    Poco.LastLoginTimestamp = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("LastLoginTimestamp");
                }
            }
            get
            {
                return Poco.LastLoginTimestamp;
            }
        }
        /// <summary>
        /// These values are read-only and taken from the Poco. Their notifications come only from
        /// the permission handler above.
        /// </summary>
        public bool HasAccessRechnungskontrolle { get { return Poco.HasAccessRechnungskontrolle; } }

        public bool HasAccessRueckstaende { get { return Poco.HasAccessRueckstaende; } }

        public bool HasAccessRueckrufe { get { return Poco.HasAccessRueckrufe; } }

        public bool HasAccessAktionen { get { return Poco.HasAccessAktionen; } }

        /// <summary>
        /// Returns false for null. It also returns false for any object whose runtime type is not
        /// exactly this type, including subclasses. The &amp;&amp; short-circuit runs the type
        /// check before the cast, so the cast only runs on a matching object. The final key
        /// comparison is left to the Poco's EqualsKey.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other)
        {
            return other != null && 
                other.GetType() == GetType() &&
                ((UserVM)other).Poco.EqualsKey(Poco);
        }

        /// <summary>
        /// Speichert, ob das Model während der Filterung bearbeitet wurde.
        /// </summary>
        public bool EditedWhileFilterActive { get; set; } = false;
    }
}
