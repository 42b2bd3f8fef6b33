/*
 * Exposes the injected dashboard view model for the toolboard view to bind to.
 */
using VALNOTEC.Core.Models;

namespace VALNOTEC.Client.Views;

public class ToolboardViewModel
{ 
    public ToolboardViewModel(DashboardViewModel dashboard)
    {
        DashboardScreen = dashboard;
    }
    public DashboardViewModel DashboardScreen { get; }
}
