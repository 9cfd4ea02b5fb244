/*
 * Delegate type for channel switch events carrying ChannelSwitchEventArgs.
 */
namespace Calderix.GUI
{
  public delegate void ChannelSwitchEventHandler(object sender, ChannelSwitchEventArgs e);
}
