/*
 * Edits the server table "diagnoses" as DiagnosisModel rows, using the shared load and save
 * behaviour.
 */
using WinUI.Models.EntityData;

namespace WinUI.ViewModel.Administration
{
    /// <summary>
    /// Диагнозы филиала.
    /// </summary>
    public class EditDiagnosesViewModel : EditTableViewModel<DiagnosisModel>
    {
        public EditDiagnosesViewModel() : base("diagnoses")
        {
        }
    }
}
