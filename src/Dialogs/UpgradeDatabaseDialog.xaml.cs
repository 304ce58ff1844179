/*
 * Runs the external database upgrade tool against one database, using an upgrade executable and a
 * scripts folder found inside a chosen TFS workspace. The dialog is built either from a namespace,
 * whose connection string is looked up only when the upgrade starts, or from a connection string
 * and database name given directly. On initialization, the workspace list is filled and the first
 * workspace whose name appears in the namespace is preselected. An upgrade click resolves and
 * checks both paths. It then sends the service's log to the output box and its progress to the bar
 * while the upgrade runs.
 */
using database.tools.dev.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Xceed.Wpf.Toolkit;
using database.tools.dev.core.Interfaces.Business.Services;
using database.tools.dev.Startup;
using database.tools.dev.core.Interfaces.DAL.Repositories;
using database.tools.dev.dal.Repositories.LogRepository;
using database.tools.dev.core.Interfaces.Business;
using database.tools.dev.core.Models;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace database.tools.dev.Dialogs
{
    public partial class UpgradeDatabaseDialog : Window
    {
        private readonly IDatabaseConnectionRepository _databaseConnectionRepository;
        private readonly IDatabaseUpgradeService _databaseUpgradeService;
        private readonly TFSWorkSpaceModel[] _tfsWorkSpaces;
        private readonly NamespaceModel _namespaceModel;
        /// <summary>
        /// This is set only by the second constructor. When it is null or empty, the upgrade
        /// resolves the connection through the namespace instead.
        /// </summary>
        private readonly string _dbConnectionString;

        public UpgradeDatabaseDialog(Window owner, NamespaceModel namespaceModel, IEnumerable<TFSWorkSpaceModel> tfsWorkSpaces)
        {
            // Only this constructor resolves the connection repository. The other constructor
            // supplies the connection string itself, so the repository stays null there.
            _databaseConnectionRepository = MefDepdencyContainer.Container.GetExportedValue<IDatabaseConnectionRepository>();
            _databaseUpgradeService = MefDepdencyContainer.Container.GetExportedValue<IDatabaseUpgradeService>();
            // The workspaces are copied into an array once so they can be indexed when
            // preselecting a workspace.
            _tfsWorkSpaces = tfsWorkSpaces != null ? tfsWorkSpaces.ToArray() : null;
            _namespaceModel = namespaceModel;
            Owner = owner;
            InitializeComponent();

            // The title's "{databaseName}" placeholder is replaced with the namespace name.
            lblTitle.Content = lblTitle.Content.ToString().Replace("{databaseName}", namespaceModel.Namespace);
        }

        public UpgradeDatabaseDialog(Window owner, string dbConnectionString, string dbName, IEnumerable<TFSWorkSpaceModel> tfsWorkSpaces)
        {
            _databaseUpgradeService = MefDepdencyContainer.Container.GetExportedValue<IDatabaseUpgradeService>();
            _tfsWorkSpaces = tfsWorkSpaces != null ? tfsWorkSpaces.ToArray() : null;
            _dbConnectionString = dbConnectionString;
            Owner = owner;
            InitializeComponent();

            lblTitle.Content = lblTitle.Content.ToString().Replace("{databaseName}", dbName);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // With a null or empty list the combo box stays empty, and Upgrade then refuses to
            // run.
            if (_tfsWorkSpaces?.Any() == true)
            {
                cbTFSWorkSpace.ItemsSource = _tfsWorkSpaces;
                cbTFSWorkSpace.SelectedIndex = 0;

                // This is a lowercase substring match. For example, namespace "Sales_Dev" with a
                // workspace named "Dev" gives "sales_dev" containing "dev", so that workspace is
                // chosen. With no namespace, ns is empty and the first workspace stays selected.
                var ns = (_namespaceModel?.Namespace ?? string.Empty).ToLowerInvariant();
                for(int i = 0; i < _tfsWorkSpaces.Length; i++)
                {
                    var tfsWorkSpace = _tfsWorkSpaces[i];

                    if (ns.Contains(tfsWorkSpace.Name.ToLowerInvariant()))
                    {
                        cbTFSWorkSpace.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Leaving the running state hides the progress bar and shows the buttons, but it never
        /// re-enables Upgrade, so the dialog runs at most one upgrade.
        /// </summary>
        private void IsRunning(bool isRunning)
        {
            if (isRunning)
            {
                btnUpgrade.IsEnabled = false;
                pgUpgrading.Visibility = Visibility.Visible;
                gridButtons.Visibility = Visibility.Hidden;
            }
            else
            {
                pgUpgrading.Visibility = Visibility.Hidden;
                gridButtons.Visibility = Visibility.Visible;
            }
        }

        private async void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            // Both settings are joined onto the workspace directory. Path.Combine returns the
            // second part unchanged when it is rooted, so an absolute setting ignores the
            // workspace.
            var dbUpgradeExePath = MySettings.Default.UpgradeToolPath;
            var upgradeScriptsPath = MySettings.Default.UpgradeScriptsPath;
            if (cbTFSWorkSpace.SelectedItem is TFSWorkSpaceModel tfswsm)
            {
                dbUpgradeExePath = Path.Combine(tfswsm.Directory, dbUpgradeExePath);
                upgradeScriptsPath = Path.Combine(tfswsm.Directory, upgradeScriptsPath);
            }
            else
            {
                MessageBox.Show("You must select a valid TFS Work Space! If you have not added any please add them before proceeding.", "No Work Space Selected", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Both checks run before giving up, so the user sees every problem at once. The
            // extension test is case-insensitive, so "Upgrade.EXE" passes.
            bool valid = true;
            if (!File.Exists(dbUpgradeExePath) || Path.GetExtension(dbUpgradeExePath).ToLowerInvariant() != ".exe")
            {
                valid = false;
                MessageBox.Show($"'{dbUpgradeExePath}' executable does not exist, please select a valid executable.", "Invalid Executable", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            if (!Directory.Exists(upgradeScriptsPath))
            {
                valid = false;
                MessageBox.Show($"'{upgradeScriptsPath}' directory does not exist, please select a valid directory.", "Invalid Directory", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            if (valid)
            {
                pgUpgrading.Minimum = 0.0d;
                pgUpgrading.Maximum = 1.0d;
                pgUpgrading.Value = 0.0d;
                // The progress range is 0 to 1, which the service's progress callback is expected
                // to fill.
                txtOutput.Clear();
                (_databaseUpgradeService as ISetLog).SetLog(new ActionLogRepository((obj) =>
                {
                    txtOutput.AppendText(obj + Environment.NewLine);
                    txtOutput.ScrollToEnd();
                }));

                // The UI is switched before the connection lookup; a failure there or in the upgrade
                // is shown and the dialog leaves its running state.
                IsRunning(true);

                try
                {
                    // A connection string passed in directly wins. Otherwise it is fetched through
                    // the namespace's DatabaseConnectionId.
                    var dbConnectionString = _dbConnectionString;
                    if(String.IsNullOrEmpty(dbConnectionString))
                    {
                        var dbConnectionModel = await _databaseConnectionRepository.GetDatabaseConnection(_namespaceModel.DatabaseConnectionId);
                        dbConnectionString = dbConnectionModel.DatabaseConnectionString;
                    }

                    await _databaseUpgradeService.UpgradeDatabase(dbConnectionString, dbUpgradeExePath, upgradeScriptsPath, (obj)=> 
                    {
                        pgUpgrading.Value = obj;
                    });
                }
                catch (Exception ex)
                {
                    // Errors from the connection lookup and from the upgrade both end up here. The
                    // finally block then leaves the running state.
                    MessageBox.Show(this, ex.ToString(), "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    IsRunning(false);
                }
            }
        }
    }
}
