/*
 * Wraps any Content object as a list box entry. Display text, secondary text, tooltip,
 * strikethrough, disabled state, colors and sort order come from Content by reflection or from
 * delegates the caller supplies. Filter scores the entry against a search text, either through a
 * caller-supplied delegate or through built-in exact, prefix and word matching.
 * TheBaseSpecialElement is a derived entry with its own label and fixed order, and the base Order
 * getter checks for it first. Change notifications are raised only for Background and, in the
 * derived class, BezeichnungGesamt.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace QUAVABEX.UI.Controls.InputFields
{
    /// <summary>
    /// Content must be set before DisplayMember2 (with a two-part property name),
    /// DisplayMember2ToolTip (with a name set) or EntityKey is read, because those dereference it
    /// without a null check.
    /// </summary>
    public class PflegeListBoxItem : INotifyPropertyChanged
    {
        /// <summary>
        /// When set, Filter returns this delegate's result unchanged and skips its own null check
        /// and scoring.
        /// </summary>
        public delegate int dlgDoSearch(object obj, string DisplayMember, string search);
        public dlgDoSearch SearchFunctionOverride { get; set; }
        public int? OrderOverride { get; set; }
        /// <summary>
        /// These two fields cache the reflective lookup of Content's Order property so that it runs
        /// only once per item.
        /// </summary>
        bool _getOrderChecked = false;
        MethodInfo _getOrder;

        /// <summary>
        /// Tries four sources in turn: the special element's field, OrderOverride, Content's own
        /// Order property, and finally DefaultOrder, which is 0 if never set.
        /// </summary>
        public int Order
        {
            get
            {
                if (this is TheBaseSpecialElement)
                    return ((TheBaseSpecialElement)this).Order;

                if (OrderOverride != null)
                    return (int)OrderOverride;

                // The lookup runs only on the first read. If Content is null then, or is replaced
                // later, Content is not inspected again and the cached result stays.
                if (!_getOrderChecked)
                {
                    _getOrderChecked = true;
                    if (Content != null)
                    {
                        if (Content.GetType().GetProperties().Any(n => n.Name == "Order"))
                            _getOrder = Content.GetType().GetProperty("Order").GetAccessors()[0];
                    }
                }

                // The (int) cast unboxes, so Content's Order property must yield an int.
                if (_getOrder != null)
                    return (int)_getOrder.Invoke(Content, null);

                return _OrderDefault;
            }
        }

        int _OrderDefault;

        public int DefaultOrder
        {
            set { _OrderDefault = value; }
        }

        public string DisplayMember
        {
            get
            {
                if (Content != null)
                    return Content.ToString();
                return "";
            }
        }

        public Visibility DisplayMember2Visibility
        {
            get
            {
                var dm2 = DisplayMember2;

                if (!string.IsNullOrWhiteSpace(dm2))
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public string DisplayMember2
        {
            get
            {
                if (string.IsNullOrEmpty(DisplayMemberPropertyName))
                    return "";

                // For example, "Name Kurz" splits into two parts and reads Content's string
                // property Kurz. "Name" alone, or three parts, gives "".
                if (DisplayMemberPropertyName.Contains(' '))
                {
                    var elements = DisplayMemberPropertyName.Split(' ');
                    if (elements.Length == 2)
                        return (string)Content.GetType().GetProperty(elements[1]).GetAccessors()[0].Invoke(Content, null);
                    else
                        return "";
                }
                else
                    return "";
            }
        }

        public string DisplayMember2ToolTip
        {
            get
            {
                if (string.IsNullOrEmpty(DisplayMember2ToolTipPropertyName))
                    return "";

                // The named property must exist on Content and hold a string, or the lookup or
                // cast fails.
                return (string)Content.GetType().GetProperty(DisplayMember2ToolTipPropertyName).GetAccessors()[0].Invoke(Content, null);
            }
        }

        public TextDecorationCollection TextDecorations
        {
            get
            {
                if (IstDurchgestrichenFunc != null && IstDurchgestrichenFunc(Content))
                    return System.Windows.TextDecorations.Strikethrough;
                return null;
            }
        }

        public Func<object, bool> IstDeaktiviertFunc { set; get; }

        public Func<object, bool> IstDurchgestrichenFunc { set; get; }

        public Func<object, bool> CheckBox1Func { set; get; }

        public Func<object, bool> CheckBox2Func { set; get; }

        public Func<object, bool> CheckBox3Func { set; get; }

        public object Content { get; set; }

        public string DisplayMemberPropertyName { set; get; }

        public string DisplayMember2ToolTipPropertyName { set; get; }

        /// <summary>
        /// Filter itself returns only NO_MATCH or the start value of a range. An override may
        /// return any value.
        /// </summary>
        public const int NO_MATCH = -1;
        public const int MATCH_RANGESTART = 0;
        public const int MATCH_RANGEEND = 10000;
        public const int EXACT_MATCH_RANGESTART = 20000;
        public const int EXACT_MATCH_RANGEEND = 30000;
        public const int START_MATCH_RANGESTART = 40000;
        public const int START_MATCH_RANGEEND = 50000;

        string _Search;
        public int Filter(string search)
        {
            if (SearchFunctionOverride != null)
                return SearchFunctionOverride(Content, DisplayMember, search);

            if (Content == null)
                return NO_MATCH;

            // search must not be null. It is lowercased so that it compares against the lowercased
            // DisplayMember and _Search.
            search = search.ToLower();

            if (DisplayMember != null && DisplayMember.ToLower() == search)
                return EXACT_MATCH_RANGESTART;

            // For example, DisplayMember "Müller" and search "MÜL" give 40000. An empty search
            // matches every non-null DisplayMember here.
            if (DisplayMember != null && DisplayMember.ToLower().StartsWith(search))
                return START_MATCH_RANGESTART;

            // Built once on the first word-match attempt, so later changes to Content's strings
            // are not seen.
            if (_Search == null)
                _Search = GetSearchString(this);

            // Every space-separated term must occur somewhere. For example, "max ber" against "max
            // muster berlin " returns 0, but "max hamburg" returns NO_MATCH.
            var seps = search.Split(' ');

            foreach (var sep in seps)
            {
                if (!_Search.Contains(sep))
                    return NO_MATCH;
            }

            return MATCH_RANGESTART;
        }

        /// <summary>
        /// Joins all readable string properties of the object, or of a PflegeListBoxItem's Content,
        /// into one lowercased text, each value followed by a space.
        /// </summary>
        public static string GetSearchString(object c)
        {

            object content = c;
            if (c is PflegeListBoxItem)
                content = (c as PflegeListBoxItem).Content;

            string suche = "";

            foreach (var p in content.GetType().GetProperties())
            {
                if (p.PropertyType == typeof(string) && p.CanRead)
                {
                    string value = (string)p.GetAccessors()[0].Invoke(content, null);

                    // A null value adds only the space.
                    suche += value + " ";
                }
            }
            suche = suche.ToLower();
            return suche;
        }

        public string EntityKey
        {
            get
            {
                // For example, a Content of type Kunde looks for a property KundeNr. If none
                // exists, the result is null.
                string entityName = Content.GetType().Name;
                entityName += "Nr";

                var property = Content.GetType().GetProperties().FirstOrDefault(n => n.Name == entityName);

                if (property != null)
                    return property.GetAccessors()[0].Invoke(Content, null).ToString();
                else
                    return null;
            }
        }

        public bool istDeaktiviert
        {
            get
            {
                if (IstDeaktiviertFunc != null)
                    return IstDeaktiviertFunc(Content);
                return false;
            }
        }

        Brush _istDeaktiviertColor = Brushes.Black;
        public Brush istDeaktiviertColor
        {
            get { return _istDeaktiviertColor; }
            set { _istDeaktiviertColor = value; }
        }

        Brush _background = Brushes.White;

        public Brush Background
        {
            get { return _background; }
            set { _background = value; RaisePropertyChanged("Background"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            var eh = PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public int IdTag { set; get; }

    }

    public class TheBaseSpecialElement : PflegeListBoxItem, INotifyPropertyChanged
    {
        string _Bezeichnung;
        /// <summary>
        /// This field hides the base Order property. The base getter casts to this type to read it.
        /// </summary>
        public int Order;

        public TheBaseSpecialElement(string bezeichnung, int order)
        {
            _Bezeichnung = bezeichnung;
            Order = order;
        }

        /// <summary>
        /// This event hides the base event and passes its handlers on to it, so Background and
        /// BezeichnungGesamt changes both reach them.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        public string BezeichnungGesamt
        {
            set
            {
                _Bezeichnung = value;
                NotifyPropertyChanged("BezeichnungGesamt");
            }
            get { return _Bezeichnung; }
        }

        /// <summary>
        /// This hides the base DisplayMember without being virtual. Code working through a
        /// PflegeListBoxItem reference, including Filter, still uses Content.ToString(). Since the
        /// constructor leaves Content null, Filter returns NO_MATCH unless Content or
        /// SearchFunctionOverride is set.
        /// </summary>
        public string DisplayMember
        {
            get { return BezeichnungGesamt; }
        }

        /// <summary>
        /// Like DisplayMember, this applies only through a TheBaseSpecialElement reference. Through
        /// the base type, IstDeaktiviertFunc is still used.
        /// </summary>
        public new bool istDeaktiviert
        {
            get { return false; }
        }

        public override string ToString()
        {
            return BezeichnungGesamt;
        }

        public string SuchText()
        {
            return BezeichnungGesamt;
        }

        public string Text()
        {
            return BezeichnungGesamt;
        }

        /// <summary>
        /// This routes through the base RaisePropertyChanged, so handlers added through either
        /// event receive the notification.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            RaisePropertyChanged(info);
        }
    }
}
