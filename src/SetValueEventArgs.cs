namespace Calderix.GUI
{
}
