/*
 * One entry of a branch price list: an identifier, a name and a decimal price.
 */
using System;

namespace WinUI.Models.EntityData
{
    /// <summary>
    /// Позиция прайс-листа филиала.
    /// </summary>
    public class PriceListItemModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public decimal Price { get; set; }
    }
}
