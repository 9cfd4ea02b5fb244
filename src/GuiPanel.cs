/*
 * Holds a list of custom-drawn elements and a separate on-screen-display list, and paints, zooms
 * and scrolls them and routes mouse and key input to them. Elements are painted in list order
 * under the view offset and zoom, and OSD elements are painted afterwards in plain panel
 * coordinates. Mouse-down and mouse-move go from the end of each list to the start, so the element
 * painted on top is reached first. Added widgets get handlers that keep the selected widget, the
 * marks and the bold titles up to date. The elements list is the lock object for list access, and
 * CheckUpdate repaints when a visible element reports Update.
 */
using Calderix.Communication.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Calderix.GUI
{
	public class GuiPanel : Panel
	{
		/// <summary>
		/// elements is also the object every lock in this class uses; osd elements never receive
		/// zoom or view.
		/// </summary>
		protected List<GuiElementBase> elements, osd;
		/// <summary>
		/// Scale factor, 1 after construction and kept within 0.3 to 3 by the Zoom setter.
		/// </summary>
		protected float zoom;
		/// <summary>
		/// Painting offset, kept at zero or below; renderGui sets it from the scroll bars on each
		/// paint.
		/// </summary>
		private int view_x, view_y;
		/// <summary>
		/// Moved to the end of elements on each paint so it is drawn on top; cleared when it is
		/// deleted or removed.
		/// </summary>
		private GuiWidget selectedWidget;
		/// <summary>
		/// While set, mouse-down goes only to this widget instead of to elements.
		/// </summary>
		private GuiWidget exclusiveWidget;
		/// <summary>
		/// Device address of the last selected widget; widgets with the same address get bold
		/// titles.
		/// </summary>
		private int activeDeviceAddr;
		public bool ZoomEnabled;
		private int mouseX, mouseY;
		private int zoomMouseX, zoomMouseY;

		public bool UpdateGui
		{
			get
			{
				// Looks only at elements, unlike CheckUpdate, which also looks at osd.
				bool update = false;
				lock (elements)
				{
					foreach (GuiElementBase e in elements)
					{
						if (e.Visible && e.Update)
						{
							update = true;
						}
					}
				}
				return update;
			}
		}

		protected bool ctrlPressed
		{
			// Equality means Control must be the only modifier held; Ctrl+Shift gives false.
			get { return ModifierKeys == Keys.Control ? true : false; }
		}

		public float Zoom
		{
			get { return zoom; }
			// Clamping example: 2.95 raised by 0.1 gives 3.05, which is stored as 3. The new value
			// goes to every element, then the panel repaints.
			set
			{
				zoom = value;
				if (zoom < 0.3f)
				{
					zoom = 0.3f;
				}
				if (zoom > 3)
				{
					zoom = 3;
				}

				zoomMouseX = mouseX;
				zoomMouseY = mouseY;

				lock (elements)
				{
					foreach (GuiElementBase e in elements)
					{
						e.Zoom(zoom);
					}
				}
				this.Refresh();
			}
		}

		public int ViewX
		{
			get { return view_x; }
			set
			{
				// Positive values become 0, because the view is the negated scroll position.
				view_x = value;
				if (view_x > 0) view_x = 0;
				updateView();
			}
		}

		public int ViewY
		{
			get { return view_y; }
			set
			{
				view_y = value;
				if (view_y > 0) view_y = 0;
				updateView();
			}
		}

		private void updateView()
		{
			lock (elements)
			{
				foreach (GuiElementBase e in elements)
				{
					e.SetView(view_x, view_y);
				}
			}
		}

		/// <summary>
		/// Duplicates are ignored. The newest widget becomes the selected one and so paints on top.
		/// Zoom and view are applied last so the new element matches those already shown.
		/// </summary>
		public virtual void Add(GuiElementBase element)
		{
			lock (elements)
			{
				if (elements.Contains(element))
					return;
				element.Host = this;
				elements.Add(element);
				if (element is GuiWidget)
				{
					((GuiWidget)element).Select += GuiPanel_Select;
					((GuiWidget)element).Moved += GuiPanel_Moved;
					selectedWidget = (GuiWidget)element;
					// An exclusive widget takes all mouse-down input from now on, until it closes
					// or is removed.
					if (selectedWidget.ExclusiveWidget)
					{
						exclusiveWidget = selectedWidget;
						exclusiveWidget.Close += exclusiveWidget_Close;
					}

					((GuiWidget)element).Delete += GuiPanel_Delete;
				}
				if (element is GuiToggleButton)
				{
					connectExclusiveToggle((GuiToggleButton)element);
				}
				element.Zoom(zoom);
				element.SetView(view_x, view_y);
			}
		}

		/// <summary>
		/// Runs when a widget raises Delete; it is dropped from elements and the panel repaints.
		/// </summary>
		private void GuiPanel_Delete(object sender, EventArgs e)
		{
			lock (elements)
			{
				if (sender == selectedWidget) selectedWidget = null;
				elements.Remove((GuiElementBase)sender);
			}
			Refresh();
		}

		/// <summary>
		/// delta_x and delta_y hold the grab point from a press on empty space; while locked is
		/// true, OnMouseMove does nothing until OnMouseUp.
		/// </summary>
		private int delta_x, delta_y;
		private bool locked;
		/// <summary>
		/// When true, a press on empty space starts a rubber-band selection instead of a grab.
		/// </summary>
		public bool MouseSelectionEnabled;
		private bool mouseSelectionActive;
		private Point mouseSelectionStart, mouseSelectionEnd;

		private void GuiPanel_Moved(object sender, GuiWidgetMovedEventArgs e)
		{
			if (sender is GuiWidget)
			{
				groupMove(e.X, e.Y);
			}
		}

		/// <summary>
		/// The first pass shrinks the delta so that no marked widget leaves the range 0 to 8000.
		/// Example: widgets at X 10 and 50 with delta -30; the first lowers it to -10, so they end
		/// at 0 and 40. All marked widgets then move by the same amount and are appended to the end
		/// in their old order, so they paint above the rest.
		/// </summary>
		private void groupMove(int delta_x, int delta_y)
		{
			lock (elements)
			{
				List<GuiElementBase> sorted = new List<GuiElementBase>();

				foreach (GuiElementBase e in elements)
				{
					if (e is GuiWidget && ((GuiWidget)e).IsMarked)
					{
						if (((GuiWidget)e).X + delta_x < 0) delta_x = -((GuiWidget)e).X;
						if (((GuiWidget)e).Y + delta_y < 0) delta_y = -((GuiWidget)e).Y;
						if (((GuiWidget)e).X + delta_x > 8000) delta_x = 8000 - ((GuiWidget)e).X;
						if (((GuiWidget)e).Y + delta_y > 8000) delta_y = 8000 - ((GuiWidget)e).Y;
					}
				}

				foreach (GuiElementBase e in elements)
				{
					if (e is GuiWidget && ((GuiWidget)e).IsMarked)
					{
						sorted.Add(e);
						((GuiWidget)e).Transparent = true;
						((GuiWidget)e).X += delta_x;
						((GuiWidget)e).Y += delta_y;
					}
				}

				foreach (GuiElementBase e in sorted)
				{
					elements.Remove(e);
				}
				foreach (GuiElementBase e in sorted)
				{
					elements.Add(e);
				}

				sorted.Clear();
			}

		}

		private void exclusiveWidget_Close(object sender, EventArgs e)
		{
			// The closing widget becomes exclusiveWidget so that deleteExclusiveWidget removes it.
			exclusiveWidget = (GuiWidget)sender;
			deleteExclusiveWidget();
		}

		public virtual void AddOSD(GuiElementBase element)
		{
			// Duplicates throw here, while Add ignores them.
			if (osd.Contains(element))
				throw new Exception("This GUI Panel already contains this osd-element");
			osd.Add(element);
		}

		private void connectExclusiveToggle(GuiToggleButton exclusiveToggle)
		{
			exclusiveToggle.ValueChanged += exclusiveToggle_ValueChanged;
		}

		/// <summary>
		/// A toggle that turns on with an Exclusive group above 0 switches off every other toggle
		/// of that group and pushes its data. Group 0 is never grouped.
		/// </summary>
		private void exclusiveToggle_ValueChanged(object sender, ToggleButtonEventArgs e)
		{
			if (sender is GuiToggleButton)
			{
				GuiToggleButton b = (GuiToggleButton)sender;
				if (b.Value && b.Exclusive > 0)
				{
					foreach (GuiElementBase el in elements)
					{
						if (el != (GuiElementBase)sender && el is GuiToggleButton && ((GuiToggleButton)el).Exclusive == b.Exclusive)
						{
							((GuiToggleButton)el).Value = false;
							((GuiToggleButton)el).ChangeConnectedData();
						}
					}
				}
			}
		}

		public int ActiveDeviceAddr { get { return activeDeviceAddr; } }

		/// <summary>
		/// Runs when a widget raises Select; it sets the selected widget and active address, then
		/// updates bold titles, marks and, for volume groups, the exclusive widget.
		/// </summary>
		private void GuiPanel_Select(object sender, EventArgs e)
		{
			lock (elements)
			{
				if (sender is GuiWidget)
				{
					selectedWidget = (GuiWidget)sender;

					activeDeviceAddr = selectedWidget.DeviceAddr;

					// Speaker widgets leave the titles as they are, and so does an address of 0 or
					// below.
					if (!(sender is GuiSpeakerWidget))
					{
						foreach (GuiElementBase el in elements)
						{
							if (el is GuiWidget && activeDeviceAddr > 0)
							{
								if (((GuiWidget)el).DeviceAddr == activeDeviceAddr)
									((GuiWidget)el).TitleBold = true;
								else
									((GuiWidget)el).TitleBold = false;
							}
						}
					}

					if (sender is GuiWidget)
					{

						// A plain click on an unmarked widget clears the other marks; a plain
						// click on a marked one keeps them. Ctrl on a marked widget unmarks it,
						// and every other case marks it.
						if (!ctrlPressed && !selectedWidget.IsMarked)
						{
							removeMarksFromWidgets();
						}
						if (selectedWidget.IsMarked && ctrlPressed)
						{
							selectedWidget.Unmark();
							selectedWidget.DeleteMark();
						}
						else
						{
							selectedWidget.Mark();
						}
						emitSelectionChanged();
					}

					// An auto-hiding volume group becomes exclusive, and each speaker widget is
					// marked only if some entry in its connected data matches both its device
					// address and channel.
					if (selectedWidget is GuiVolumeGroupWidget)
					{
						GuiVolumeGroupWidget v = (GuiVolumeGroupWidget)selectedWidget;
						if (v.AutoHide && exclusiveWidget != v)
						{
							exclusiveWidget = v;
							foreach (GuiElementBase e2 in elements)
							{
								if (e2 is GuiSpeakerWidget)
								{
									GuiSpeakerWidget w = (GuiSpeakerWidget)e2;
									w.Unmark();
									foreach (DataType t in v.ConnectedDataList)
									{
										if (t.DeviceAddr == w.DeviceAddr && t.Channel == w.Channel)
										{
											w.Mark();
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes every widget with this address; elements that are not widgets never match. The
		/// repaint is skipped when called off the UI thread.
		/// </summary>
		public void Remove(int deviceAddr)
		{
			IsDeviceAddr iDa = new IsDeviceAddr(deviceAddr);

			lock (elements)
			{
				elements.RemoveAll(iDa.Match);
			}

			if (selectedWidget != null && selectedWidget.DeviceAddr == deviceAddr)
				selectedWidget = null;
			if (!InvokeRequired) Refresh();
		}

		public void Remove(GuiElementBase element)
		{
			lock (elements)
			{
				elements.Remove(element);
			}
			if (selectedWidget != null && selectedWidget == element)
				selectedWidget = null;
			if (!InvokeRequired) Refresh();
		}

		/// <summary>
		/// Diese Klasse hält ein Predicate bereit, das als Match-Operator
		/// zum löschen aller Elemente mit der gleichen DeviceAddr warten kann.
		/// Einfach Match als Match-Operator für die RemoveAll()-Funktion angeben.
		/// </summary>
		private class IsDeviceAddr
		{
			private int deviceAddr;

			public IsDeviceAddr(int deviceAddr)
			{
				this.deviceAddr = deviceAddr;
			}

			public Predicate<GuiElementBase> Match
			{
				get { return new Predicate<GuiElementBase>(this.IsMatch); }
			}

			/// <summary>
			/// Non-widget elements never match.
			/// </summary>
			private bool IsMatch(GuiElementBase element)
			{
				if (element is GuiWidget)
				{
					if (((GuiWidget)element).DeviceAddr == deviceAddr) return true;
					else return false;
				}
				else
				{
					return false;
				}
			}

		}

		private bool isDeviceAddr(GuiElementBase e)
		{
			return true;
		}

		public bool MoveEnabled = true;

		/// <summary>
		/// The style flags make the panel paint itself double-buffered. With scroll, a label at
		/// 8000,8000 stretches the scroll area to the same 8000 limit that groupMove uses.
		/// </summary>
		public GuiPanel(bool scroll)
		{
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
			elements = new List<GuiElementBase>();
			osd = new List<GuiElementBase>();
			zoom = 1;
			BackColor = CalderixColors.Background;
			this.Dock = DockStyle.Fill;
			this.Padding = new Padding(0);
			this.Margin = new Padding(0);
			if (scroll)
			{
				this.AutoScroll = true;
				Label l = new Label();
				l.Parent = this;
				l.Left = 8000;
				l.Top = 8000;
			}
		}

		/// <summary>
		/// True only when ZoomEnabled is set and Control is the only modifier held.
		/// </summary>
		protected bool zoomActive
		{
			get
			{
				if (ZoomEnabled)
				{ return ModifierKeys == Keys.Control ? true : false; }
				else
				{ return false; }

			}
		}

		/// <summary>
		/// The event is marked handled. Delta 120, one standard wheel notch, divided by 1200 gives
		/// a zoom step of 0.1. Without the zoom modifier the wheel goes to the elements.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (e is HandledMouseEventArgs) ((HandledMouseEventArgs)e).Handled = true;
			if (zoomActive)
			{
				float zoomValue = e.Delta / 1200.0f;
				this.SuspendLayout();

				Zoom += zoomValue;

				this.ResumeLayout();
			}
			else
			{
				mouseWheelRotate(e);
			}
		}

		/// <summary>
		/// Like the scroll constructor, but the label's position sets the scroll extent.
		/// </summary>
		public GuiPanel(int scrollWidth, int scrollHeight)
		{
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
			elements = new List<GuiElementBase>();
			osd = new List<GuiElementBase>();
			zoom = 1;
			BackColor = CalderixColors.Background;
			this.Dock = DockStyle.Fill;
			this.Padding = new Padding(0);
			this.Margin = new Padding(0);
			this.AutoScroll = true;
			Label l = new Label();
			l.Parent = this;
			l.Left = scrollWidth;
			l.Top = scrollHeight;
		}

		public GuiPanel()
			: this(false)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			lock (elements)
			{
				renderGui(e.Graphics);
			}
		}

		/// <summary>
		/// Sets the view from the scroll bars and raises the selected widget to the top. Elements
		/// are then painted zoomed, OSD elements without transform, and the rubber band last. One
		/// ImageAttributes is shared by all Render calls.
		/// </summary>
		private void renderGui(Graphics g)
		{
			ViewX = -HorizontalScroll.Value;
			ViewY = -VerticalScroll.Value;

			if (selectedWidget != null)
			{
				lock (elements)
				{
					elements.Remove(selectedWidget);
					elements.Add(selectedWidget);
				}
			}

			g.TranslateTransform(view_x, view_y);
			// Scaling after translating keeps the view offset in unscaled pixels.
			g.ScaleTransform(zoom, zoom);

			ImageAttributes imgAttr = new ImageAttributes();

			for (int i = 0; i < elements.Count; i++)
			{
				if (elements[i].Visible)
				{
					elements[i].Render(g, imgAttr);
				}
			}

			g.ResetTransform();

			foreach (GuiElementBase e in osd)
			{
				if (e.Visible) e.Render(g, imgAttr);
			}
			imgAttr.Dispose();

			if (mouseSelectionActive)
			{
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(50, Color.White)))
					g.FillRectangle(brush, selectionRectangle);
				using (Pen pen = new Pen(Color.FromArgb(100, Color.White)))
					g.DrawRectangle(pen, selectionRectangle);
				Update();
			}
		}


		/// <summary>
		/// Gives positive size whichever way the mouse was dragged: start (50,40) and end (20,70)
		/// give x 20, y 40, width 30, height 30.
		/// </summary>
		private Rectangle selectionRectangle
		{
			get
			{
				int x1 = mouseSelectionStart.X;
				int x2 = mouseSelectionEnd.X;

				int y1 = mouseSelectionStart.Y;
				int y2 = mouseSelectionEnd.Y;

				int width, height, x, y;

				if (x1 < x2)
				{
					x = x1;
					width = x2 - x1;
				}
				else
				{
					x = x2;
					width = x1 - x2;
				}

				if (y1 < y2)
				{
					y = y1;
					height = y2 - y1;
				}
				else
				{
					y = y2;
					height = y1 - y2;
				}

				return new Rectangle(x, y, width, height);
			}
		}

		private RectangleF selectionRectangleF
		{
			get
			{
				return new RectangleF(selectionRectangle.Location, selectionRectangle.Size);
			}
		}

		/// <summary>
		/// OSD elements get the press first, then elements from top to bottom, or only the
		/// exclusive widget. The same args object is passed on, so each element can see whether an
		/// earlier one caught it.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			GuiMouseEventArgs ge = new GuiMouseEventArgs(e);
			lock (elements)
			{
				for (int i = osd.Count - 1; i >= 0; i--)
				{
					if (osd[i].Visible) osd[i].MouseDown(ge);
				}
				if (exclusiveWidget == null)
				{
					for (int i = elements.Count - 1; i >= 0; i--)
					{
						if (elements[i].Visible) elements[i].MouseDown(ge);
					}

					if (ge.NotCatched)
					{

						if (MouseSelectionEnabled)
						{
							mouseSelectionStart = new Point(e.X, e.Y);
							mouseSelectionEnd = new Point(e.X, e.Y);
							mouseSelectionActive = true;
						}
						// only do this if MoveEnabled == true
						else if (MoveEnabled)
						{
							locked = true;
							// The grab point is stored in unzoomed coordinates minus the view
							// offset.
							delta_x = (int)(e.X / zoom) - view_x;
							delta_y = (int)(e.Y / zoom) - view_y;
						}

						ge.Catched();

						if (!ctrlPressed)
						{
							removeMarksFromWidgets();
						}
					}
				}
				else
				{
					exclusiveWidget.MouseDown(ge);
				}

				// A press that the exclusive widget did not catch: a non-sticky volume group is
				// removed, a sticky one is only released. Any other exclusive widget is removed.
				// Except for the non-sticky volume group, the press is dispatched again, now
				// through the normal path because exclusiveWidget is null.
				if (ge.NotCatched && exclusiveWidget != null)
				{
					if (exclusiveWidget is GuiVolumeGroupWidget)
					{
						if (!((GuiVolumeGroupWidget)exclusiveWidget).Sticky)
						{
							deleteExclusiveWidget();
							removeMarksFromWidgets();
						}
						else
						{
							exclusiveWidget = null;
							this.OnMouseDown(e);
						}
					}
					else
					{
						deleteExclusiveWidget();
						removeMarksFromWidgets();
						this.OnMouseDown(e);
					}
					ge.Catched();
				}
			}
			CheckUpdate();
			// Focus makes the panel receive the following key events.
			Focus();
		}

		/// <summary>
		/// SelectionChanged is raised only if at least one mark was actually removed.
		/// </summary>
		private void removeMarksFromWidgets()
		{
			bool deleted = false;
			lock (elements)
			{
				foreach (GuiElementBase e in elements)
				{
					if (e is GuiWidget && ((GuiWidget)e).IsMarked)
					{
						((GuiWidget)e).DeleteMark();
						((GuiWidget)e).Unmark();
						deleted = true;
					}
				}
			}
			if (deleted)
			{
				emitSelectionChanged();
			}
		}

		/// <summary>
		/// exclusiveWidget must be set, because ResetConnectedData is called on it. The selection
		/// is cleared as well.
		/// </summary>
		private void deleteExclusiveWidget()
		{
			lock (elements)
			{
				elements.Remove(exclusiveWidget);
			}
			exclusiveWidget.ResetConnectedData();
			exclusiveWidget = null;
			selectedWidget = null;
			Refresh();
		}

		/// <summary>
		/// Returns a new list in paint order; if the selected widget is marked it is moved to the
		/// end.
		/// </summary>
		public List<GuiWidget> MarkedWidgets
		{
			get
			{
				List<GuiWidget> widgets = new List<GuiWidget>();
				lock (elements)
				{
					foreach (GuiElementBase el in elements)
					{
						if (el is GuiWidget && ((GuiWidget)el).IsMarked && !widgets.Contains((GuiWidget)el))
						{
							widgets.Add((GuiWidget)el);
						}
					}
					if (widgets.Contains(selectedWidget))
					{
						widgets.Remove(selectedWidget);
						widgets.Add(selectedWidget);
					}
				}
				return widgets;
			}
		}

		public List<GuiWidget> AllWidgets
		{
			get
			{
				List<GuiWidget> widgets = new List<GuiWidget>();
				lock (elements)
				{
					foreach (GuiElementBase el in elements)
					{
						if (el is GuiWidget && !widgets.Contains((GuiWidget)el))
						{
							widgets.Add((GuiWidget)el);
						}
					}
					if (widgets.Contains(selectedWidget))
					{
						widgets.Remove(selectedWidget);
						widgets.Add(selectedWidget);
					}
				}
				return widgets;
			}
		}

		/// <summary>
		/// Ends any grab and rubber band. Every element gets MouseUp, hidden ones too, from the
		/// start of the list to the end.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			locked = false;

			if (mouseSelectionActive)
			{
				mouseSelectionActive = false;
				this.Refresh();
			}

			lock (elements)
			{
				for (int i = osd.Count - 1; i >= 0; i--)
				{
					if (osd[i].Visible) osd[i].MouseUp(e);
				}
				for (int i = 0; i < elements.Count; i++)
				{
					elements[i].MouseUp(e);
				}
			}
			CheckUpdate();
		}

		/// <summary>
		/// The position is stored first, so a zoom change can record where the mouse was.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			mouseX = e.X;
			mouseY = e.Y;

			if (!locked)
			{
				if (mouseSelectionActive)
				{
					mouseSelectionEnd = new Point(e.X, e.Y);

					bool marked = false;

					lock (elements)
					{
						// Widget bounds are turned into panel coordinates with the current zoom
						// and view to match the rubber band. The first pass unmarks widgets
						// outside it; the second marks those inside, and a newly marked one
						// becomes selected.
						foreach (GuiElementBase el in elements)
						{
							if (el.Visible && el is GuiWidget)
							{
								GuiWidget wi = (GuiWidget)el;
								{
									if (!selectionRectangleF.IntersectsWith(RectangleTools.Zoom(wi.Dimensions, zoom, 0, 0, view_x, view_y)) && wi.IsMarked)
									{
										wi.Unmark();
										marked = true;
									}
								}
							}
						}

						foreach (GuiElementBase el in elements)
						{
							if (el.Visible && el is GuiWidget)
							{
								GuiWidget wi = (GuiWidget)el;
								{
									if (selectionRectangleF.IntersectsWith(RectangleTools.Zoom(wi.Dimensions, zoom, 0, 0, view_x, view_y)))
									{
										if (!wi.IsMarked)
										{
											selectedWidget = wi;
											marked = true;
										}

										wi.Mark();
									}
								}
							}
						}
					}

					// SelectionChanged is raised once per move, not once per widget.
					if (marked)
						emitSelectionChanged();

					Refresh();
				}
				else
				{
					lock (elements)
					{
						for (int i = osd.Count - 1; i >= 0; i--)
						{
							if (osd[i].Visible)
								osd[i].MouseMove(e);
						}
						for (int i = elements.Count - 1; i >= 0; i--)
						{
							if (elements[i].Visible)
							{
								elements[i].MouseMove(e);
							}
						}
					}
					CheckUpdate();
				}
			}
		}

		public event EventHandler SelectionChanged;

		private void emitSelectionChanged()
		{
			if (SelectionChanged != null)
			{
				SelectionChanged(this, new EventArgs());
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// While the zoom modifier is held, key-down goes nowhere, not even to the base class;
			// key-up is always passed on.
			if (!zoomActive)
			{
				base.OnKeyDown(e);
				lock (elements)
				{
					foreach (GuiElementBase el in elements)
					{
						el.KeyDown(e);
					}
				}
				CheckUpdate();
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			lock (elements)
			{
				foreach (GuiElementBase el in elements)
				{
					el.KeyUp(e);
				}
			}
			CheckUpdate();
		}

		/// <summary>
		/// Sends key input from outside the panel to the elements, without the zoom modifier check.
		/// </summary>
		public void KeyDownExternal(KeyEventArgs e)
		{
			lock (elements)
			{
				foreach (GuiElementBase el in elements)
				{
					el.KeyDown(e);
				}
			}
			CheckUpdate();
		}

		public void KeyUpExternal(KeyEventArgs e)
		{
			lock (elements)
			{
				foreach (GuiElementBase el in elements)
				{
					el.KeyUp(e);
				}
			}
			CheckUpdate();
		}

		private void mouseWheelRotate(MouseEventArgs e)
		{
			lock (elements)
			{
				foreach (GuiElementBase c in elements)
				{
					c.MouseWheel(e);
				}
			}
			CheckUpdate();
		}

		/// <summary>
		/// Checks both lists and repaints at most once.
		/// </summary>
		public void CheckUpdate()
		{
			bool update = false;
			lock (elements)
			{
				foreach (GuiElementBase e in osd)
				{
					if (e.Visible && e.Update)
						update = true;
				}
				foreach (GuiElementBase e in elements)
				{
					if (e.Visible && e.Update)
						update = true;
				}
			}
			if (update) Refresh();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// On hiding, every element is told that it lost focus.
			if (!Visible)
			{
				lock (elements)
				{
					foreach (GuiElementBase el in elements)
					{
						el.FocusLost();
					}
				}
			}
		}
	}
}
