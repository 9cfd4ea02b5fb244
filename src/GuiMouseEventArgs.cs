using System;
using System.Windows.Forms;

namespace Calderix.GUI
{
	/// <summary>
	/// Eine GuiMouseEventArgs-Instanz wird von GuiPanel.OnMouseDown() erzeugt,
	/// neue flags werden aus ihren Werten erzeugt.
	/// Die Flags werden an die GuiElemente vererbt.
	/// OnMouseDown() kann die Methode Catched() von ihren Elementen aufrufen, um
	/// anderen Elementen zu zeigen, dass das Ereignis bereits erledigt wurde.
	/// </summary>
	public sealed class GuiMouseEventArgs : MouseEventArgs
	{
		/// <summary>
		/// Created per mouse-down and passed to elements in turn; an element that handles the click
		/// calls Catched() so the panel and later elements treat it as consumed.
		/// </summary>
		bool catched;
		public GuiMouseEventArgs(MouseEventArgs e)
			: base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
		{
			catched = false;
		}

		public bool IsCatched { get { return catched; } }

		public bool NotCatched { get { return !catched; } }

		public void Catched() { catched = true; }
	}
}
