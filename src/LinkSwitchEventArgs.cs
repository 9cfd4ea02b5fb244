/*
 * Delegate and an empty event argument type for link switch events.
 */
namespace Calderix.GUI
{
  public delegate void LinkSwitchEventHandler(object sender, LinkSwitchEventArgs e);

  public class LinkSwitchEventArgs : System.EventArgs
  {
  }
}
