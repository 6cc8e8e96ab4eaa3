/*
 * Contract for undo support: saving, applying and resetting an undo value, and reporting changes
 * since the last reset.
 */
namespace EvriTia
{
    public interface IUndoable
    {
        void SaveUndo();
        bool DoUndo();
        void ResetUndo();
        bool ChangedSinceLastReset();
        object GetCurrentValue();
        object UndoValue { get; set; }
    }
}
