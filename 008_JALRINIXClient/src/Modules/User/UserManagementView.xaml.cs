using QUAVABEX.Logging;
using System.Windows;
using System.Windows.Controls;


using Microsoft.Practices.ServiceLocation;
using Unity;
using Unity.Resolution;

using QUAVABEX.UI.Base.Views;
using JALRINIX.Client.Common.EventArgs;
using Infragistics.Windows.DataPresenter;
using QUAVABEX.UI.Controls.DataGrid.Events;
using JALRINIX.Client.Services.AutoStopPointTimeManagement;
using JALRINIX.Client.Common.Global;
using QUAVABEX.Data;
using QUAVABEX.DataModel.DataObject;
using JALRINIX.Common.Model;
using QUAVABEX.UI;
using JALRINIX.Client.Common.Global.Constants;
using JALRINIX.Client.Contracts.Events;
using JALRINIX.Client.Contracts.ShellView;
using JALRINIX.Client.Services.SessionMgmt;
using JALRINIX.Common.Dependencies;
using QUAVABEX.DataModel;
using QUAVABEX.DataHandler.MVVM;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Settings.MasterData;
using FindArchiveDocumentsCriteriaMB = JALRINIX.Client.Common.Global.FindArchiveDocumentsCriteriaMB;

using Infragistics;

namespace JALRINIX.Client.Modules.User
{
	public partial class UserManagementView : BaseUserControl
	{
		/// <summary>
		/// The grid and button bar are declared in XAML and given no content here;
		/// InitializeComponent must run first so the named elements exist.
		/// </summary>
		public UserManagementView()
		{
			this.InitializeComponent();
		}
    }
}
