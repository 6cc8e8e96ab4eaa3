/*
 * Represents one entry of a multi-select combobox. Each entry holds a reference to the full list
 * of entries. Setting IsCheckedUI stores the flag, joins the Kurz codes of every checked entry and
 * writes that string into Selected on all entries, so any entry can display the combined
 * selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

public class MultiComboboxDisplayClass : INotifyPropertyChanged
{
    public bool IsChecked { get; set; }
    public string Kurz { get; set; }
    public string Bezeichnung { get; set; }

    private string _Selected;
    public string Selected
    {
        get { return _Selected; }
        set { _Selected = value; RaisePropertyChanged("Selected"); }
    }
    public List<MultiComboboxDisplayClass> FullList { get; set; }


    public bool IsCheckedUI
    {
        get { return IsChecked; }
        set
        {
            IsChecked = value;
            RaisePropertyChanged("IsChecked");

            // If the checked entries have Kurz "A" and "C", this gives "AC". FullList must be set
            // before IsCheckedUI is assigned.
            Selected = string.Join("", FullList.Where(n => n.IsChecked).Select(n => n.Kurz).ToArray()).Trim();

            FullList.ForEach(n => { n.Selected = Selected; });

            RaisePropertyChanged("IsCheckedUI");
        }
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    public void RaiseAllPropertyChanged()
    {
        // An empty property name tells WPF bindings that all properties have changed.
        RaisePropertyChanged("");
    }
    protected void RaisePropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

}
