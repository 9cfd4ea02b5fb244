/*
 * Enumerations for adjustment scale modes and fader scale drawing styles.
 */
namespace Calderix.GUI
{
  public enum GuiAdjustScale
  {
    Lin,
    Log,
    Scaled
  }

  public enum GuiFaderScaleDrawStyle
  {
    None,
    EQ,
    Gain
  }
}
