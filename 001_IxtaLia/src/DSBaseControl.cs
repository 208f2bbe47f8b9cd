using System;

using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace IxtaLia
{
	/// <summary>
	/// This is the base class that all controls inherit from.  This class cannot be instantiated directly.
	/// </summary>
	public abstract class DSBaseControl
	{

		// This is the texture that will be used in rendering.  If it isn't created yet, it will be created.  It should
		// only be created once and shared with everyone.  Due to it being static, the full blown name of it needs to be
		// declared explicitly.
		protected static string m_cFORMTEXTUREKEY = "System_FormAndControlGraphics";
		/// <summary>
		/// Field separator for serialized records. No field value may contain it, or the fields
		/// after it shift.
		/// </summary>
		protected static string m_cSEP = "[CSep;]";
		/// <summary>
		/// The version tags are the first field of a record and pick how DeSerialize reads it.
		/// </summary>
		protected static string m_cVERSION_20 = "CtrlVrsn2.0";
		protected static string m_cVERSION_30 = "CtrlVrsn3.0";
		protected static string m_cVERSION_31 = "CtrlVrsn3.1";
		protected static string m_cVERSION_32 = "CtrlVrsn3.2";

		//these are the members that can be serialized
		protected Vector2 m_vSize = new Vector2(0, 0);
		protected Vector2 m_vPos = new Vector2(0, 0);
		private String m_sName = "";
		private String m_sMouseCursorTextureKey = "";
		private Color m_oFontColor = Color.Black;
		protected bool m_bVisible = true;
		protected bool m_bEnabled = true;
		protected AnchorStyles m_nAnchorStyle = AnchorStyles.Top | AnchorStyles.Left;
		protected string m_sGobBorderKey = "";

		//these are some properties that keep track of internals
		protected double m_dElapsedTime;
		protected double m_dAppTime;
		protected bool m_bIsMouseOver;
		protected DSForms m_oForms;
		protected DSForm m_oForm;
		private Font m_oFont;
		protected DSGraphicsWrapper m_oDSGraphicsWrapper;
		protected Key m_oHotKey;
		protected object m_oUserData;
		private double m_nTimeMouseHasHovered = 0.0;
		private Vector2 m_vMouseHoverLocationInControlSpace = Vector2.Empty;
		private bool m_bMouseHoverEventFired = false;

		//this is the time that the mouse must hover in a control before the MouseHover event is fired
		private double m_nTimeMouseHasToHover = 1.0;

		#region EventizeMe

		public event EventHandler MouseWheelMove;
		public event EventHandler MouseDown;
		public event EventHandler MouseUp;
		public event EventHandler MouseClick;
		public event EventHandler MouseMove;
		public event EventHandler MouseEnter;
		public event EventHandler MouseHover;
		public event EventHandler MouseLeave;
		public event EventHandler KeyUp;
		public event EventHandler KeyDown;
		public event EventHandler DragDrop;
		public event EventHandler DragOver;
		public event EventHandler DragEnter;
		public event EventHandler DragLeave;
		public event EventHandler RenderEvent;

		protected void RaiseMouseWheelMoveEvent(DSBaseControl oSender, long nDirection)
		{
			DSMouseWheelMoveEventArgs e = null;

			// Event args are built only when there are subscribers.
			if (MouseWheelMove != null)
			{
				e = new DSMouseWheelMoveEventArgs(nDirection);
				MouseWheelMove(oSender, e);
			}
		}

		protected void RaiseMouseDownEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace, long nButton)
		{
			DSMouseClickEventArgs e = null;

			if (MouseDown != null)
			{
				e = new DSMouseClickEventArgs(vMousePosInControlSpace, nButton);
				MouseDown(oSender, e);
			}
		}

		protected void RaiseMouseUpEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace, long nButton)
		{
			DSMouseClickEventArgs e = null;

			if (MouseUp != null)
			{
				e = new DSMouseClickEventArgs(vMousePosInControlSpace, nButton);
				MouseUp(oSender, e);
			}
		}

		protected void RaiseMouseClickEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace, long nButton)
		{
			DSMouseClickEventArgs e = null;

			if (MouseClick != null)
			{
				e = new DSMouseClickEventArgs(vMousePosInControlSpace, nButton);
				MouseClick(oSender, e);
			}
		}

		protected void RaiseMouseMoveEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace, bool[] baButtons)
		{
			DSMouseMoveEventArgs e = null;

			if (MouseMove != null)
			{
				e = new DSMouseMoveEventArgs(vMousePosInControlSpace, baButtons);
				MouseMove(oSender, e);
			}
		}

		protected void RaiseKeyUpEvent(DSBaseControl oSender, Key oKey, bool[] oState)
		{
			DSKeyEventArgs e = null;

			if (KeyUp != null)
			{
				e = new DSKeyEventArgs(oKey, oState);
				KeyUp(oSender, e);
			}
		}

		protected void RaiseKeyDownEvent(DSBaseControl oSender, Key oKey, bool[] oState)
		{
			DSKeyEventArgs e = null;

			if (KeyDown != null)
			{
				e = new DSKeyEventArgs(oKey, oState);
				KeyDown(oSender, e);
			}
		}

		protected void RaiseMouseEnterEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace, bool[] baButtons)
		{
			DSMouseMoveEventArgs e = null;

			if (MouseEnter != null)
			{
				e = new DSMouseMoveEventArgs(vMousePosInControlSpace, baButtons);
				MouseEnter(oSender, e);
			}
		}

		protected void RaiseMouseHoverEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace)
		{
			DSMouseMoveEventArgs e = null;

			if (MouseHover != null)
			{
				e = new DSMouseMoveEventArgs(vMousePosInControlSpace, null);
				MouseHover(oSender, e);
			}
		}


		protected void RaiseMouseLeaveEvent(DSBaseControl oSender, Vector2 vMousePosInControlSpace, bool[] baButtons)
		{
			DSMouseMoveEventArgs e = null;

			if (MouseLeave != null)
			{
				e = new DSMouseMoveEventArgs(vMousePosInControlSpace, baButtons);
				MouseLeave(oSender, e);
			}
		}

		protected void RaiseDragDropEvent(DSBaseControl oSender)
		{
			DSDragEventArgs e = null;

			if (DragDrop != null)
			{
				e = new DSDragEventArgs(oSender, m_oForms);
				DragDrop(oSender, e);
			}
		}

		protected void RaiseDragOverEvent(DSBaseControl oSender)
		{
			DSDragEventArgs e = null;

			if (DragOver != null)
			{
				e = new DSDragEventArgs(oSender, m_oForms);
				DragOver(oSender, e);
			}
		}

		protected void RaiseDragEnterEvent(DSBaseControl oSender)
		{
			DSDragEventArgs e = null;

			if (DragEnter != null)
			{
				e = new DSDragEventArgs(oSender, m_oForms);
				DragEnter(oSender, e);
			}
		}

		protected void RaiseDragLeaveEvent(DSBaseControl oSender)
		{
			DSDragEventArgs e = null;

			if (DragLeave != null)
			{
				e = new DSDragEventArgs(oSender, m_oForms);
				DragLeave(oSender, e);
			}
		}

		protected void RaiseRenderEvent(DSBaseControl oSender)
		{
			EventArgs e = null;

			if (RenderEvent != null)
			{
				e = new EventArgs();
				RenderEvent(oSender, e);
			}

		}

		#endregion

		public DSBaseControl()
		{
		}

		public DSBaseControl(DSForms oForms, DSForm oForm)
		{
			//store everything
			m_oForms = oForms;
			m_oForm = oForm;

		}

		/// <summary>
		/// Call this to draw the form
		/// </summary>
		public virtual void Render()
		{

			// The fill is drawn before the border so the border pieces sit on top of it.
			// RenderEvent is raised last for custom drawing.
			DSGobTable oGob;
			Rectangle oFillRect;

			if (m_sGobBorderKey.Length > 0)
			{
				oGob = DSResourceManager.GetGlobalInstance().GetGobTable(m_sGobBorderKey);
				if (oGob != null)
				{
					// The fill rectangle is the control size shrunk by the border insets. For
					// example, a 100x50 control with insets of 4 on every side gives a 92x42 fill
					// at (4,4).
					oFillRect = new Rectangle((int)oGob.BorderFillDiffPoint_Left, (int)oGob.BorderFillDiffPoint_Top, (int)(Size.X - oGob.BorderFillDiffPoint_Left - oGob.BorderFillDiffPoint_Right), (int)(Size.Y - oGob.BorderFillDiffPoint_Top - oGob.BorderFillDiffPoint_Bottom));
					if (oGob.BorderFillType == enumBorderFillType.Graphic)
					{
						m_oForm.RenderTexture2D(oGob.BorderFillGraphicKey, oFillRect, oGob.BorderFillColor, Rectangle.Empty);
					}
					else if (oGob.BorderFillType == enumBorderFillType.Color)
					{
						m_oForm.RenderRect2D(oFillRect, oGob.BorderFillColor);
					}
					// The border keys are passed in the order the DrawBorder parameters expect:
					// upper left, upper middle, upper right, middle left, middle right, lower
					// left, lower middle, lower right.
					DrawBorder(oGob.BorderGraphicKey[0], oGob.BorderGraphicKey[1], oGob.BorderGraphicKey[2], oGob.BorderGraphicKey[3], oGob.BorderGraphicKey[4], oGob.BorderGraphicKey[5], oGob.BorderGraphicKey[6], oGob.BorderGraphicKey[7]);
				}
				else
				{
					// A border key that is set but not loaded stops rendering with an exception
					// rather than drawing without a border.
					throw new Exception("Unable to find border <" + m_sGobBorderKey + "> in the Gob files loaded.");
				}
			}
			RaiseRenderEvent(this);
		}

		public void DrawBorder(string sGraphicKey_UpperLeft, string sGraphicKey_UpperMiddle, string sGraphicKey_UpperRight, string sGraphicKey_MiddleLeft, string sGraphicKey_MiddleRight, string sGraphicKey_LowerLeft, string sGraphicKey_LowerMiddle, string sGraphicKey_LowerRight)
		{
			Rectangle oDest;
			Point oPoint;

			oPoint = Location;
			// The border covers the whole control bounds at its Location, with the size truncated
			// to whole pixels.
			oDest = new Rectangle(oPoint.X, Location.Y, (int)Size.X, (int)Size.Y);
			this.DSGraphicsWrapper.RenderBorder(oDest, sGraphicKey_UpperLeft, sGraphicKey_UpperMiddle, sGraphicKey_UpperRight, sGraphicKey_MiddleLeft, sGraphicKey_MiddleRight, sGraphicKey_LowerLeft, sGraphicKey_LowerMiddle, sGraphicKey_LowerRight);
		}

		
		/// <summary>
		/// If this control has a special cursor reference, then return it
		/// </summary>
		public virtual string GetCurrentCursorTextureKey(Vector2 vMousePosInControlSpace)
		{
			return m_sMouseCursorTextureKey;
		}

		/// <summary>
		/// Call this function repeatedly to let the form know about the passage of time
		/// dAppTime ALWAYS relates to the current time, and dElapsedTime relates to the difference of time
		/// between each FrameMove() call.
		/// </summary>
		public virtual void FrameMove(double dElapsedTime, double dAppTime)
		{

			DSBaseControl oControl = null;
			Vector2 vMousePosInControlSpace;

			//store everything
			vMousePosInControlSpace = new Vector2(m_oForms.DSInputWrapper.MouseCursor.X - Location.X, m_oForms.DSInputWrapper.MouseCursor.Y - Location.Y);
			m_dElapsedTime = dElapsedTime;
			m_dAppTime = dAppTime;

			// Hover timing restarts whenever the control is hidden, the cursor is outside it, or
			// the cursor has drifted more than 10 units from where hovering began. The start point
			// is kept, not updated, so slow creeping beyond 10 units also restarts it.
			if (!Visible || !ContainsPoint(new Point((int)m_oForms.DSInputWrapper.MouseCursor.X, (int)m_oForms.DSInputWrapper.MouseCursor.Y)) || (vMousePosInControlSpace - m_vMouseHoverLocationInControlSpace).Length() > 10)
			{
				m_nTimeMouseHasHovered = 0.0;
				m_vMouseHoverLocationInControlSpace = vMousePosInControlSpace;
				m_bMouseHoverEventFired = false;
				return;
			}

			// Only the topmost hit under the cursor may fire hover, so a control covered by
			// another form does not fire it too.
			oControl = m_oForms.GetFormAt(m_oForms.DSInputWrapper.MouseCursor);
			m_nTimeMouseHasHovered += dElapsedTime;
			// The event fires once per hover. The flag is cleared only by the reset above. It
			// reports the point where hovering began, not the current cursor position. With a
			// threshold of 1.0 and frames of 0.3, it fires on the fourth frame, when the total
			// reaches 1.2.
			if (m_nTimeMouseHasHovered > m_nTimeMouseHasToHover && !m_bMouseHoverEventFired && oControl == this)
			{
				m_bMouseHoverEventFired = true;
				this.OnMouseHover(m_vMouseHoverLocationInControlSpace);
			}

		}

		public virtual void SetFocus()
		{
			m_oForm.SetFocus(this);
		}

		public virtual void DoDragDrop(object oData)
		{
			// The source becomes the first drag-over target, so moving off it raises DragLeave on
			// the source.
			m_oForms.DragAndDropInProgress = true;
			m_oForms.DragAndDropData = oData;
			m_oForms.CurrentlyDragAndDropOver = this;
			m_oForms.DragAndDropSourceControl = this;
		}

		public virtual void OnDragOver()
		{
			RaiseDragOverEvent(this);
		}

		public virtual void OnDragLeave()
		{
			RaiseDragLeaveEvent(this);
		}

		public virtual void OnDragEnter()
		{
			RaiseDragEnterEvent(this);
		}

		public virtual void OnDragDrop()
		{
			RaiseDragDropEvent(this);
			// The in-progress flag is cleared only after the handlers have run, so they still see
			// the drag state and data.
			m_oForms.DragAndDropInProgress = false;
		}

		public virtual Boolean OnMouseWheelMove(long nDirection)
		{
			// The base handlers always return false. Overrides report whether they consumed the
			// input.
			bool bHandled = false;
			RaiseMouseWheelMoveEvent(this, nDirection);
			return bHandled;
		}

		public virtual Boolean OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
		{
			bool bHandled = false;
			RaiseMouseDownEvent(this, vMousePosInControlSpace, nButton);
			return bHandled;
		}

		public virtual Boolean OnMouseUp(Vector2 vMousePosInControlSpace, long nButton)
		{
			bool bHandled = false;
			RaiseMouseUpEvent(this, vMousePosInControlSpace, nButton);
			// The drop goes to whichever control or form is currently recorded as the drag target,
			// which need not be the control receiving the mouse-up. If no target is recorded, this
			// control takes it.
			if (m_oForms.DragAndDropInProgress && !bHandled && m_bEnabled)
			{
				if (m_oForms.CurrentlyDragAndDropOver != null)
				{
					if (DSMisc.BottomMostBaseType(m_oForms.CurrentlyDragAndDropOver.GetType()).FullName == "IxtaLia.DSForm")
					{
						((DSForm)m_oForms.CurrentlyDragAndDropOver).OnDragDrop();
					}
					else
					{
						((DSBaseControl)m_oForms.CurrentlyDragAndDropOver).OnDragDrop();
					}
				}
				else
				{
					OnDragDrop();
				}
			}
			return bHandled;
		}

		public virtual Boolean OnMouseClick(Vector2 vMousePosInControlSpace, long nButton)
		{
			bool bHandled = false;
			RaiseMouseClickEvent(this, vMousePosInControlSpace, nButton);
			return bHandled;
		}

		public virtual Boolean OnMouseMove(Vector2 vMousePosInControlSpace, bool[] baButtons)
		{
			bool bHandled = false;

			//fire the event
			RaiseMouseMoveEvent(this, vMousePosInControlSpace, baButtons);

			//if nobody handled it
			if (!bHandled)
			{
				//if it is a different control that the mouse is over, then fire enter/leave events
				if (m_oForms.CurrentlyMovingOver != this)
				{
					if (m_oForms.CurrentlyMovingOver != null)
					{
						// The tracked object may be a form or a control, so its most basic type
						// name decides which cast and handler are used.
						if (DSMisc.BottomMostBaseType(m_oForms.CurrentlyMovingOver.GetType()).FullName == "IxtaLia.DSForm")
						{
							((DSForm)m_oForms.CurrentlyMovingOver).OnMouseLeave(vMousePosInControlSpace, baButtons);
						}
						else
						{
							((DSBaseControl)m_oForms.CurrentlyMovingOver).OnMouseLeave(vMousePosInControlSpace, baButtons);
						}
					}

					OnMouseEnter(vMousePosInControlSpace, baButtons);
					m_oForms.CurrentlyMovingOver = this;

				}

				//if we are doing drag and drop, then process the drag over event properly
				if (m_oForms.DragAndDropInProgress)
				{
					// While dragging, repeated moves over the same target raise DragOver. Moving
					// to a new target raises DragLeave on the old one, switches the target, then
					// raises DragEnter on this one.
					if (m_oForms.CurrentlyDragAndDropOver == this)
					{
						OnDragOver();
					}
					else
					{
						if (DSMisc.BottomMostBaseType(m_oForms.CurrentlyDragAndDropOver.GetType()).FullName == "IxtaLia.DSForm")
						{
							((DSForm)m_oForms.CurrentlyDragAndDropOver).OnDragLeave();
						}
						else
						{
							((DSBaseControl)m_oForms.CurrentlyDragAndDropOver).OnDragLeave();
						}
						m_oForms.CurrentlyDragAndDropOver = this;
						OnDragEnter();
					}
				}
			}
			return bHandled;
		}

		public virtual Boolean OnMouseEnter(Vector2 vMousePosInControlSpace, bool[] baButtons)
		{
			bool bHandled = false;
			m_bIsMouseOver = true;
			RaiseMouseEnterEvent(this, vMousePosInControlSpace, baButtons);
			return bHandled;
		}

		public virtual Boolean OnMouseHover(Vector2 vMousePosInControlSpace)
		{
			bool bHandled = false;
			RaiseMouseHoverEvent(this, vMousePosInControlSpace);
			return bHandled;
		}

		public virtual Boolean OnMouseLeave(Vector2 vMousePosInControlSpace, bool[] baButtons)
		{
			bool bHandled = false;
			m_bIsMouseOver = false;
			RaiseMouseLeaveEvent(this, vMousePosInControlSpace, baButtons);
			return bHandled;
		}

		public virtual Boolean OnKeyDown(Key oKey, bool[] oState)
		{
			bool bHandled = false;
			RaiseKeyDownEvent(this, oKey, oState);
			return bHandled;
		}

		public virtual Boolean OnKeyUp(Key oKey, bool[] oState)
		{
			bool bHandled = false;
			RaiseKeyUpEvent(this, oKey, oState);
			return bHandled;
		}

		/// <summary>
		/// This informs the control to write itself out and return a string.  This is the highest level routine
		/// of serialization.  The base class serializes the 'Control' data to the string.  It is then up to
		/// any inherited classes from this(except for DSForms and DSForm) to use this base class functionality
		/// then stuff their own additional data in the string.
		/// </summary>
		public virtual string Serialize()
		{
			String sVal = "";
			// Always written as the newest version. DeSerialize keeps reading the older tags.
			sVal = m_cVERSION_32
				+ m_cSEP
				+ m_sName
				+ m_cSEP
				+ m_vSize.X.ToString()
				+ m_cSEP
				+ m_vSize.Y.ToString()
				+ m_cSEP
				+ m_vPos.X.ToString()
				+ m_cSEP
				+ m_vPos.Y.ToString()
				+ m_cSEP
				+ Visible.ToString()
				+ m_cSEP
				+ Enabled.ToString()
				+ m_cSEP
				+ Convert.ToInt64(m_nAnchorStyle).ToString()
				+ m_cSEP
				+ m_sGobBorderKey
				+ m_cSEP
				+ m_nTimeMouseHasToHover.ToString()
				+ m_cSEP
				+ m_oFontColor.ToArgb()
				+ m_cSEP
				;
			// Without a font, three empty fields are still written so the field count and nExtLoc
			// of 15 stay the same. Color is written as a signed ARGB integer and read back with
			// Color.FromArgb.
			if (m_oFont == null)
			{
				sVal = sVal
					+ ""
					+ m_cSEP
					+ ""
					+ m_cSEP
					+ ""
					;
			}
			else
			{
				sVal = sVal
					+ m_oFont.Name
					+ m_cSEP
					+ m_oFont.Size.ToString()
					+ m_cSEP
					+ Convert.ToInt32(m_oFont.Style).ToString()
					;
			}
			return sVal;
		}

		/// <summary>
		/// This is a routine that re-initializes a control from a previously serialized string.  This base class
		/// fills the 'Control' values with the read data.  Then it fills in the inherited object values.  The base class
		/// can return any remaining data to the caller.  It is upto the inherited classes to use the base class 
		/// and then take that data as well.
		/// </summary>
		public virtual string DeSerialize(string sRecord)
		{
			string[] sRecordParsed;
			string sReturn = "";
			// A record with no recognised version tag is read with nStart 0 and nExtLoc 7, so only
			// name, size, position, Visible and Enabled are taken from it and everything from
			// index 7 on goes back to the caller.
			long nStart = 0;
			// nExtLoc is the index of the first field owned by a subclass. It must match how many
			// fields the base class wrote for that version.
			int nExtLoc = 7;

			//split it apart
			sRecordParsed = DSMisc.Split(sRecord, m_cSEP);

			//depending on the version
			if (sRecordParsed[0] == m_cVERSION_20)
			{
				nStart = 1;
				nExtLoc = 9;
			}
			else if (sRecordParsed[0] == m_cVERSION_30)
			{
				nStart = 1;
				nExtLoc = 10;
			}
			else if (sRecordParsed[0] == m_cVERSION_31)
			{
				nStart = 1;
				nExtLoc = 11;
			}
			else if (sRecordParsed[0] == m_cVERSION_32)
			{
				nStart = 1;
				// Version 3.2 holds the tag plus 14 base fields (name, size X and Y, position X
				// and Y, visible, enabled, anchor, border key, hover time, color, font name, size
				// and style) at indices 0 to 14, so subclass data starts at 15.
				nExtLoc = 15;
			}

			//parse out the control parts first
			m_sName = sRecordParsed[0 + nStart];

			//parse the vectors
			m_vSize = new Vector2(0, 0);
			m_vSize.X = (float)Convert.ToDouble((sRecordParsed[1 + nStart]));
			m_vSize.Y = (float)Convert.ToDouble((sRecordParsed[2 + nStart]));
			m_vPos = new Vector2(0, 0);
			m_vPos.X = (float)Convert.ToDouble((sRecordParsed[3 + nStart]));
			m_vPos.Y = (float)Convert.ToDouble((sRecordParsed[4 + nStart]));
			Visible = Convert.ToBoolean(sRecordParsed[5 + nStart]);
			Enabled = Convert.ToBoolean(sRecordParsed[6 + nStart]);
			// Each later version only appends fields, so each newer field is read only for the
			// versions that wrote it. Older records keep the defaults already in the members.
			if (sRecordParsed[0] == m_cVERSION_20 || sRecordParsed[0] == m_cVERSION_30 || sRecordParsed[0] == m_cVERSION_31 || sRecordParsed[0] == m_cVERSION_32)
			{
				m_nAnchorStyle = (AnchorStyles)Convert.ToInt64(sRecordParsed[7 + nStart]);
			}
			if (sRecordParsed[0] == m_cVERSION_30 || sRecordParsed[0] == m_cVERSION_31 || sRecordParsed[0] == m_cVERSION_32)
			{
				m_sGobBorderKey = sRecordParsed[8 + nStart];
			}
			if (sRecordParsed[0] == m_cVERSION_31 || sRecordParsed[0] == m_cVERSION_32)
			{
				m_nTimeMouseHasToHover = Convert.ToDouble(sRecordParsed[9 + nStart]);
			}
			if (sRecordParsed[0] == m_cVERSION_32)
			{
				FontColor = Color.FromArgb(Convert.ToInt32(sRecordParsed[10 + nStart]));
				// An empty font name is how Serialize records "no font"; the size and style fields
				// are still present but ignored.
				if (sRecordParsed[11 + nStart].Length > 0)
				{
					m_oFont = new Font(sRecordParsed[11 + nStart], (float)Convert.ToDouble(sRecordParsed[12 + nStart]), (FontStyle)Convert.ToInt32(sRecordParsed[13 + nStart]));
				}
				else
				{
					m_oFont = null;
				}
			}

			// Size and position were written straight to the fields, bypassing the property
			// setters, so OnResize is raised once here after everything is loaded.
			OnResize();
			// The remaining fields are joined again with the separator and no trailing one, so a
			// subclass can parse the result with the same split. For example, with parts [...,
			// "a", "b"] after nExtLoc, it returns "a[CSep;]b".
			for (int n = nExtLoc; n < sRecordParsed.Length; n++)
			{
				sReturn = sReturn + sRecordParsed[n];
				if (n < sRecordParsed.Length - 1)
				{
					sReturn = sReturn + m_cSEP;
				}
			}

			return sReturn;
		}

		/// <summary>
		/// This creates a new control from this one that is an exact copy in all values
		/// </summary>
		public virtual DSBaseControl Copy()
		{
			String sFullControlText = "";
			object[] oParams = null;
			System.Reflection.Assembly oAsm = null;
			Type oTypeOfForms = null;
			Type oCtrlType = null;
			DSBaseControl oNewControl = null;

			//first get the type for ourselves
			oCtrlType = GetType();

			//next load the assembly for this guy (this assumes that the namespace is always the same as the dll name
			oAsm = System.Reflection.Assembly.Load(oCtrlType.Namespace);

			// Get the Type for the class you want to build
			oTypeOfForms = oAsm.GetType(oCtrlType.FullName);

			// Create an object array with the constructor arguments you want to use
			oParams = new object[2] { this.Forms, this.Form };

			// Call the constructor passing the arguments using the default CultureInfo 
			oNewControl = (DSBaseControl)System.Activator.CreateInstance(oTypeOfForms, oParams);

			//next, save ourselves as a string and then recreate ourselves from that string
			sFullControlText = Serialize();
			oNewControl.DeSerialize(sFullControlText);

			//now, just return the new control
			return oNewControl;
		}

		/// <summary>
		/// This routine is called when the form is first added to a window
		/// </summary>
		public virtual void OnInitialize()
		{
		}


		public virtual void OnResize()
		{
		}

		/// <summary>
		/// Routine that should return the TRUE state if the control is one that will receive the focus when
		/// it is clicked on
		/// </summary>
		public virtual Boolean CanHaveFocus
		{
			get
			{
				return false;
			}
		}


		/// <summary>
		/// Called when this object receives the focus, see Forms to start this off in a Form.GotFocus()
		/// </summary>
		public virtual void OnFocusIn()
		{
		}

		/// <summary>
		/// Called when this object loses the focus, see Forms to start this off in a Form.LostFocus()
		/// </summary>
		public virtual void OnFocusOut()
		{
		}

		/// <summary>
		/// This is a function that is called when a hot key is pressed related to this control
		/// </summary>
		public virtual void OnHotKey()
		{
		}

		#region Properties

		/// <summary>
		/// Returns if the passed in point in form space is within the bounding rect of this control
		/// </summary>
		public virtual Boolean ContainsPoint(Point oPointInFormSpace)
		{

			// Edges are inclusive. At position 10 with width 20, X values from 10 to 30 all count
			// as inside.
			if (oPointInFormSpace.X >= m_vPos.X && oPointInFormSpace.Y >= m_vPos.Y && oPointInFormSpace.X <= (m_vPos.X + m_vSize.X) && oPointInFormSpace.Y <= (m_vPos.Y + m_vSize.Y))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True if this control is enabled
		/// </summary>
		public virtual Boolean Enabled
		{
			get
			{
				return m_bEnabled;
			}
			set
			{
				m_bEnabled = value;
			}
		}

		/// <summary>
		/// True if this control is visible
		/// </summary>
		public virtual Boolean Visible
		{
			get
			{
				return m_bVisible;
			}
			set
			{
				m_bVisible = value;
			}
		}

		/// <summary>
		/// The Y pos of the control
		/// </summary>
		public virtual int Top
		{
			get
			{
				return (int)m_vPos.Y;
			}
			set
			{
				m_vPos.Y = value;
			}
		}

		/// <summary>
		/// The X pos of the control
		/// </summary>
		public virtual int Left
		{
			get
			{
				return (int)m_vPos.X;
			}
			set
			{
				m_vPos.X = value;
			}
		}

		/// <summary>
		/// Returns the right point of the control
		/// </summary>
		public virtual int Right
		{
			get
			{
				return (int)(m_vPos.X + m_vSize.X);
			}
		}

		/// <summary>
		/// Returns the bottom point of the control
		/// </summary>
		public virtual int Bottom
		{
			get
			{
				return (int)(m_vPos.Y + m_vSize.Y);
			}
		}

		/// <summary>
		/// Gets/Sets the location of this control
		/// </summary>
		public virtual Point Location
		{
			get
			{
				Point oPoint;

				oPoint = new Point((int)m_vPos.X, (int)m_vPos.Y);
				return oPoint;
			}
			set
			{
				// Setting Location raises OnResize, but setting Top or Left directly does not.
				m_vPos.X = value.X;
				m_vPos.Y = value.Y;
				OnResize();
			}
		}

		/// <summary>
		/// Gets/Sets the size of this control
		/// </summary>
		public virtual Vector2 Size
		{
			get
			{
				return m_vSize;
			}
			set
			{
				// Every size change goes through OnResize so subclasses can re-lay out.
				m_vSize = value;
				OnResize();
			}
		}

		/// <summary>
		/// Gets/Sets the position of this control(relative to its' container)
		/// </summary>
		private Vector2 Pos
		{
			get
			{
				return m_vPos;
			}
			set
			{
				m_vPos = value;
				OnResize();
			}
		}

		/// <summary>
		/// Gets/Sets the name of this control
		/// </summary>
		public virtual String Name
		{
			get
			{
				return m_sName;
			}
			set
			{
				m_sName = value;
			}
		}


		/// <summary>
		/// Gets/Sets the mouse cursor texture key for this control
		/// </summary>
		public virtual String MouseCursorTextureKey
		{
			get
			{
				return m_sMouseCursorTextureKey;
			}
			set
			{
				m_sMouseCursorTextureKey = value;
			}
		}

		/// <summary>
		/// The color of the font drawn by this control
		/// </summary>
		public virtual Color FontColor
		{
			get
			{
				return m_oFontColor;
			}
			set
			{
				m_oFontColor = value;
			}
		}

		/// <summary>
		/// The font used by this control
		/// </summary>
		public virtual Font Font
		{
			get
			{
				return m_oFont;
			}
			set
			{
				m_oFont = value;
			}
		}

		/// <summary>
		/// This is the graphics wrapper used by this control
		/// </summary>
		public virtual DSGraphicsWrapper DSGraphicsWrapper
		{
			get
			{
				return m_oDSGraphicsWrapper;
			}
			set
			{
				m_oDSGraphicsWrapper = value;
			}
		}

		/// <summary>
		/// Gets the elapsed time
		/// </summary>
		public virtual double ElapsedTime
		{
			get
			{
				return m_dElapsedTime;
			}
		}

		/// <summary>
		/// Gets the application time
		/// </summary>
		public virtual double AppTime
		{
			get
			{
				return m_dAppTime;
			}
		}

		/// <summary>
		/// Gets/Sets a key value for this form.  This allows the user to assign a hot key for this form
		/// NOTE: If more than one control holds onto a Key value...then the control closest to the top of the 
		/// Z order(in the form being processed) is chosen as the target of the KeyDown event.
		/// </summary>
		public virtual Key HotKey
		{
			get
			{
				return m_oHotKey;
			}
			set
			{
				m_oHotKey = value;
			}
		}


		/// <summary>
		/// Gets/Sets a user data object that is associated with this control(internally)
		/// </summary>
		public virtual object UserData
		{
			get
			{
				return m_oUserData;
			}
			set
			{
				m_oUserData = value;
			}
		}

		/// <summary>
		/// Gets/Sets the Forms object that this Form belongs to.  This value cannot be NULL
		/// </summary>
		public virtual DSForms Forms
		{
			get
			{
				return m_oForms;
			}
			set
			{
				m_oForms = value;
			}
		}

		/// <summary>
		/// Gets/Sets the form that this control belongs to.  This value cannot be NULL
		/// </summary>
		public virtual DSForm Form
		{
			get
			{
				return m_oForm;
			}
			set
			{
				m_oForm = value;
			}
		}
		/// <summary>
		/// Gets/Sets the anchor style for this control
		/// </summary>
		public virtual AnchorStyles Anchor
		{
			get
			{
				return m_nAnchorStyle;
			}
			set
			{
				m_nAnchorStyle = value;
			}
		}

		/// <summary>
		/// Gets/Sets the gob border key for this control
		/// </summary>
		public virtual string GobBorderKey
		{
			get
			{
				return m_sGobBorderKey;
			}
			set
			{
				m_sGobBorderKey = value;
			}
		}

		/// <summary>
		/// Gets/Sets the time that the mouse must hover over the control before the MouseHover event is fired
		/// </summary>
		public virtual double TimeMouseHasToHover
		{
			get
			{
				return m_nTimeMouseHasToHover;
			}
			set
			{
				// Setting this has no effect on a hover already in progress until the threshold is
				// compared again on the next FrameMove.
				m_nTimeMouseHasToHover = value;
			}
		}
		#endregion

	}
}
