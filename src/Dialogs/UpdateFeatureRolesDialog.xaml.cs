/*
 * Lets the user pick a role, tick the features it should have, and then overwrite that role's
 * feature assignments in a single save. On initialization, the roles and features of the namespace
 * are loaded, and the features are wrapped in a checkable array that the grid, the search filter
 * and the save all share. Choosing a role clears every check, fetches that role's active features,
 * checks the matching ones and unlocks the grid for editing. Saving sends only the checked
 * features with the role id. While it runs, the service's log goes to the output box and its
 * progress goes to the bar.
 */
using database.tools.dev.core.Interfaces.Business.Services;
using database.tools.dev.core.Models;
using database.tools.dev.Startup;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using database.tools.dev.core.Interfaces.Business;
using database.tools.dev.dal.Repositories.LogRepository;
using Xceed.Wpf.Toolkit;

namespace database.tools.dev.Dialogs
{
    public partial class UpdateFeatureRolesDialog : Window
    {
        private readonly INamespaceService _namespaceService;
        private readonly IFeatureService _featureService;
        private readonly NamespaceModel _namespaceModel;
        /// <summary>
        /// Features are shared as wrappers. The grid shows this array, or a filtered copy holding
        /// the same wrapper objects, so ticks made in the grid land here and are read by save. The
        /// array is null until OnInitialized has loaded the features.
        /// </summary>
        private FeatureModelDTO[] _featureModelDTOs;
        public UpdateFeatureRolesDialog(Window owner, NamespaceModel namespaceModel)
        {
            _featureService = MefDepdencyContainer.Container.GetExportedValue<IFeatureService>();
            _namespaceService = MefDepdencyContainer.Container.GetExportedValue<INamespaceService>();
            _namespaceModel = namespaceModel;
            Owner = owner;
            InitializeComponent();
        }

        /// <summary>
        /// This is async void, so the base call runs first and the code after each await resumes on
        /// the UI thread.
        /// </summary>
        protected override async void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            var roles = await _featureService.GetRoles(_namespaceModel);

            var features = await _featureService.GetFeatures(_namespaceModel);
            _featureModelDTOs = features.Select(obj => new FeatureModelDTO(obj)).ToArray();
            // Roles are wrapped so the combo box shows "ShortName (RoleId)" through ToString. They
            // are listed only once the features are loaded, so a role cannot be picked before.
            cbRoles.ItemsSource = roles.Select(obj => new RoleModelDTO(obj)).ToArray();

            UpdateFeaturesList();

            // The grid stays read-only until a role selection has loaded its checks, so no ticks
            // can be made against no role.
            dgFeatures.IsReadOnly = true;
        }

