/*
 * Pairs any view model with a Record holding per-row marking, selection and a result id. Each
 * wrapper property reads and writes that Record and raises its own change notification.
 */
using JALRINIX.Common.Model.Poco;
using Prism.Mvvm;

namespace JALRINIX.Client.Modules.Common
{
    public class RecordVM<VMT> : BindableBase
    {
        public VMT VM { get; }

        public Record Record { get; }

        /// <summary>
        /// Creates a fresh Record, so this path never leaves Record null.
        /// </summary>
        public RecordVM(VMT viewModel)
            : this(viewModel, new Record())
        {

        }

        public RecordVM(VMT viewModel, Record record)
        {
            VM = viewModel;
            Record = record;
        }

        public bool MarkedRecord
        {
            get { return Record.MarkedRecord; }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                Record.MarkedRecord = value;
                RaisePropertyChanged(nameof(MarkedRecord));
            }
        }

        public bool SelectedRecord
        {
            get { return Record.SelectedRecord; }
            set
            {
                Record.SelectedRecord = value;
                RaisePropertyChanged(nameof(SelectedRecord));
            }
        }

        public int ResultRecordId
        {
            get { return Record.ResultRecordId; }
            set
            {
                Record.ResultRecordId = value;
                RaisePropertyChanged(nameof(ResultRecordId));
            }
        }
    }
}
