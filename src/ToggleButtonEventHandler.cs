/*
 * Delegate for toggle button changes carrying ToggleButtonEventArgs.
 */
namespace Calderix.GUI
{
  public delegate void ToggleButtonEventHandler(object sender, ToggleButtonEventArgs e);
}
