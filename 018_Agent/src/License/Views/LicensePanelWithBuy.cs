using Agent.Views;

namespace Agent.License.Views
{
	/// <summary>
	/// A licence panel that offers to buy (its buy button goes to ViewsManager.buyAction).
	/// </summary>
	public abstract class LicensePanelWithBuy : ViewPanel
	{
	}
}
