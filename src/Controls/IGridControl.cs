/*
 * Contract for controls that can be refreshed and report their owning MainWindow.
 */
namespace Cordova.Controls
{
    public interface IGridControl
    {
        void RefreshControl();

        MainWindow ParentWindow { get; }
    }
}
