/*
 * Loads one server table into an observable collection when constructed, and SaveCommand sends the
 * whole collection back. The subclass's table name is the key for both calls. A failed load leaves
 * an empty collection and shows a warning, so the view still opens. A failed save shows a warning
 * and keeps the edited rows.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using WinUI.Communication;
using WinUI.Utils;

namespace WinUI.ViewModel.Administration
{
    /// <summary>
    /// Таблица филиала на сервере: строки загружаются при создании и сохраняются обратно целиком
    /// (с добавленными, изменёнными и удалёнными строками).
    /// </summary>
    public abstract class EditTableViewModel<T>
    {
        private readonly string _table;

        protected EditTableViewModel(string table)
        {
            _table = table;
            SaveCommand = new RelayCommand(Save);

            try
            {
                // Runs synchronously in the constructor, so creating the view model waits for the
                // server.
                Rows = new ObservableCollection<T>(ServerConnector.GetTable<T>(table));
            }
            catch (Exception ex)
            {
                Rows = new ObservableCollection<T>();
                PopupMessageManager.Warning("Не удалось загрузить таблицу с сервера «" + App.ServerUrl + "».\n" + ex.Message);
            }
        }

        public ObservableCollection<T> Rows { get; }

        public ICommand SaveCommand { get; }

        private void Save()
        {
            try
            {
                // After a failed load Rows is empty, so saving then sends an empty list for the
                // table.
                ServerConnector.SaveTable(_table, Rows.ToList());
                PopupMessageManager.Info("Таблица сохранена.");
            }
            catch (Exception ex)
            {
                PopupMessageManager.Warning("Не удалось сохранить таблицу на сервере «" + App.ServerUrl + "».\n" + ex.Message);
            }
        }
    }
}
