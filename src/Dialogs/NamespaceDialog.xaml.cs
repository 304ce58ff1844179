/*
 * Edits an existing namespace or creates a new one, and opens the tools that act on it. The
 * two-argument constructor sets up create mode. The three-argument one chains to it, fills the
 * fields from the given model, turns on the per-namespace buttons, and loads the connection parts
 * and version in the background. btnSave_Click chooses add or update by whether NamespaceModel is
 * null and puts the outcome in DialogResult. The other handlers open the hash, upgrade and
 * feature-role dialogs for the same namespace, or delete it after confirmation.
 */
namespace database.tools.dev.Dialogs
{
	using core.Interfaces.Business.Services;
	using core.Interfaces.DAL.Repositories;
	using core.Models;
	using Models;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using Xceed.Wpf.Toolkit;

	/// <summary>
	/// Interaction logic for NamespaceDialog.xaml
	/// </summary>
	public partial class NamespaceDialog : Window
	{
		private readonly INamespaceService _namespaceService = Startup.MefDepdencyContainer.Container.GetExportedValue<INamespaceService>();
		private readonly IDatabaseConnectionService _databaseConnectionService = Startup.MefDepdencyContainer.Container.GetExportedValue<IDatabaseConnectionService>();
		private readonly IDatabaseConnectionRepository _databaseConnectionRepository = Startup.MefDepdencyContainer.Container.GetExportedValue<IDatabaseConnectionRepository>();
		/// <summary>
		/// Only passed on to UpgradeDatabaseDialog.
		/// </summary>
		private readonly IEnumerable<TFSWorkSpaceModel> _tfsWorkSpaces;

		/// <summary>
		/// Null in create mode; only the edit constructor sets it, and btnSave_Click tests it to
		/// choose between add and update.
		/// </summary>
		public NamespaceModel NamespaceModel { get; }

		public NamespaceDialog(Window owner, IEnumerable<TFSWorkSpaceModel> tfsWorkSpaces)
		{
			this._tfsWorkSpaces = tfsWorkSpaces;

			this.Owner = owner;
			this.InitializeComponent();

			// In create mode there is no database to read a version from, and the two flags show
			// checked but locked; the add path in btnSave_Click does not read them.
			this.txtDFVersion.Text = "Not Applicable";
			this.chkScheduleJobs.IsChecked = true;
			this.chkExecuteWorkFlows.IsChecked = true;
			this.chkScheduleJobs.IsEnabled = false;
			this.chkExecuteWorkFlows.IsEnabled = false;
		}

		public NamespaceDialog(Window owner, NamespaceModel namespaceModel, IEnumerable<TFSWorkSpaceModel> tfsWorkSpaces) : this(owner, tfsWorkSpaces)
		{
			this.NamespaceModel = namespaceModel;
			this.Title = namespaceModel.Namespace;

			this.txtName.Text = namespaceModel.Namespace;
			this.numClientId.Value = namespaceModel.ClientId;
			this.chkScheduleJobs.IsChecked = namespaceModel.ScheduleJobs;
			this.chkExecuteWorkFlows.IsChecked = namespaceModel.ExecuteWorkflows;
			// The client id cannot be changed once the namespace exists.
			this.numClientId.IsReadOnly = true;

			this.btnHashNamespacePasswords.IsEnabled = true;
			this.btnUpgradeDatabase.IsEnabled = true;
			this.btnUpdateFeatureRoles.IsEnabled = true;
			this.btnDeleteNamespace.IsEnabled = true;
			this.chkScheduleJobs.IsEnabled = true;
			this.chkExecuteWorkFlows.IsEnabled = true;
			this.txtDFVersion.Text = "Loading...";

			// Invoke runs the async lambda only until its first await, so the constructor returns
			// while the connection and version are still loading, and the boxes keep their
			// placeholder until then.
			this.Dispatcher.Invoke(async () =>
			{
				DatabaseConnectionModel databaseConnectionModel = await this._databaseConnectionRepository.GetDatabaseConnection(this.NamespaceModel.DatabaseConnectionId);

				this.LoadDatabaseConnectionString(databaseConnectionModel);

				// Shows the version number of the first entry the service returns for this
				// namespace.
				DFVersionModel version = (await this._namespaceService.GetVersions(this.NamespaceModel, 1)).First();
				this.txtDFVersion.Text = version.VersionNumber.ToString();
			}, System.Windows.Threading.DispatcherPriority.Background);
		}

