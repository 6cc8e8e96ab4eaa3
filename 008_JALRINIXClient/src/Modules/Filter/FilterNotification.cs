using JALRINIX.Common.Model.Poco;
using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.Filter {
  /// <summary>
  /// Passes the default and the applied filter of a list to the filter dialog, with the labels
  /// and availability of its options; a confirmed dialog hands the chosen filter back in Result.
  /// </summary>
  public class FilterNotification : Confirmation {
    public FilterPoco FilterDefault { get; set; }
    public FilterPoco FilterApplied { get; set; }
    public FilterPoco Result { get; set; }
    public bool CustomFilter1Enabled { get; set; } = true;
    public bool CustomFilter2Enabled { get; set; }
    public string CustomFilter1Text { get; set; }
    public string CustomFilter2Text { get; set; }
    public string DateFilterDisabledText { get; set; }
  }
}
