/*
 * Delegate type for context menu events carrying ContextMenuEventArgs.
 */
namespace Calderix.GUI
{
  public delegate void ContextMenuEventHandler(object sender, ContextMenuEventArgs e);
}
