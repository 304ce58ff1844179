/*
 * Runs password hashing for one namespace and shows the service's log lines and progress in this
 * dialog. Each button calls HashPasswords, which sends the user service's log into the output box
 * and hides the buttons behind a progress bar while the service's HashPasswords task runs. It
 * shows any exception in a message box and restores the buttons afterwards.
 */
namespace database.tools.dev.Dialogs
{
	using core.Interfaces.Business;
	using core.Interfaces.Business.Services;
	using core.Interfaces.DAL.Repositories;
	using core.Models;
	using dal.Repositories.LogRepository;
	using System;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for HashPasswordsDialog.xaml
	/// </summary>
	public partial class HashPasswordsDialog : Window
	{
		private readonly IUserService _userService = Startup.MefDepdencyContainer.Container.GetExportedValue<IUserService>();
		private readonly NamespaceModel _namespaceModel;

		public HashPasswordsDialog(Window owner, NamespaceModel namespaceModel)
		{
			this.Owner = owner;
			this.InitializeComponent();

			this._namespaceModel = namespaceModel;

			this.lblTitle.Content = this.lblTitle.Content.ToString().Replace("{namespaceName}", this._namespaceModel.Namespace);
		}

		/// <summary>
		/// The finally block brings the buttons back whether the awaited hashing succeeds or
		/// throws, so the dialog never stays stuck on the progress bar.
		/// </summary>
		private async void HashPasswords(params string[] usernames)
		{
			this.txtOutput.Clear();

			((ISetLog)this._userService).SetLog(new ActionLogRepository((o) =>
			{
				this.txtOutput.AppendText(o + Environment.NewLine);
				this.txtOutput.ScrollToEnd();
			}));

			this.gridButtons.IsEnabled = false;
			this.gridButtons.Visibility = Visibility.Collapsed;
			this.pbHashing.Visibility = Visibility.Visible;
			this.pbHashing.Value = 0;
			this.pbHashing.Minimum = 0;
			// A maximum of 1 means the progress callback's value is read as a fraction, so 0.25
			// fills a quarter of the bar.
			this.pbHashing.Maximum = 1;

			try
			{
				//run the hashing...
				await this._userService.HashPasswords(this._namespaceModel, (float progress) =>
				{
					this.pbHashing.Value = progress;
				}, usernames);
			}
			catch (Exception ex)
			{
				Xceed.Wpf.Toolkit.MessageBox.Show(this, ex.ToString(), "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				//reset the buttons...
				this.gridButtons.Visibility = Visibility.Visible;
				this.pbHashing.Visibility = Visibility.Collapsed;
				this.gridButtons.IsEnabled = true;
			}
		}


		private void btnJustCAdmin_Click(object sender, RoutedEventArgs e)
		{
			this.HashPasswords("CAdmin");
		}

		private void btnAllUsers_Click(object sender, RoutedEventArgs e)
		{
			// A null literal here makes usernames itself null, not an array holding one null
			// element.
			this.HashPasswords(null);
		}
	}
}
