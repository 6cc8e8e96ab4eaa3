/*
 * Binds the single theme setting of an EinstellungenLokalPoco and writes to the poco only when the
 * enum value actually changes.
 */
using System.Collections.Generic;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// ViewModel zum Bearbeiten der EinstellungenPoco
    /// der gleichzeitigen Einstellungen
    /// </summary>
    public class EinstellungenLokalVM : BackedViewModel<EinstellungenLokalPoco>
    {
        public EinstellungenLokalVM() : this(new EinstellungenLokalPoco())
        {
        }

        public EinstellungenLokalVM(EinstellungenLokalPoco poco) : base(poco)
        {
        }

        /// <summary>
        /// Enum equality compares the underlying values, so assigning the current theme skips
        /// recalculation and notification.
        /// </summary>
        public GuiThemeEnum RechnungskontrolleTheme
        {
            get { return Poco.RechnungskontrolleTheme; }
            set
            {
                if (!EqualityComparer<GuiThemeEnum>.Default.Equals(Poco.RechnungskontrolleTheme, value))
                {
                    Poco.RechnungskontrolleTheme = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }
    }
}
