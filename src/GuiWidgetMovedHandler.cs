/*
 * Delegate for widget move events carrying GuiWidgetMovedEventArgs.
 */
namespace Calderix.GUI
{
  public delegate void GuiWidgetMovedHandler(object sender, GuiWidgetMovedEventArgs e);
}
