/*
 * Keeps a fixed-size array of DSForm objects in z-order, where the highest used slot is the form
 * drawn on top and hit first, and routes mouse and keyboard input to them. Each input method first
 * raises this container's own event, then finds the target form by searching from the top down. It
 * converts screen coordinates to form-local ones by subtracting the form's Location, and it tracks
 * a focus form for keys and a mouse-down form that captures later moves and the release. Remove
 * only nulls a slot, and MoveFormToTop compacts the gaps through ReShuffleZOrders before placing a
 * form on top. Forms can be written to and rebuilt from CRLF-separated text lines, with each
 * form's type recreated by reflection.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace IxtaLia
{
	/// <summary>
	/// This is the container that stores all of the forms.
	/// </summary>
    public class DSForms
    {
        protected object m_oDragAndDropSourceControl = null;//This is the control that started the drag and drop
        protected bool m_bDragAndDropInProgress = false;//Flag controlling whether or not we are in the middle of drag and drop
        protected object m_oDragAndDropData = null;//Data this array is dragged and dropped with
        protected object m_oCurrentlyDragAndDropOver = null;//This is the control the mouse is currently dragging and dropping over
        /// <summary>
        /// OnMouseMove casts this value to DSBaseControl, so anything stored here through the
        /// CurrentlyMovingOver setter must be one.
        /// </summary>
        protected object m_oCurrentlyMovingOver = null;//This is the control the mouse is currently moving over
        #region Private Members
        /// <summary>
        /// Slots below m_nNextFreeIndex can be null after Remove, so any code that walks this array
        /// must skip null entries, as the loops here do.
        /// </summary>
        private DSForm[] m_oaFormsInZOrder = null;//Array of forms.  The highest used index is the top form.
        /// <summary>
        /// Remove never lowers this value. It only drops when ReShuffleZOrders finds a gap with no
        /// filled slot above it, so removed slots keep counting against the 50-slot limit until
        /// MoveFormToTop runs.
        /// </summary>
        private int m_nNextFreeIndex = 0;//Index of next free element in array.
        private int m_nMaxFormSize = 50;//The max number of forms the array can hold.
        /// <summary>
        /// A value of -1 means the cursor has passed the last form; GetEOF reports exactly this.
        /// </summary>
        private int m_nCurrentMoveIndex = -1;//Index of the current form.  Used by the MoveNext, MoveFirst, and GetEOF functions.
        private DSForm m_oFormMouseDownOn = null;//The Form we mousedown'd on.  We need this to help us with dragging and the whole mouse down concept.
        private DSForm m_oFormWithFocus = null;//Form which has current input focus.
        private DSGraphicsWrapper m_oDSGraphicsWrapper = null;//This is the graphics wrapper from DirectX we have to have to render the forms.
        private DSInputWrapper m_oDSInputWrapper = null;//This is the input wrapper from DirectX we have to have to get the forms input.
        #endregion

        #region "Events"
        public event EventHandler MouseWheelMove;
        public event EventHandler MouseDown;
        public event EventHandler MouseUp;
        public event EventHandler MouseClick;
        public event EventHandler MouseMove;
        public event EventHandler MouseEnter;
        public event EventHandler MouseLeave;
        public event EventHandler KeyUp;
        public event EventHandler KeyDown;
        /// <summary>
        /// Each Raise helper builds its event-args object only when a handler is attached, then
        /// passes the given sender straight through.
        /// </summary>
        protected void RaiseMouseWheelMoveEvent(DSForms oSender, long nDirection){
			DSMouseWheelMoveEventArgs oMouseWheelMoveEventArgs = null;
			if (MouseWheelMove != null) {
				oMouseWheelMoveEventArgs = new DSMouseWheelMoveEventArgs(nDirection);
				MouseWheelMove(oSender, oMouseWheelMoveEventArgs);
			}
		}
		protected void RaiseMouseDownEvent(DSForms oSender, Vector2 vMousePosInControlSpace, long nButton) {
			DSMouseClickEventArgs oMouseClickEventArgs = null;
			if (MouseDown != null) {
				oMouseClickEventArgs = new DSMouseClickEventArgs(vMousePosInControlSpace, nButton);
				MouseDown(oSender, oMouseClickEventArgs);
			}
		}
		protected void RaiseMouseUpEvent(DSForms oSender, Vector2 vMousePosInControlSpace, long nButton) {
			DSMouseClickEventArgs oMouseClickEventArgs = null;
			if (MouseUp != null) {
				oMouseClickEventArgs = new DSMouseClickEventArgs(vMousePosInControlSpace, nButton);
				MouseUp(oSender, oMouseClickEventArgs);
			}
		}
		protected void RaiseMouseClickEvent(DSForms oSender, Vector2 vMousePosInControlSpace, long nButton) {
			DSMouseClickEventArgs oMouseClickEventArgs = null;
			if (MouseClick != null) {
				oMouseClickEventArgs = new DSMouseClickEventArgs(vMousePosInControlSpace, nButton);
				MouseClick(oSender, oMouseClickEventArgs);
			}
		}
		protected void RaiseMouseMoveEvent(DSForms oSender, Vector2 vMousePosInControlSpace, bool[] baButtons) {
			DSMouseMoveEventArgs oMouseMoveEventArgs = null;
			if (MouseMove != null) {
				oMouseMoveEventArgs = new DSMouseMoveEventArgs(vMousePosInControlSpace, baButtons);
				MouseMove(oSender, oMouseMoveEventArgs);
			}
		}
		protected void RaiseKeyUpEvent(DSForms oSender, Key oKey, bool[] oState) {
			DSKeyEventArgs oDSKeyEventArgs = null;
			if (KeyUp != null) {
				oDSKeyEventArgs = new DSKeyEventArgs(oKey, oState);
				KeyUp(oSender, oDSKeyEventArgs);
			}
		}
		protected void RaiseKeyDownEvent(DSForms oSender, Key oKey, bool[] oState) {
			DSKeyEventArgs oDSKeyEventArgs = null;
			if (KeyDown != null) {
				oDSKeyEventArgs = new DSKeyEventArgs(oKey, oState);
				KeyDown(oSender, oDSKeyEventArgs);
			}
		}
		protected void RaiseMouseEnterEvent(DSForms oSender, Vector2 vMousePosInControlSpace, bool[] baButtons) {
			DSMouseMoveEventArgs oMouseMoveEventArgs = null;
			if (MouseEnter != null) {
				oMouseMoveEventArgs = new DSMouseMoveEventArgs(vMousePosInControlSpace, baButtons);
				MouseEnter(oSender, oMouseMoveEventArgs);
			}
		}
		protected void RaiseMouseLeaveEvent(DSForms oSender, Vector2 vMousePosInControlSpace, bool[] baButtons) {
			DSMouseMoveEventArgs oMouseMoveEventArgs = null;
			if (MouseLeave != null) {
				oMouseMoveEventArgs = new DSMouseMoveEventArgs(vMousePosInControlSpace, baButtons);
				MouseLeave(oSender, oMouseMoveEventArgs);
			}
		}
		#endregion
		
		#region "Constructors/Deconstructors"
		/// <summary>
        /// Creates the DSForms container.
        /// </summary>
        public DSForms(DSInputWrapper oDSInputWrapper, DSGraphicsWrapper oDSGraphicsWrapper)
        {
            m_oDSInputWrapper = oDSInputWrapper;
			m_oDSGraphicsWrapper = oDSGraphicsWrapper;
            // The array starts with m_nMaxFormSize slots, 50, and Add enforces that limit.
            m_oaFormsInZOrder = new DSForm[m_nMaxFormSize];
        }
		#endregion
		
		#region "Input"
		/// <summary>
		/// Finds the topmost visible form under the point, gives it keyboard focus and mouse
		/// capture, lifts it to the top, and passes it the click in form-local coordinates. A click
		/// on empty space clears both focus and capture and returns false.
		/// </summary>
		public bool OnMouseDown(Vector2 vMousePosInScrSpace, long nButton) {
			bool bResult = false;
			// bResult is still false when it is checked below, so routing to a form always follows
			// the event.
			RaiseMouseDownEvent(this, vMousePosInScrSpace, nButton);
			if (bResult == false) {
				DSForm oFormClickingIn = null;
				oFormClickingIn = GetFormAt(vMousePosInScrSpace);
				if (oFormClickingIn == null) {
					//No Forms Found.
					m_oFormMouseDownOn = null;
					m_oFormWithFocus = null;
					bResult = false;
				} else {
					// For example, a click at screen (150, 80) on a form located at (100, 50)
					// reaches the form as (50, 30).
					Vector2 vMousePosInControlSpace = new Vector2(0,0);
					vMousePosInControlSpace.X = vMousePosInScrSpace.X - oFormClickingIn.Location.X; //X Coordinate
					vMousePosInControlSpace.Y = vMousePosInScrSpace.Y - oFormClickingIn.Location.Y; //Y Coordinate
					m_oFormWithFocus = oFormClickingIn;
					m_oFormMouseDownOn = oFormClickingIn;
					// The form is moved to the top before its handler runs, so the next GetFormAt
					// search finds it first.
					MoveFormToTop(oFormClickingIn.Name);
					bResult = oFormClickingIn.OnMouseDown(vMousePosInControlSpace, nButton);
				}
			}
			return bResult;
		}
		/// <summary>
		/// Delivers the release to the form that got the mouse-down, even if the pointer is now
		/// outside it. It uses that form's current Location, which may have changed while it was
		/// dragged.
		/// </summary>
		public bool OnMouseUp(Vector2 vMousePosInScrSpace, long nButton) {
			bool bResult = false;
			RaiseMouseUpEvent(this, vMousePosInScrSpace, nButton);
			if (bResult == false) {
				if (m_oFormMouseDownOn != null) {
					Vector2 vMousePosInControlSpace = new Vector2(0,0);
					vMousePosInControlSpace.X = vMousePosInScrSpace.X - m_oFormMouseDownOn.Location.X; //X Coordinate
					vMousePosInControlSpace.Y = vMousePosInScrSpace.Y - m_oFormMouseDownOn.Location.Y; //Y Coordinate
                    bResult = m_oFormMouseDownOn.OnMouseUp(vMousePosInControlSpace, nButton);
                    // Capture ends here, so later moves fall back to hit-testing.
                    m_oFormMouseDownOn = null;
                }
			}
			return bResult;
		}
		/// <summary>
		/// While a button is held on a form, every move goes to that form. Otherwise the move goes
		/// to the form under the pointer, and if no form is under it, the control in
		/// CurrentlyMovingOver gets a leave notice.
		/// </summary>
		public bool OnMouseMove(Vector2 vMousePosInScrSpace, MouseState oMouseState, bool[] baButtons) {
			bool bResult = false;
			DSForm oFormMovingOver = null;
			DSBaseControl oControlMovingOver = null;
			RaiseMouseMoveEvent(this, vMousePosInScrSpace, baButtons);
			if (m_oaFormsInZOrder != null) {
				if (bResult == false) {
					// Capture is bypassed while a drag and drop is in progress, so the move is
					// hit-tested and reaches whichever form is under the pointer.
					if (m_oFormMouseDownOn != null && m_bDragAndDropInProgress == false) {
						//We are moving with mouse down.  Always pass all input to this form.
						//This will allow you to drag windows around without worrying about
						//Other controls or form interacting with it while it is sailing over
						//the top of them.
						Vector2 vMousePosInControlSpace = new Vector2(0,0);
						vMousePosInControlSpace.X = vMousePosInScrSpace.X - m_oFormMouseDownOn.Location.X; //X Coordinate
						vMousePosInControlSpace.Y = vMousePosInScrSpace.Y - m_oFormMouseDownOn.Location.Y; //Y Coordinate
						bResult = m_oFormMouseDownOn.OnMouseMove(vMousePosInControlSpace, baButtons);
					} else {
						oFormMovingOver = GetFormAt(vMousePosInScrSpace);
						if (oFormMovingOver == null) {
							//No Forms Found.
							if (m_oCurrentlyMovingOver != null) {
								oControlMovingOver = (DSBaseControl)m_oCurrentlyMovingOver;
								Vector2 vMousePosInControlSpace = new Vector2(0,0);
								vMousePosInControlSpace.X = vMousePosInScrSpace.X - oControlMovingOver.Location.X; //X Coordinate
								vMousePosInControlSpace.Y = vMousePosInScrSpace.Y - oControlMovingOver.Location.Y; //Y Coordinate
								bResult = oControlMovingOver.OnMouseLeave(vMousePosInControlSpace, baButtons);
							} else {
								bResult = false;
							}
							// With no form under the pointer, TopmostForm's cursor is reset to the
							// standard arrow. CurrentlyMovingOver is not cleared here.
							m_oDSGraphicsWrapper.TopmostForm.Cursor = System.Windows.Forms.Cursors.Default;
						} else {
							Vector2 vMousePosInControlSpace = new Vector2(0,0);
							vMousePosInControlSpace.X = vMousePosInScrSpace.X - oFormMovingOver.Location.X; //X Coordinate
							vMousePosInControlSpace.Y = vMousePosInScrSpace.Y - oFormMovingOver.Location.Y; //Y Coordinate
							bResult = oFormMovingOver.OnMouseMove(vMousePosInControlSpace, baButtons);
						}
					}
				}
			}
			return bResult;
		}
		/// <summary>
		/// Only raises MouseWheelMove; nothing is routed to a form, and the result is always false.
		/// </summary>
		public bool OnMouseWheelMove(long nDirection) {
			bool bResult = false;
			RaiseMouseWheelMoveEvent(this, nDirection);
			return bResult;
		}
		/// <summary>
		/// Only raises MouseEnter and always returns false.
		/// </summary>
		public bool OnMouseEnter(Vector2 vMousePosInScrSpace, MouseState oMouseState, bool[] baButtons) {
			bool bResult = false;
			RaiseMouseEnterEvent(this, vMousePosInScrSpace, baButtons);
			return bResult;
		}
		/// <summary>
		/// Only raises MouseLeave and always returns false.
		/// </summary>
		public bool OnMouseLeave(Vector2 vMousePosInScrSpace, MouseState oMouseState, bool[] baButtons) {
			bool bResult = false;
			RaiseMouseLeaveEvent(this, vMousePosInScrSpace, baButtons);
			return bResult;
		}
		/// <summary>
		/// Keys go only to the focus form set by a mouse-down, Show, SetFormFocus or DoDragDrop;
		/// with no focus form, the result is false.
		/// </summary>
		public bool OnKeyDown(Key oKey, bool[] oState) {
			bool bResult = false;
			RaiseKeyDownEvent(this, oKey, oState);
			if(m_oFormWithFocus != null && bResult == false) {
				bResult = m_oFormWithFocus.OnKeyDown(oKey, oState);
			}
			return bResult;
		}
		public bool OnKeyUp(Key oKey, bool[] oState) {
			bool bResult = false;
			RaiseKeyUpEvent(this, oKey, oState);
			if(m_oFormWithFocus != null && bResult == false) {
				bResult = m_oFormWithFocus.OnKeyUp(oKey, oState);
			}
			return bResult;
		}
		#endregion
		#region "Methods (Public)"
        /// <summary>
        /// Shows a form without hiding any other form.
        /// </summary>
        public DSForm Show(string sFormName) {
			return Show(sFormName, false);
        }
        public DSForm Show(string sFormName, bool bHideAllOtherForms) {
			DSForm oMatchingForm = null;
			// MoveFormToTop throws when no form has this name, so Show fails with an exception for
			// an unknown name and never reaches the loop to return null.
			MoveFormToTop(sFormName);
			for(int i = 0; i < this.m_nNextFreeIndex; i++) {
				if (m_oaFormsInZOrder[i] != null) {
					if (m_oaFormsInZOrder[i].Name == sFormName) {
						oMatchingForm = m_oaFormsInZOrder[i];
						oMatchingForm.Visible = true;
						// Switching focus to another form clears mouse capture, so a pending
						// mouse-up is not sent to the previous form.
						if ((object)oMatchingForm != (object)m_oFormWithFocus) {
							m_oFormMouseDownOn = null;
							m_oFormWithFocus = oMatchingForm;
						}
					} else {
						if (bHideAllOtherForms == true) {
							m_oaFormsInZOrder[i].Visible = false;
						}
					}
				}
			}
            return oMatchingForm;
        }
		public DSForm Add(string sFormName, Vector2 vPosition, Vector2 vSize, bool bIsModal) {
			DSForm oForm = null;
			// Forms added without a texture key use "System_Form".
			oForm = Add(sFormName, "System_Form", vPosition, vSize, bIsModal);
			return oForm;
		}
		public DSForm Add(string sFormName, string sFormTextureKey, Vector2 vPosition, Vector2 vSize, bool bIsModal) {
			DSForm oForm = null;
			oForm = new DSForm(this);
			oForm.Name = sFormName;
			// The Vector2 position is truncated to whole pixels for Location.
			oForm.Location = new Point((int)vPosition.X, (int)vPosition.Y);
			oForm.Size = vSize;
			oForm.IsModal = bIsModal;
			oForm.TextureKey = sFormTextureKey;
			Add(oForm);
			return oForm;
		}
		/// <summary>
		/// Appends the form in the top slot and links it and its current controls back to this
		/// container and to the graphics wrapper.
		/// </summary>
		public void Add(DSForm oNewForm) {
			DSBaseControl dsControl = null;
			// While any visible modal form exists, only modal forms can be added; a hidden modal
			// form does not block adds.
			if (oNewForm.IsModal == false && this.IsModalForm == true) {
				throw new Exception("You cannot add a non-modal DSForm when their is already a modal DSForm in use. <" + oNewForm.Name + ".");
			}
			if(this.m_nNextFreeIndex < m_nMaxFormSize) {
				// Only controls already in the form at this point get their Forms set here.
				for(int i = 0; i < oNewForm.Controls.Count; i++) {
					dsControl = (DSBaseControl) oNewForm.Controls.GetByIndex(i);
					dsControl.Forms = this;
				}
				oNewForm.Forms = this;
				oNewForm.DSGraphicsWrapper = this.m_oDSGraphicsWrapper;
				m_oaFormsInZOrder[m_nNextFreeIndex++] = oNewForm;
			} else {
				// The check counts slots up to m_nNextFreeIndex, so nulled slots from Remove still
				// use up room until a MoveFormToTop compacts them.
				throw new Exception("Adding DSForm exceeds limit.  This functionality needs to be enhanced to dynamically grow in size.");
			}
        }
		public void Remove(string sFormName) {
			Remove(sFormName, false);
		}
        /// <summary>
        /// Clears focus and capture if they point at a form with the same name, then nulls its
        /// slot. The form is not disposed, and the gap stays until ReShuffleZOrders closes it.
        /// </summary>
        public void Remove(string sFormName, bool bThrowErrorIfFormIsNotFound)
        {
            int nIndex = -1;
            nIndex = GetFormIndex(sFormName);
            if (nIndex != -1)
            {
                if (this.m_oaFormsInZOrder[nIndex] != null) {
					if (this.m_oFormWithFocus != null) {
						if (this.m_oFormWithFocus.Name.Equals(this.m_oaFormsInZOrder[nIndex].Name)) {
							//We are removing the control with focus.  Mark focus as being removed.
							this.m_oFormWithFocus = null;
						}
					}
					if (this.m_oFormMouseDownOn != null) {
						if (this.m_oFormMouseDownOn.Name.Equals(this.m_oaFormsInZOrder[nIndex].Name)) {
							//We are removing the control the mouse went down on.  Mark it as being removed.
							this.m_oFormMouseDownOn = null;
						}
					}
				}
				this.m_oaFormsInZOrder[nIndex] = null;
            }
            else
            {
                if (bThrowErrorIfFormIsNotFound)
                {
                    //Form Not Found Error.
                    throw new Exception("Form named <" + sFormName + "> was not found.");
                }
            }
        }
        public DSForm GetForm(string sFormName)
        {
            DSForm oForm = null;
            int nIndex = -1;
            nIndex = GetFormIndex(sFormName);
            if (nIndex != -1)
            {
                oForm = this.m_oaFormsInZOrder[nIndex];
            }
            return oForm;
        }
        /// <summary>
        /// Returns the zero-based nth non-null form counted from the bottom of the z-order,
        /// skipping gaps. For example, with slots A, null, B, index 1 gives B; an index out of
        /// range gives null.
        /// </summary>
        public DSForm GetForm(long nFormIndex)
        {
            int nCount = -1;
            DSForm oForm = null;
            for (int i = 0; i < this.m_nNextFreeIndex; i++)
            {
                if (this.m_oaFormsInZOrder[i] != null) {
					nCount++;
					if (nCount == nFormIndex) {
						oForm = this.m_oaFormsInZOrder[i];
					}
				}
            }
            return oForm;
        }
        /// <summary>
        /// Searches from the bottom, so if two forms share a name, every lookup by name (Show,
        /// Remove, MoveFormToTop) acts on the lower one. Returns -1 when no form matches.
        /// </summary>
        public int GetFormIndex(string sFormName)
        {
            int nIndex = -1;
            if (sFormName == null)
            {
                throw new Exception("Form names can't be null.");
            }
            for (int i = 0; i < this.m_nNextFreeIndex; i++)
            {
				if (m_oaFormsInZOrder[i] != null) {
					if (this.m_oaFormsInZOrder[i].Name.Equals(sFormName)) {
						nIndex = i;
						break;
					}
				}
            }
            return nIndex;
        }
        /// <summary>
        /// Walks from the top slot down and returns the first visible form containing the point, or
        /// null if none does.
        /// </summary>
        public DSForm GetFormAt(Vector2 vMouseClickInScrSpace) {
			DSForm oForm = null;
			DSForm oMatchingForm = null;
			for(int i = m_nNextFreeIndex - 1; i >= 0; i--) {
				oForm = m_oaFormsInZOrder[i];
				if (oForm != null && oForm.Visible == true) {
					if (oForm.ContainsPoint(new Point((int)vMouseClickInScrSpace.X, (int)vMouseClickInScrSpace.Y))) {
						oMatchingForm = oForm;
						break;
					} else {
						// A visible modal form that misses the point ends the search, so forms
						// beneath a modal form cannot be hit.
						if(oForm.IsModal) {
							break;
						}
					}
				}
			}
			return oMatchingForm;
		}
        public void MoveFormToTop(string sFormName)
        {
            int nIndex = -1;
            nIndex = GetFormIndex(sFormName);
            if (nIndex != -1)
            {
                // The form's old slot is first nulled and ReShuffleZOrders closes that gap. The
                // form is then put in the next free slot above every other form, so it ends up
                // at the highest used index. For example, with A, B and C in slots 0 to 2 and a
                // next free index of 3, moving A gives slots B, C, A, and the next free index goes
                // back to 3.
                DSForm oMovingForm = m_oaFormsInZOrder[nIndex];
                m_oaFormsInZOrder[nIndex] = null;
				ReShuffleZOrders();
                m_oaFormsInZOrder[m_nNextFreeIndex++] = oMovingForm;
            }
            else
            {
                //Form Not Found Error.
                throw new Exception("Unable to find form with the name <" + sFormName + ">.");
            }
        }
        #endregion
		#region "Methods (Private)"
		/// <summary>
		/// Closes gaps by pulling the next filled slot down into each null slot while keeping
		/// relative order, and lowers m_nNextFreeIndex to the first gap that has nothing above it.
		/// For example, A, null, B, null with a next free index of 4 becomes A, B, null, null with
		/// a next free index of 2. If no gap exists, the index is left unchanged.
		/// </summary>
		private void ReShuffleZOrders() {
			bool bFound = false;
			try {
				for (int i = 0; i < this.m_nNextFreeIndex; i++) {
					if (this.m_oaFormsInZOrder[i] == null) {
						bFound = false;
						for(int y = i + 1; y < this.m_nNextFreeIndex; y++) {
							if (this.m_oaFormsInZOrder[y] != null) {
								bFound = true;
								this.m_oaFormsInZOrder[i] = this.m_oaFormsInZOrder[y];
								this.m_oaFormsInZOrder[y] = null;
								break;
							}
						}
						if (bFound == false) {
							m_nNextFreeIndex = i;
							break;
						}
					}
				}
			} catch (Exception ex) {
				throw new Exception("IxtaLia.Forms.ReShuffleZOrders Failed.", ex);
			} finally {
			}
		}
		/// <summary>
		/// Doubles the capacity and copies the used slots, gaps included, into a new array, which
		/// then replaces the old one.
		/// </summary>
		private void ReDimArray() {
			DSForm[] oNewZOrder = null;
			try {
				this.m_nMaxFormSize *= 2;
				oNewZOrder = new DSForm[m_nMaxFormSize];
				for(int i = 0; i < this.m_nNextFreeIndex; i++) {
					oNewZOrder[i] = this.m_oaFormsInZOrder[i];
				}
				this.m_oaFormsInZOrder = oNewZOrder;
			} catch (Exception ex) {
				throw new Exception("IxtaLia.Forms.ReDimArray Failed.", ex);
			} finally {
			}
		}
		/// <summary>
		/// Returns the highest filled slot index. Because the loop stops before index 0, it returns
		/// 0 both when only slot 0 is filled and when no slot is filled.
		/// </summary>
		private int GetHighestFormIndex() {
			int nResult = 0;
			try {
				for(int i = m_nNextFreeIndex - 1; i > 0; i--) {
					if (m_oaFormsInZOrder[i] != null) {
						nResult = i;
						break;
					}
				}
			} catch (Exception ex) {
				throw new Exception("IxtaLia.Forms.GetHighestFormIndex Failed.", ex);
			} finally {
			}
			return nResult;
		}
		#endregion
		#region "Methods (Internals)" 
        /// <summary>
        /// Returns false when a visible form above oForm covers the point (edges inclusive) or when
        /// any visible modal form sits above it. Otherwise it returns true.
        /// </summary>
        public bool PointCanBeClickedOn(DSForm oForm, Vector2 vScreenPoint)
        {
			int nFormIndex = 0;
            bool bResult = true;
            try {
				nFormIndex = this.GetFormIndex(oForm.Name);
				// If oForm is not in the array, GetFormIndex gives -1 and every form is checked. A
				// null form name makes GetFormIndex throw, and that exception is wrapped below.
				for (int i = nFormIndex + 1; i < m_nNextFreeIndex; i++) {
					if (m_oaFormsInZOrder[i] != null && m_oaFormsInZOrder[i].Visible == true) {
						//See if the point is within this form's border.
						if (vScreenPoint.X >= m_oaFormsInZOrder[i].Location.X) {
							if (vScreenPoint.X <= m_oaFormsInZOrder[i].Location.X + m_oaFormsInZOrder[i].Size.X) {
								if (vScreenPoint.Y >= m_oaFormsInZOrder[i].Location.Y) {
									if (vScreenPoint.Y <= m_oaFormsInZOrder[i].Location.Y + m_oaFormsInZOrder[i].Size.Y) {
										//Point is within this control.  It falls on another control that we should pass it off too instead.
										//No painting allow.
										bResult = false;
										break;
									}
								}
							}
						}
						if (this.m_oaFormsInZOrder[i].IsModal) {
							//If this form is modal we cannot continue this loop any further.
							//We stop when we hit a modal form becuase we don't want to allow the above loop
							//to return it's false result for a paint and method call when the form
							//visible right now is a modal form.  Even if the point is under a non-modal form.
							bResult = false;
							break;
						}
					}
				}
			} catch (Exception ex) {
				throw new Exception("IxtaLia.Forms.PointCanBeClickedOn Failed.", ex);
			} finally {
			}
			return bResult;
		}
		/// <summary>
		/// Throws through MoveFormToTop if no form has this form's name; the focus is only set
		/// after the form has been lifted.
		/// </summary>
		public void SetFormFocus(DSForm oForm) {
			this.MoveFormToTop(oForm.Name);
			this.m_oFormWithFocus = oForm;
		}
		#region "Drag and Drop"
		/// <summary>
		/// Records the drag data and source and makes the form both the focus form and the captured
		/// form, so the next mouse-up is delivered to it. With DragAndDropInProgress set,
		/// OnMouseMove hit-tests instead of honoring capture.
		/// </summary>
		public void DoDragDrop(DSForm oForm, object oData) {
			this.DragAndDropInProgress = true;
			this.DragAndDropData = oData;
			this.CurrentlyDragAndDropOver = oForm;
			this.DragAndDropSourceControl = oForm;
			this.m_oFormWithFocus = oForm;
			this.m_oFormMouseDownOn = oForm;
		}
		#endregion
		#endregion
		#region "Methods (Override/Virtual)"
		/// <summary>
		/// Draws from the bottom slot up, so higher forms are painted over lower ones.
		/// </summary>
		public void Render() {
			for(int i = 0; i < m_nNextFreeIndex; i++) {
				if (this.m_oaFormsInZOrder[i] != null) {
					this.m_oaFormsInZOrder[i].Render();
				}
			}
		}
		/// <summary>
		/// Asks the form under the point for its cursor texture key, using form-local coordinates;
		/// returns an empty string when no form is there.
		/// </summary>
		public string GetCurrentCursorTextureKey(Vector2 vMousePosInScrSpace) {
			DSForm oControlMovingOver = null;
			Vector2 vMousePosInControlSpace;
			string sTextureKey = "";
			try {
				oControlMovingOver = this.GetFormAt(vMousePosInScrSpace);
				if (oControlMovingOver != null) {
					vMousePosInControlSpace = new Vector2(0, 0);
					vMousePosInControlSpace.X = vMousePosInScrSpace.X - oControlMovingOver.Location.X; //X Coordinate
					vMousePosInControlSpace.Y = vMousePosInScrSpace.Y - oControlMovingOver.Location.Y; //Y Coordinate
					sTextureKey = oControlMovingOver.GetCurrentCursorTextureKey(vMousePosInControlSpace);
				}
			} catch (Exception ex) {
				throw new Exception("IxtaLia.Forms.GetCurrentCursorTextureKey Failed.", ex);
			} finally {
			}
			return sTextureKey;
		}
		/// <summary>
		/// Advances each form's per-frame update in bottom-to-top order with the same elapsed and
		/// application times.
		/// </summary>
		public void FrameMove(double dElapsedTime, double dAppTime) {
			try {
				for (int i = 0; i < this.m_nNextFreeIndex; i++) {
					if (this.m_oaFormsInZOrder[i] != null) {
						this.m_oaFormsInZOrder[i].FrameMove(dElapsedTime, dAppTime);
					}
				}
			} catch (Exception ex) {
				throw new Exception("IxtaLia.Forms.FrameMove Failed.", ex);
			} finally {
			}
		}
        /// <summary>
        /// Clears focus and capture first, then disposes the forms from the top down and drops the
        /// array. m_nNextFreeIndex is not reset, so the container is not meant for use afterwards.
        /// </summary>
        public virtual void Dispose()
        {
			try {
				this.m_oFormMouseDownOn = null;
				this.m_oFormWithFocus = null;
				for (int i = this.m_nNextFreeIndex - 1; i >= 0; i--) {
					if (m_oaFormsInZOrder[i] != null) {
						m_oaFormsInZOrder[i].Dispose();
						m_oaFormsInZOrder[i] = null;
					}
				}
				this.m_oaFormsInZOrder = null;
			} catch (Exception ex) {
				throw new Exception("IxtaLia.DSForm.Dispose Failed.", ex);
			} finally {
			}
		}
		#region "Load/Save"
		/// <summary>
		/// Separates the type name, namespace and serialized data within one saved line.
		/// </summary>
		protected static string m_cSEP = "[FsSep;]";
		public virtual void LoadFromStream(Stream oStream) {
			LoadFromStream(oStream, "");
		}
		/// <summary>
		/// Reads the whole stream, builds one form per line, and adds it hidden. An empty sFormName
		/// loads every form; otherwise only the form with that name is loaded. The stream is closed
		/// at the end.
		/// </summary>
		public virtual void LoadFromStream(Stream oStream, string sFormName) {
			DSForm oNewForm = null;
			string[] sArray = null;
			string[] sFormsArray = null;
			string sData = "";
			byte[] byteFileData = null;
			object[] CTorParams = null;
			Assembly anAssembly;
			System.Type newObjectType;
			byteFileData = new byte[oStream.Length];
			oStream.Read(byteFileData, 0, (int) oStream.Length);
			for (long x = 0; x < byteFileData.Length; x++) {
				// Each byte becomes the character with the same code, so only single-byte text
				// comes through unchanged.
				char y = System.Convert.ToChar(byteFileData[x]);
				sData += y.ToString();
			}
			sFormsArray = DSMisc.Split(sData, "\r\n");
			// The last split piece is skipped; it is the empty piece after the final CRLF that
			// SaveToFile writes.
			for (long x = 0; x < sFormsArray.Length - 1; x++) {
				sArray = DSMisc.Split((sFormsArray[x]), m_cSEP);
				// The namespace field doubles as the assembly name, so a form type is found only
				// when its assembly is named after its namespace.
				anAssembly = Assembly.Load(sArray[1]);
				newObjectType = anAssembly.GetType(sArray[1] + "." + sArray[0]);
				if (newObjectType == null || !typeof(DSForm).IsAssignableFrom(newObjectType)) {
					throw new Exception("Type <" + sArray[1] + "." + sArray[0] + "> is not a DSForm.");
				}
				CTorParams = new Object[1];
				CTorParams[0] = this;
				// The type must have a constructor taking this DSForms, since the container is the
				// only constructor argument.
				oNewForm = (DSForm) Activator.CreateInstance(newObjectType, CTorParams);
				oNewForm.DeSerialize(sArray[2]);
				oNewForm.Visible = false;
				// A form with the same name is removed first, so reloading replaces it instead of
				// duplicating it. The replacement goes on top, and Add may throw if a visible
				// modal form blocks a non-modal one.
				if (sFormName == oNewForm.Name || sFormName.Length == 0) {
					if (this.GetForm(oNewForm.Name) != null) {
						//Already have a control by this name.  Delete it.
						this.Remove(oNewForm.Name);
					}
					this.Add(oNewForm);
				}
			}
			oStream.Close();
		}
		public virtual void LoadFromFile(string sFileName) {
			LoadFromFile(sFileName, "");
		}
		/// <summary>
		/// The reader's underlying stream is closed by LoadFromStream once loading finishes.
		/// </summary>
		public virtual void LoadFromFile(string sFileName, string sFormName) {
			StreamReader oStream = null;
			oStream = new StreamReader(sFileName);
			LoadFromStream(oStream.BaseStream, sFormName);
		}
        public virtual void SaveToFile(string sFileName, bool bAppendIfFileExists) {
            SaveToFile(sFileName, bAppendIfFileExists, "");
        }
		/// <summary>
		/// Writes one line per non-null form, or only the named one when sFormName is not empty, in
		/// the format LoadFromStream expects. With append set, the lines are added after any
		/// existing file content.
		/// </summary>
		public virtual void SaveToFile(string sFileName, bool bAppendIfFileExists, string sFormName) {
            StreamWriter oStream = null;
			DSForm oDSForm = null;
			string sOutput = "";
            try {
                oStream = new StreamWriter(sFileName, bAppendIfFileExists);
                // LoadFromStream splits the lines at CRLF, which WriteLine writes only on Windows.
                oStream.NewLine = "\r\n";
                for (int x = 0; x < m_oaFormsInZOrder.Length - 1; x++) {
					oDSForm = m_oaFormsInZOrder[x];
					if (oDSForm != null) {
						if (sFormName == oDSForm.Name || sFormName.Length == 0) {
							// The separator after the data makes the loader's split give the
							// serialized text as element 2, with an empty piece after it.
							sOutput = oDSForm.GetType().Name + m_cSEP + oDSForm.GetType().Namespace + m_cSEP + oDSForm.Serialize() + m_cSEP;
							oStream.WriteLine(sOutput);
						}
					}
                }
                oStream.Close();
            } catch(Exception ex) {
                if (oStream != null) {
                    oStream.Close();
                }
                // Only the message is kept; the original exception type and inner exception are
                // lost.
                throw new Exception(ex.Message);
            }
		}
		#endregion
		#endregion
		#region "Move Method's"
		/// <summary>
		/// Used with MoveNext, GetEOF and GetItem: call MoveFirst, then read GetItem and call
		/// MoveNext while GetEOF is false. The walk runs bottom to top and skips gaps, and calling
		/// MoveFormToTop during the walk reorders the slots under the cursor.
		/// </summary>
		public void MoveFirst() {
			try {
				m_nCurrentMoveIndex = -1;
				for (int i = 0; i < m_nNextFreeIndex; i++) {
					if (this.m_oaFormsInZOrder[i] != null) {
						m_nCurrentMoveIndex = i;
						break;
					}
				}
			} catch (Exception ex) {
				throw new Exception("IxtaLia.Forms.MoveFirst Failed.", ex);
			}
		}
		/// <summary>
		/// Moves to the next filled slot above the current one, or sets the cursor to -1 when none
		/// remains.
		/// </summary>
		public void MoveNext() {
			int nNextIndex = -1;
			try {
				nNextIndex = m_nCurrentMoveIndex + 1;
				m_nCurrentMoveIndex = -1;
				for(int i = nNextIndex; i < m_nNextFreeIndex; i++) {
					if (this.m_oaFormsInZOrder[i] != null) {
						m_nCurrentMoveIndex = i;
						break;
					}
				}
			} catch (Exception ex) {
				throw new Exception("IxtaLia.Forms.MoveNext Failed.", ex);
			}
		}
		/// <summary>
		/// Returns null once the cursor has run off the end.
		/// </summary>
		public DSForm GetItem() {
			DSForm oForm = null;
			try {
				if (this.GetEOF() == false) {
					oForm = this.m_oaFormsInZOrder[m_nCurrentMoveIndex];
				}
			} catch (Exception ex) {
				throw new Exception("IxtaLia.Forms.GetItem Failed.", ex);
			}
			return oForm;
		}
		public bool GetEOF() {
			bool bResult = false;
			try {
				bResult = (m_nCurrentMoveIndex == -1);
			} catch (Exception ex) {
				throw new Exception("IxtaLia.Forms.GetEOF Failed.", ex);
			}
			return bResult;
		}
		/// <summary>
		/// Counts only filled slots, so it can be less than m_nNextFreeIndex after Remove.
		/// </summary>
		public long Count {
			get {
				long nCount = 0;
				try {
					for(int i = 0; i < m_nNextFreeIndex; i++) {
						if (this.m_oaFormsInZOrder[i] != null) {
							nCount++;
						}
					}
				} catch (Exception ex) {
					throw new Exception("IxtaLia.Forms.get_Count Failed.", ex);
				}
				return nCount;
			}
		}
		#endregion
		#region "Properties"
		/// <summary>
		/// True while any form that is both modal and visible exists; Add and GetFormAt depend on
		/// it.
		/// </summary>
		public bool IsModalForm {
			get {
				DSForm oForm = null;
				bool bResult = false;
				try {
					for (int x = 0; x < m_nNextFreeIndex; x++) {
						oForm = this.m_oaFormsInZOrder[x];
						if (oForm != null) {
							if (oForm.IsModal == true && oForm.Visible == true) {
								bResult = true;
								break;
							}
						}
					}
				} catch (Exception ex) {
					throw new Exception("IxtaLia.Forms.IsModalForm Failed.", ex);
				}
				return bResult;
			}
		}
		public DSForm FormWithFocus {
			get {
				return this.m_oFormWithFocus;
			}
		}
		public object DragAndDropSourceControl {
			get {
				return this.m_oDragAndDropSourceControl;
			}
			set {
				this.m_oDragAndDropSourceControl = value;
			}
		}
		public object CurrentlyDragAndDropOver {
			get {
				return this.m_oCurrentlyDragAndDropOver;
			}
			set {
				this.m_oCurrentlyDragAndDropOver = value;
			}
		}
		public bool DragAndDropInProgress {
			get {
				return this.m_bDragAndDropInProgress;
			}
			set {
				this.m_bDragAndDropInProgress = value;
			}
		}
		public object DragAndDropData {
			get {
				return this.m_oDragAndDropData;
			}
			set {
				this.m_oDragAndDropData = value;
			}
		}
		public object CurrentlyMovingOver {
			get {
				return this.m_oCurrentlyMovingOver;
			}
			set {
				this.m_oCurrentlyMovingOver = value;
			}
		}
        /// <summary>
        /// Returns the backing array itself, not a copy, so callers see null gaps and unused slots,
        /// and any writes change this container directly.
        /// </summary>
        public DSForm[] FormsInZOrder
        {
            get
            {
                return m_oaFormsInZOrder;
            }
        }
		public DSInputWrapper DSInputWrapper {
			get {
				return m_oDSInputWrapper;
			}
		}
		public DSGraphicsWrapper DSGraphicsWrapper {
			get {
				return m_oDSGraphicsWrapper;
			}
		}
		#endregion
    }
}
