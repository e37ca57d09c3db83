/*
 * Edits the server table "users" as UserModel rows through the shared table editor.
 */
using WinUI.Models.EntityData;

namespace WinUI.ViewModel.Administration
{
    /// <summary>
    /// Пользователи филиала.
    /// </summary>
    public class EditUsersViewModel : EditTableViewModel<UserModel>
    {
        public EditUsersViewModel() : base("users")
        {
        }
    }
}
