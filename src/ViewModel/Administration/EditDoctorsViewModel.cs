/*
 * Edits the server table "doctors" as DoctorModel rows through the shared table editor.
 */
using WinUI.Models.EntityData;

namespace WinUI.ViewModel.Administration
{
    /// <summary>
    /// Врачи филиала.
    /// </summary>
    public class EditDoctorsViewModel : EditTableViewModel<DoctorModel>
    {
        public EditDoctorsViewModel() : base("doctors")
        {
        }
    }
}
