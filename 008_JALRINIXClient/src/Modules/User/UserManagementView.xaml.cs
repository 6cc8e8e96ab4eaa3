/*
 * Code-behind for the user management view; its constructor only loads the XAML-defined components
 * through InitializeComponent.
 */
using QUAVABEX.Logging;
using System.Windows;
using System.Windows.Controls;


using Unity;
using Unity.Resolution;

using QUAVABEX.UI.Base.Views;
using Infragistics.Windows.DataPresenter;
using JALRINIX.Common.Model;
using QUAVABEX.UI;
using QUAVABEX.DataModel;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;

using Infragistics;

namespace JALRINIX.Client.Modules.User
{
	public partial class UserManagementView : BaseUserControl
	{
		public UserManagementView()
		{
			this.InitializeComponent();
		}
    }
}