        private void UpdateFeaturesList()
        {
            // Clearing first makes the grid rebind even when the same array is assigned again. The
            // wrappers raise no change notifications, so rebinding is how new Checked values get
            // shown.
            dgFeatures.ItemsSource = null;

            var features = _featureModelDTOs;
            // This is a case-insensitive substring match on Name, which is "ShortName
            // (FeatureId)", so ids match too. For example, typing "7" keeps "Admin (17)".
            if (!String.IsNullOrEmpty(txtFeatureSearch.Text))
            {
                features = _featureModelDTOs
                    .Where(obj => obj.Name.ToLowerInvariant().Contains(txtFeatureSearch.Text.ToLowerInvariant()))
                    .ToArray();
            }
            dgFeatures.ItemsSource = features;
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (cbRoles.SelectedItem == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("You must select a role before saving!", "No Role Selected", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The progress bar runs from 0 to 1, matching the fractions the service reports.
            pgUpdating.Value = 0.0d;
            pgUpdating.Minimum = 0.0d;
            pgUpdating.Maximum = 1.0d;

            btnSave.IsEnabled = false;
            gridButtons.Visibility = Visibility.Hidden;
            pgUpdating.Visibility = Visibility.Visible;
            // The feature list is hidden and Save is disabled here, and this method never restores
            // either, so after one save only the output remains.
            gbFeatureRoleList.Visibility = Visibility.Hidden;
            gbOutput.Visibility = Visibility.Visible;
            txtOutput.Clear();

            (_featureService as ISetLog).SetLog(new ActionLogRepository((obj) =>
            {
                // Each message from the service's log becomes one line in the output box, scrolled
                // so the newest stays in view.
                txtOutput.AppendText(obj + Environment.NewLine);
                txtOutput.ScrollToEnd();
            }));

            // A role is selected, as checked above.
            var selectedRole = cbRoles.SelectedItem as RoleModelDTO;

            try
            {
                // The full wrapper array is used, not the grid's filtered list, so checked
                // features hidden by the current search are still saved.
                await _featureService.OverwriteFeatureRolesForRole(_namespaceModel,
                    _featureModelDTOs.Where(obj => obj.Checked).Select(obj => obj.FeatureModel),
                    selectedRole.RoleModel.RoleId, (progress)=>
                    {
                        pgUpdating.Value = progress;
                    });
            }
            catch (Exception ex)
            {
                // The full exception text is shown, and the finally block still brings the buttons
                // back and hides the progress bar.
                Xceed.Wpf.Toolkit.MessageBox.Show(this, ex.ToString(), "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                gridButtons.Visibility = Visibility.Visible;
                pgUpdating.Visibility = Visibility.Hidden;
            }
        }

        private void txtFeatureSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateFeaturesList();
        }

        private async void cbRoles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every check is cleared before the lookup, so a role with no active features shows
            // nothing ticked.
            foreach (var feature in _featureModelDTOs)
            {
                feature.Checked = false;
            }

            // AddedItems is empty when the selection is cleared, and in that case the grid goes
            // back to read-only.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is RoleModelDTO roleModelDTO)
            {
                var roleModel = roleModelDTO.RoleModel;
                var featureRoles = await _featureService.GetActiveFeatureRolesForRole(_namespaceModel, roleModel.RoleId);
                // Another role was picked while this lookup ran; that pick's own lookup sets the
                // checks.
                if (cbRoles.SelectedItem != roleModelDTO)
                {
                    return;
                }

                // Each active feature id ticks every wrapper with that id. Ids with no matching
                // loaded feature are ignored.
                foreach (var featureId in featureRoles.Select(obj => obj.FeatureId))
                {
                    foreach (var obj in _featureModelDTOs.Where(obj => obj.FeatureModel.FeatureId == featureId))
                    {
                        obj.Checked = true;
                    }
                }

                dgFeatures.IsReadOnly = false;
            }else
            {
                dgFeatures.IsReadOnly = true;
            }
            // Rebinding also shows the cleared or new checks.
            UpdateFeaturesList();
        }

        /// <summary>
        /// A grid row pairs one feature with its tick state. Name serves both the search and the
        /// displayed text.
        /// </summary>
        private class FeatureModelDTO
        {
            public FeatureModelDTO(FeatureModel featureModel)
            {
                Checked = false;
                FeatureModel = featureModel;
            }

            public FeatureModel FeatureModel { get; set; }
            public bool Checked { get; set; }
            public string Name { get { return ToString(); } }

            public override string ToString()
            {
                return string.Format("{0} ({1})", FeatureModel.ShortName, FeatureModel.FeatureId);
            }
        }

        /// <summary>
        /// This read-only wrapper gives the combo box its "ShortName (RoleId)" text.
        /// </summary>
        private class RoleModelDTO
        {
            public RoleModelDTO(RoleModel roleModel)
            {
                RoleModel = roleModel;
            }

            public RoleModel RoleModel { get; }

            public override string ToString()
            {
                return string.Format("{0} ({1})", RoleModel.ShortName, RoleModel.RoleId);
            }
        }
    }
}
