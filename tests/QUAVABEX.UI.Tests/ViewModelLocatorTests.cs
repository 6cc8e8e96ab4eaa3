using QUAVABEX.UI.Base.ViewModels;
using Xunit;

namespace QUAVABEX.UI.Tests.Views
{
    public class OrderView { }
    public class Customer { }
    public class LonelyView { }
}

namespace QUAVABEX.UI.Tests.ViewModels
{
    public class OrderViewModel { }
}

namespace QUAVABEX.UI.Tests.Views
{
    public class CustomerViewModel { }
}

namespace QUAVABEX.UI.Tests.Other
{
    public class InvoiceView { }
}

namespace QUAVABEX.UI.Tests.Elsewhere
{
    public class InvoiceViewModel { }
}

namespace QUAVABEX.UI.Tests
{
    /// <summary>
    /// Views find their view model by name: ".Views" becomes ".ViewModels", "View" gets "Model",
    /// other names get "ViewModel"; then the view's own namespace; then any type of that name.
    /// </summary>
    public class ViewModelLocatorTests
    {
        [Theory]
        [InlineData(typeof(Views.OrderView), typeof(ViewModels.OrderViewModel))]
        [InlineData(typeof(Views.Customer), typeof(Views.CustomerViewModel))]
        [InlineData(typeof(Other.InvoiceView), typeof(Elsewhere.InvoiceViewModel))]
        public void LocatesTheViewModelByConvention(System.Type view, System.Type expected)
        {
            Assert.Equal(expected, ViewModelLocator.LocateViewModelType(view));
        }

        [Fact]
        public void ViewWithoutViewModel_GivesNull()
        {
            Assert.Null(ViewModelLocator.LocateViewModelType(typeof(Views.LonelyView)));
        }
    }
}
