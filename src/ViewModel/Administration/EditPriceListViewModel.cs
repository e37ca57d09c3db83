/*
 * Edits the server table "pricelist" as PriceListItemModel rows through the shared table editor.
 */
using WinUI.Models.EntityData;

namespace WinUI.ViewModel.Administration
{
    /// <summary>
    /// Прайс-лист филиала.
    /// </summary>
    public class EditPriceListViewModel : EditTableViewModel<PriceListItemModel>
    {
        public EditPriceListViewModel() : base("pricelist")
        {
        }
    }
}
