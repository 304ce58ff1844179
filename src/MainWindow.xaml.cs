/*
 * Drives a WPF window that connects to a database server, lists its namespaces and opens dialogs
 * to edit, upgrade, hash passwords for or update feature roles of a chosen namespace. Services are
 * resolved once from the MEF container in the constructor, and a connection factory is initialised
 * from the server fields before the namespace lists are loaded. Remote clients are loaded either
 * from typed credentials or from dropped data, and one of them can then be imported as a local
 * namespace. A list of named workspace directories is kept as JSON in user settings and handed to
 * the dialogs sorted by name descending. The password and the workspace list reach disk only when
 * the window closes.
 */
using database.tools.dev.Startup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using database.tools.dev.core.Models;
using Xceed.Wpf.Toolkit;
using database.tools.dev.core.Interfaces.DAL;
using database.tools.dev.Dialogs;
using database.tools.dev.core.Interfaces.Business.Services;
using database.tools.dev.core.Models.ClientService;
using Newtonsoft.Json;
using database.tools.dev.Models;

namespace database.tools.dev
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Resolved once in the constructor from the MEF container; GetExportedValue throws if the
        /// scanned assemblies export no part, or more than one, for a contract.
        /// </summary>
        private readonly IDatabaseConnectionService _databaseConnectionService;
        private readonly IDatabaseUpgradeService _databaseUpgradeService;
        private readonly INamespaceService _namespaceService;
        private readonly IUserService _userService;

        public MainWindow()
        {
            // The first access to Container runs its static constructor, which scans the
            // assemblies. These lookups come before InitializeComponent, so every service exists
            // before any control event can use it.
            _databaseConnectionService = MefDepdencyContainer.Container.GetExportedValue<IDatabaseConnectionService>();
            _databaseUpgradeService = MefDepdencyContainer.Container.GetExportedValue<IDatabaseUpgradeService>();
            _namespaceService = MefDepdencyContainer.Container.GetExportedValue<INamespaceService>();
            _userService = MefDepdencyContainer.Container.GetExportedValue<IUserService>();

            this.InitializeComponent();

            // PasswordBox.Password is not a dependency property, so the stored password is set in
            // code here and written back in OnClosed. It must be set before Initialise, which
            // connects only when the password is non-empty.
            passwordBox.Password = MySettings.Default.Pass;
            Initialise();
        }

        /// <summary>
        /// Runs from the constructor and from the Connect button. Workspaces are always reloaded
        /// from settings. The factory is initialised and namespaces are loaded only when the
        /// server, user, password and control database fields are all non-empty, so a blank field
        /// leaves the namespace grids unchanged. Because this is async void, it must catch its own
        /// exceptions, which would otherwise be rethrown on the UI dispatcher.
        /// </summary>
        private async void Initialise()
        {
            busyConnecting.IsBusy = true;

            try
            {
                RefreshTFSWorkSpaces();
                if (!string.IsNullOrEmpty(this.txtServer.Text) && !string.IsNullOrEmpty(this.txtUser.Text) && !string.IsNullOrEmpty(passwordBox.Password) && !string.IsNullOrEmpty(this.txtDFControl.Text))
                {
                    await MefDepdencyContainer.Container.GetExportedValue<IDatabaseConnectionFactory>()
                        .Initialise(this.txtServer.Text, this.txtDFControl.Text, this.txtUser.Text, this.passwordBox.Password);

                    await RefreshNamespaces();
                }
            }
            catch (Exception ex)
            {
                // A failed connect or load clears the namespace grid, so rows from an earlier
                // connection are not shown as current.
                busyConnecting.IsBusy = false;
                Xceed.Wpf.Toolkit.MessageBox.Show(this, ex.ToString(), "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
                dgNamespaces.ItemsSource = null;
                dgNamespaces.SelectedItem = null;
            }
            finally
            {
                busyConnecting.IsBusy = false;
            }
        }

        /// <summary>
        /// Each list gets the result of its own GetNamespaces call, and each selection is cleared
        /// so no row stays selected that may no longer exist. Initialise calls RefreshTFSWorkSpaces
        /// first, which focuses its own tab, so focusing here leaves the namespaces tab in front
        /// after a successful connect.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshNamespaces()
        {
            this.dgNamespaces.ItemsSource = await this._namespaceService.GetNamespaces();
            dgNamespaces.SelectedItem = null;

            this.lvNamespaces.ItemsSource = await this._namespaceService.GetNamespaces();
            this.lvNamespaces.SelectedItem = null;

            tabNamespaces.Focus();
        }

        private void RefreshTFSWorkSpaces()
        {
            // The setting holds the JSON written by btnTFSWorkSpacesSave_Click, and its default is
            // empty, which gives an empty grid. Either way the grid ends up holding a List, which
            // GetTFSWorkSpaceModels and dgTFSWorkSpaces_Delete_Click read back as IEnumerable of
            // TFSWorkSpaceModel.
            string tfsWorkSpaces = MySettings.Default.TFSWorkSpaces;
            if (string.IsNullOrEmpty(tfsWorkSpaces))
            {
                this.dgTFSWorkSpaces.ItemsSource = new List<TFSWorkSpaceModel>();
            }
            else
            {
                this.dgTFSWorkSpaces.ItemsSource = JsonConvert
                    .DeserializeObject<IEnumerable<TFSWorkSpaceModel>>(tfsWorkSpaces)
                    .ToList();
            }
            dgTFSWorkSpaces.SelectedItem = null;
            tabTFSWorkSpaces.Focus();
        }

        /// <summary>
        /// Shared by the Connect button and the drop target. The delegate supplies the clients,
        /// while this method owns the busy indicator, the error box and the panel switch. The
        /// switch to the client grid and the Disconnect button happens only after the delegate
        /// succeeds; on failure the drop panel stays visible. btnDisconnectRemoteNamespaces_Click
        /// reverses the switch.
        /// </summary>
        private async void LoadRemoteClients(Func<System.Threading.Tasks.Task<IEnumerable<ClientModel>>> getClientModels)
        {
            try
            {
                busyConnecting.IsBusy = true;
                this.dgRemoteClients.ItemsSource = await getClientModels();
                dgRemoteClients.SelectedItem = null;

                this.btnConnectRemoteNamespaces.Visibility = Visibility.Hidden;
                this.btnDisconnectRemoteNamespaces.Visibility = Visibility.Visible;
                this.dpImportNamespace.Visibility = Visibility.Hidden;
                this.dgRemoteClients.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                busyConnecting.IsBusy = false;
                Xceed.Wpf.Toolkit.MessageBox.Show(this, ex.ToString(), "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                busyConnecting.IsBusy = false;
            }
        }

        /// <summary>
        /// Returns the grid's workspaces sorted by Name descending, so A, C, B becomes C, B, A. It
        /// returns an empty array when the grid has no list or no rows, so callers never get null.
        /// The sort is lazy and runs each time the result is enumerated.
        /// </summary>
        private IEnumerable<TFSWorkSpaceModel> GetTFSWorkSpaceModels()
        {
            var tfsWorkSpaceModels = this.dgTFSWorkSpaces.ItemsSource as IEnumerable<TFSWorkSpaceModel>;
            if (tfsWorkSpaceModels != null && tfsWorkSpaceModels.Any())
            {
                return tfsWorkSpaceModels.OrderByDescending(obj => obj.Name);
            }
            return new TFSWorkSpaceModel[0];
        }

        /// <summary>
        /// Save writes every user-scoped setting, so the workspace JSON set by
        /// btnTFSWorkSpacesSave_Click is written here along with the password.
        /// </summary>
        protected override void OnClosed(EventArgs args)
        {
            base.OnClosed(args);

            MySettings.Default.Pass = passwordBox.Password;
            MySettings.Default.Save();
        }

        #region Local Server
        private void btnConnect_Click(object sender, RoutedEventArgs args)
        {
            this.Initialise();
        }

        private void btnUpgradeDFControl_Click(object sender, RoutedEventArgs args)
        {
            // Built from the local fields as they read now, not from the values the factory was
            // initialised with, so edits made since the last Connect take effect. The dialog
            // result is not used, and the namespace lists are not refreshed.
            var dbConnectionString = this._databaseConnectionService.GetDatabaseConnectionString(null, this.txtServer.Text, this.txtDFControl.Text, this.txtUser.Text, this.passwordBox.Password);
            new UpgradeDatabaseDialog(this, dbConnectionString, this.txtDFControl.Text, this.GetTFSWorkSpaceModels()).ShowDialog();
        }
        #endregion

        #region Namespaces
        private void btnConnectRemoteNamespaces_Click(object sender, RoutedEventArgs args)
        {
            // The lambda reads the remote fields when LoadRemoteClients invokes it, after the busy
            // indicator is on.
            this.LoadRemoteClients(async () => { return await this._namespaceService.GetClients(this.txtRemoteServer.Text, txtRemoteDatabase.Text, this.txtRemoteUser.Text, this.passwordBoxRemote.Password); });
        }

        private async void btnImportRemoteNamespace_Click(object sender, RoutedEventArgs args)
        {
            // Importing needs a row selected in the remote client grid; without one the click does
            // nothing. The remote server and database fields are read again here, so they must
            // still name the source the clients came from, which the drop handler fills in.
            if (this.dgRemoteClients.SelectedItem is ClientModel clientModel)
            {
                try
                {
                    var namespaceModel = await this._namespaceService.AddNamespace(clientModel, txtRemoteServer.Text, txtRemoteDatabase.Text, txtRemoteUser.Text, passwordBoxRemote.Password);

                    // A null model means the service did not add the namespace, and the lists are
                    // left as they are.
                    if (namespaceModel == null)
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show($"Could not import namespace '{clientModel.Namespace}'!", "Error Importing Namespace", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Refreshed before the dialog opens so the new namespace is already in the
                    // grid; the dialog's result is not checked.
                    await this.RefreshNamespaces();
                    new NamespaceDialog(this, namespaceModel, this.GetTFSWorkSpaceModels()).ShowDialog();
                }
                catch (Exception ex)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(ex.ToString(), "Error Importing Namespace", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
        private async void btnNewNamesapce_Click(object sender, RoutedEventArgs args)
        {
            var namespaceDialog = new NamespaceDialog(this, this.GetTFSWorkSpaceModels());
            // ShowDialog returns a nullable bool, and the null-coalescing treats null as accepted,
            // so only an explicit false skips the refresh. The dialog handlers below use the same
            // pattern.
            if (namespaceDialog.ShowDialog() ?? true)
            {
                await this.RefreshNamespaces();
            }
        }

        private async void dgNamespaces_MouseDoubleClick(object sender, MouseButtonEventArgs args)
        {
            // The sender must be a DataGrid whose selected item is a NamespaceModel; otherwise
            // nothing happens.
            if (sender is DataGrid dataGrid && dataGrid.SelectedItem is NamespaceModel namespaceModel)
            {
                var namespaceDialog = new NamespaceDialog(this, namespaceModel, this.GetTFSWorkSpaceModels());
                if (namespaceDialog.ShowDialog() ?? true)
                {
                    await this.RefreshNamespaces();
                }
            }
        }

        private async void dgNamespaces_Delete_Click(object sender, RoutedEventArgs args)
        {
            if (this.dgNamespaces.SelectedItem is NamespaceModel namespaceModel)
            {
                MessageBoxResult messageBoxResult = Xceed.Wpf.Toolkit.MessageBox.Show($"Are you sure you wish to delete the namespace '{namespaceModel.Namespace}' from your local environment?", "Delete Namespace", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    // DeleteNamespace returns whether the namespace was removed. The lists are
                    // reloaded only on true; otherwise the row stays and a warning is shown.
                    if (await this._namespaceService.DeleteNamespace(namespaceModel.Namespace))
                    {
                        await RefreshNamespaces();
                    }
                    else
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show($"Could not delete namespace '{namespaceModel.Namespace}'!", "Error Deleting Namespace", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        private async void dgNamespaces_Upgrade_Click(object sender, RoutedEventArgs args)
        {
            var upgradeDialog = new UpgradeDatabaseDialog(this, this.dgNamespaces.SelectedItem as NamespaceModel, this.GetTFSWorkSpaceModels());
            if (upgradeDialog.ShowDialog() ?? true)
            {
                await this.RefreshNamespaces();
            }
        }

        private async void dgNamespaces_HashPasswords_Click(object sender, RoutedEventArgs args)
        {
            var hashPasswordsDialog = new HashPasswordsDialog(this, this.dgNamespaces.SelectedItem as NamespaceModel);
            if (hashPasswordsDialog.ShowDialog() ?? true)
            {
                await this.RefreshNamespaces();
            }
        }

        private async void dgNamespaces_UpdateFeatureRoles_Click(object sender, RoutedEventArgs args)
        {
            var updateFeatureRolesDialog = new UpdateFeatureRolesDialog(this, this.dgNamespaces.SelectedItem as NamespaceModel);
            if (updateFeatureRolesDialog.ShowDialog() ?? true)
            {
                await this.RefreshNamespaces();
            }
        }

        private async void dgNamespaces_View_Click(object sender, RoutedEventArgs args)
        {
            var namespaceDialog = new NamespaceDialog(this, this.dgNamespaces.SelectedItem as NamespaceModel, this.GetTFSWorkSpaceModels());
            if (namespaceDialog.ShowDialog() ?? true)
            {
                await this.RefreshNamespaces();
            }
        }
        #endregion

        #region Remote Server
        private void dpImportNamespace_Drop(object sender, DragEventArgs args)
        {
            LoadRemoteClients(async () =>
            {
                // GetClientsFromEmail is called before the lambda's first await, so args.Data is
                // read while the drop event is still being handled. The result carries server and
                // database names, which are copied into the remote fields so that a later import
                // uses the same source.
                var importedClientModels = await this._namespaceService.GetClientsFromEmail(args.Data, this.txtRemoteUser.Text, this.passwordBoxRemote.Password);
                txtRemoteDatabase.Text = importedClientModels.DatabaseName;
                txtRemoteServer.Text = importedClientModels.ServerName;
                return importedClientModels;
            });
        }

        private void dpImportNamespace_DragEnter(object sender, DragEventArgs args)
        {
            args.Effects = DragDropEffects.Move;
        }

        private void btnDisconnectRemoteNamespaces_Click(object sender, RoutedEventArgs args)
        {
            this.btnDisconnectRemoteNamespaces.Visibility = Visibility.Hidden;
            this.btnConnectRemoteNamespaces.Visibility = Visibility.Visible;
            this.dgRemoteClients.Visibility = Visibility.Hidden;
            this.dpImportNamespace.Visibility = Visibility.Visible;
            // Clearing these fields means the next drop must supply them again, or they must be
            // retyped before Connect.
            this.txtRemoteDatabase.Text = string.Empty;
            this.txtRemoteServer.Text = string.Empty;
        }
        #endregion

        /// <summary>
        /// An empty grid is written as an empty list, so a removed last workspace stays removed.
        /// </summary>
        private void btnTFSWorkSpacesSave_Click(object sender, RoutedEventArgs args)
        {
            var tfsWorkSpaceModels = this.GetTFSWorkSpaceModels();
            if (tfsWorkSpaceModels != null)
            {
                // This sets the setting in memory; the Save call in OnClosed writes it to the user
                // config. The JSON keeps the descending Name order from GetTFSWorkSpaceModels.
                MySettings.Default.TFSWorkSpaces = JsonConvert.SerializeObject(tfsWorkSpaceModels);
            }
        }

        private void dgTFSWorkSpaces_Delete_Click(object sender, RoutedEventArgs args)
        {
            if (this.dgTFSWorkSpaces.SelectedItem is TFSWorkSpaceModel tfsWorkSpaceModel)
            {
                MessageBoxResult messageBoxResult = Xceed.Wpf.Toolkit.MessageBox.Show($"Are you sure you wish to delete the workspace '{tfsWorkSpaceModel.Name}' from your local environment?", "Delete Workspace", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    var isDeleted = false;
                    if (this.dgTFSWorkSpaces.ItemsSource is IEnumerable<TFSWorkSpaceModel> tfsWorkSpaces)
                    {
                        // ToList copies the references into a new list. TFSWorkSpaceModel does not
                        // override Equals, so Remove finds the selected row by reference.
                        // Assigning the new list as ItemsSource rebinds the grid without that row.
                        var workSpaces = tfsWorkSpaces.ToList();
                        isDeleted = workSpaces.Remove(tfsWorkSpaceModel);
                        if (isDeleted)
                        {
                            this.dgTFSWorkSpaces.ItemsSource = workSpaces;
                            // Saving straight after delete persists the removal.
                            this.btnTFSWorkSpacesSave_Click(sender, args);
                        }
                    }
                    // isDeleted is still false when the grid holds no workspace list or Remove
                    // found no match, and both cases show the same warning.
                    if (!isDeleted)
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show($"Could not delete workspace '{tfsWorkSpaceModel.Name}'!", "Error Deleting Workspace", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }
    }
}