		private void LoadDatabaseConnectionString(DatabaseConnectionModel databaseConnectionModel)
		{
			// Splits the stored connection string so each part can be edited in its own box;
			// btnSave_Click rebuilds the string from the same five boxes.
			DatabaseConnectionPartsModel parts = this._databaseConnectionService.GetDatabaseConnectionParts(databaseConnectionModel.DatabaseConnectionString);

			this.txtProvider.Text = parts.Provider;
			this.txtServer.Text = parts.Server;
			this.txtDatabase.Text = parts.Database;
			this.txtUid.Text = parts.Username;
			this.txtPwd.Text = parts.Password;
		}

		private async void btnSave_Click(object sender, RoutedEventArgs args)
		{
			try
			{
				if (this.NamespaceModel == null)
				{
					// An empty client id box is sent as -1.
					core.Models.ClientService.ClientModel client = new core.Models.ClientService.ClientModel
					{
						Namespace = this.txtName.Text,
						ClientId = this.numClientId.Value ?? -1
					};

					NamespaceModel namespaceModel = await this._namespaceService.AddNamespace(client, this.txtServer.Text, this.txtDatabase.Text, this.txtUid.Text, this.txtPwd.Text);
					this.DialogResult = (namespaceModel != null);
				}
				else
				{
					// The model is changed in place before the update, so the caller's instance
					// holds these edits even if saving fails.
					this.NamespaceModel.Namespace = this.txtName.Text;
					this.NamespaceModel.ClientId = this.numClientId.Value ?? -1;
					this.NamespaceModel.ScheduleJobs = this.chkScheduleJobs.IsChecked ?? false;
					this.NamespaceModel.ExecuteWorkflows = this.chkExecuteWorkFlows.IsChecked ?? false;
					
					NamespaceModel namespaceModel = await this._namespaceService.UpdateNamespace(this.NamespaceModel);
					// The connection record is read again so that its name, timeout and encryption
					// flag are written back unchanged; only the connection string is rebuilt from
					// the boxes.
					DatabaseConnectionModel databaseConnectionModel = await this._databaseConnectionRepository.GetDatabaseConnection(this.NamespaceModel.DatabaseConnectionId);

					databaseConnectionModel.DatabaseConnectionString = this._databaseConnectionService.GetDatabaseConnectionString( this.txtProvider.Text, this.txtServer.Text, this.txtDatabase.Text, this.txtUid.Text, this.txtPwd.Text);
					bool databaseConnectionUpdated = await this._databaseConnectionRepository.UpdateDatabaseConnection(databaseConnectionModel.DatabaseConnectionId,databaseConnectionModel.DatabaseConnectionString,databaseConnectionModel.Name,databaseConnectionModel.StandardQueryTimeout, databaseConnectionModel.IsEncrypted);

					// True only when the namespace update returns a model and the connection
					// update reports success.
					this.DialogResult = (databaseConnectionUpdated && namespaceModel != null);
				}

				if (this.DialogResult.Value)
				{
					this.Close();
				}
			}
			catch (System.Exception ex)
			{
				// A failure from either path is shown in full over the owner window.
				Xceed.Wpf.Toolkit.MessageBox.Show(this.Owner, ex.ToString(), "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void btnHashNamespacePasswords_Click(object sender, RoutedEventArgs e)
		{
			HashPasswordsDialog dialog = new HashPasswordsDialog(this, this.NamespaceModel);

			dialog.ShowDialog();
		}

		private void btnUpgradeDatabase_Click(object sender, RoutedEventArgs args)
		{
			UpgradeDatabaseDialog upgradeDatabaseDialog = new UpgradeDatabaseDialog(this, this.NamespaceModel, this._tfsWorkSpaces);
			upgradeDatabaseDialog.ShowDialog();
		}

		private void btnUpdateFeatureRoles_Click(object sender, RoutedEventArgs args)
		{
			UpdateFeatureRolesDialog dialog = new UpdateFeatureRolesDialog(this, this.NamespaceModel);
			dialog.ShowDialog();
		}

		private async void btnDeleteNamespace_Click(object sender, RoutedEventArgs e)
		{
			// Deletion goes by namespace name and happens only after the user answers Yes; the
			// service's boolean result becomes DialogResult.
			MessageBoxResult messageBoxResult = Xceed.Wpf.Toolkit.MessageBox.Show(string.Format("Are you sure you wish to delete the namespace '{0}' from your local environment?", this.NamespaceModel.Namespace), "Delete Namespace", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
			if (messageBoxResult == MessageBoxResult.Yes)
			{
				bool result = await this._namespaceService.DeleteNamespace(this.NamespaceModel.Namespace);
				this.DialogResult = result;
				if (this.DialogResult.Value)
				{
					this.Close();
				}
			}
		}
	}
}
