/*
 * Function status kinds, numbered explicitly from None through Generator.
 */
namespace Calderix.GUI
{
  public enum FunctionStatusType
  {
    None = 0,
    Status = 1,
    Routing = 2,
    Equalizer = 3,
    Dynamic = 4,
    Delay = 5,
    Xover = 6,
    Generator = 7,
  }
}
