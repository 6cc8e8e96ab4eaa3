/*
 * Presents a supplier poco as a bindable view model. Its three string properties read from and
 * write to the wrapped LieferantPoco, and each effective change recalculates and then notifies.
 * The parameterless constructor wraps a fresh empty poco, and the other constructor wraps a given
 * one without child objects.
 */
using System.Collections.Immutable;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// Holds no state of its own. Every value lives in the wrapped poco.
    /// </summary>
    public class LieferantVM : BackedViewModel<LieferantPoco>
    {
        /// <summary>
        /// Benötigt für das WPF-Designer ohne Daten.
        /// </summary>
        public LieferantVM() : this(new LieferantPoco())
        {
        }

        /// <summary>
        /// Benötigt für direktes Laden aus Poco ohne weitere Kindobjekte.
        /// </summary>
        public LieferantVM(LieferantPoco poco) : base(poco)
        {
        }
        #region für alle
        public string LieferantName
        {
            get => Poco.LieferantName;
            set
            {
                // An equal value, including null replaced by null, leaves the poco untouched and
                // raises nothing. A real change writes the poco, recalculates, and only then
                // notifies.
                if (!Equals(Poco.LieferantName, value))
                {
                    Poco.LieferantName = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(LieferantName));
                }
            }
        }

        public string GHKennung
        {
            get => Poco.GHKennung;
            set
            {
                if (!Equals(Poco.GHKennung, value))
                {
                    Poco.GHKennung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(GHKennung));
                }
            }
        }

        public string IDF
        {
            get => Poco.IDF;
            set
            {
                // The same guard applies here, so only a value that differs by string content
                // triggers the write and the notification.
                if (!Equals(Poco.IDF, value))
                {
                    Poco.IDF = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(IDF));
                }
            }
        }
    }
}
#endregion
