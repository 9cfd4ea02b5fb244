/*
 * Delegate for copy or paste requests, plus the Copy/Paste kind.
 */
namespace Calderix.GUI
{
  public delegate void DataCopyHandler(object sender, DataCopyEventArgs e);
  
  public enum DataCopyType { Copy, Paste };

  
}
