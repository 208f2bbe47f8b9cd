using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using System.Collections;

namespace IxtaLia
{
	
	public class DSForm : DSBaseControl
	{
        #region Members

        /// <summary>
		/// event raised after the child controls have been rendered
		/// </summary>
		public event EventHandler RenderPostEvent;
        /// <summary>
        /// event used by Forms to render the background.  RenderPreEvent occures before the child controls are rendered ( so that the child controls can be renered ontop of this control )
        /// </summary>
		public event EventHandler RenderPreEvent;

        /// <summary>
        /// raises the RenderPostEvents if some thing is attached
        /// </summary>
		protected void RaiseRenderPostEvent(DSBaseControl oSender)
		{
			EventArgs oArgs = null;
			if (RenderPostEvent != null)
			{
				oArgs = new EventArgs();  
				RenderPostEvent(oSender, oArgs);
			}
		}

        /// <summary>
        /// Raises the RenderPreEvent if some thing is attached.
        /// </summary>
		protected void RaiseRenderPreEvent(DSBaseControl oSender)
		{
			EventArgs oArgs = null;
			if (RenderPreEvent != null)
			{
				oArgs = new EventArgs();  
				RenderPreEvent(oSender, oArgs);
			}
		}



		protected static string m_cFORMSEP = "[FSep;]";
		protected static string m_cCTRLSEP = "[FCSep;]";
		protected static string m_cVERSION = "Version1.0";
		protected static string m_cVERSION_20 = "Version2.0";


        /// <summary>
        /// Text to be displayed over the form.
        /// </summary>

        private string m_sText = "";

		public string Text
        {
            get
            {
                return m_sText;
            }
            set
            {
                m_sText = value;
            }
        }


		public System.Windows.Forms.FormStartPosition FormStartPosition
        {
            get
            {
                return m_nFormStartPosition;
            }
            set
            {
                m_nFormStartPosition = value;
            }
        }


        /// <summary>
        /// Texture key for the background texture
        /// </summary>

        private string m_sTextureKey;

        /// <summary>
        /// IsModal means that the form requires a user response before the program will continue
        /// </summary>
        private bool m_bIsModal;

        /// <summary>
        /// Determines if the form can be dragged
        /// </summary>
        private bool m_bCanBeDragged;

        /// <summary>
        /// Controls that belong to this form
        /// </summary>

        private SortedList m_oControls = new SortedList();

        /// <summary>
        /// Determines if the user is resizing the form using the mouse.
        /// </summary>
        private bool m_bBeingResized;

        /// <summary>
        /// Set to true after the user has moved the form.
        /// Prevents OnInitialize from moving the form back to its designed position.
        /// </summary>
        private bool m_bUserSetLocation;

        /// <summary>
        /// Simple flag to prevent recursive calls to OnResize.
        /// </summary>
        private bool m_bInOnResize;

        /// <summary>
        /// Control that currently has focus within this form
        /// </summary>
        
        private DSBaseControl m_oControlWithFocus;

        /// <summary>
        /// The size of the form prior to the most recent call to OnResize.  If OnResize was not called
        /// in the previous frame move then the size is Empty.  This allows other controls to define
        /// thier own behavior when a form is resized.
        /// </summary>
        private Vector2 m_vPreResizeSize = Vector2.Empty;
        private bool m_bHaveInitedForm = false;

        #endregion

        #region function calls


		public DSForm(DSForms oForms)
		{
			m_oForms = oForms;
		}

		/// <summary>
		/// Adds the control to the specified form, should be used during initialize only or
		/// DSForm.AddControl can be used.
		/// </summary>
		public DSButton AddControl_Button(string sControlName, Point oLocation, Vector2 vSize, string sText)
		{
			DSButton oRval = null;
			
			try
			{
				// Any failure is wrapped, with the original exception kept as the inner exception.
				oRval = new DSButton(m_oForms, this);
				oRval.Label = sText;
				oRval.Location =  oLocation;
				oRval.Size =  new Vector2(vSize.X, vSize.Y);
				oRval.Visible = true;

				this.AddControl(oRval, sControlName, oLocation, vSize);
			}
			catch(Exception exc)
			{
				throw new Exception("IxtaLia.DSForm.AddControl_Button Failed.", exc);
			}
			return oRval;
		}

		/// <summary>
		/// Adds the control to the specified form, should be used during initialize only or
		/// DSForm.AddControl can be used.
		/// </summary>
		public DSLabel AddControl_Label(string sControlName,  Point oLocation, Vector2 vSize, string sText)
		{
			DSLabel oRval = null;
			
			oRval = new DSLabel(m_oForms, this);
			oRval.Label = sText;
			oRval.Location =  oLocation;
			oRval.Size =  vSize;
			oRval.Visible = true;
		
			AddControl(oRval, sControlName, oLocation, vSize);

			return oRval;
		}




		public DSCheckBox AddControl_CheckBox(string sControlName,  Point oLocation, Vector2 vSize, string sText)
		{
			DSCheckBox oRval = null;
			
			oRval = new DSCheckBox(m_oForms, this);
			oRval.Label = sText;
			oRval.Location =  oLocation;
			oRval.Size =  vSize;
			oRval.Visible = true;
		
			AddControl(oRval, sControlName, oLocation, vSize);

			return oRval;
		}


		public DSRadioButton AddControl_RadioButton(string sControlName, int nGroup, Point oLocation, Vector2 vSize, string sText)
		{
			DSRadioButton oRval = null;
			
			oRval = new DSRadioButton(m_oForms, this);
			oRval.Label = sText;
			oRval.Location =  oLocation;
			oRval.Size =  vSize;
			oRval.Visible = true;
			oRval.ButtonGroup = nGroup;
		
			AddControl(oRval, sControlName, oLocation, vSize);

			return oRval;
		}


		public DSComboBox AddControl_ComboBox(string sControlName, Point oLocation, Vector2 vSize, string sText)
		{
			DSComboBox oRval = null;
			
			oRval = new DSComboBox(m_oForms, this);
			oRval.Location =  oLocation;
			oRval.Size =  vSize;
			oRval.Visible = true;
		
			AddControl(oRval, sControlName, oLocation, vSize);

			return oRval;
		}

     
		public DSSlider AddControl_Slider(string sControlName, Point oLocation, Vector2 vSize)
		{
			DSSlider oRval = null;
			
			oRval = new DSSlider(m_oForms, this);
			oRval.Location =  oLocation;
			oRval.Size =  vSize;
			oRval.Visible = true;
		
			AddControl(oRval, sControlName, oLocation, vSize);

			return oRval;
		}


      


		public DSListBox AddControl_ListBox(string sControlName,  Point oLocation, Vector2 vSize, ListBoxStyle m_oStyle)
		{
			DSListBox oRval = null;															  
			
			oRval = new DSListBox(m_oForms, this);
			oRval.Location =  oLocation;
			oRval.Size =  vSize;
			oRval.Visible = true;															  
			oRval.Style = m_oStyle;
		
			AddControl(oRval, sControlName, oLocation, vSize);

			return oRval;
		}

		/// <summary>
		/// Adds the control to the specified form, should be used during initialize only or
		/// DSForm.AddControl can be used.
		/// </summary>
		public DSEditBox AddControl_EditBox(string sControlName,  Point oLocation, Vector2 vSize, string sText)
		{
			DSEditBox oRval = null;
			
			oRval = new DSEditBox(m_oForms, this);
			oRval.Location =  oLocation;
			oRval.Size =  vSize;
			oRval.Visible = true;
			oRval.Text = sText;
		
			AddControl(oRval, sControlName, oLocation, vSize);

			return oRval;
		}

		/// <summary>
		/// must be added for every control added to a form.   Use DSForm.AddControl_Button and all the other 
		/// AddControl_XXXX to add new controls to a form.  During initialization.  Alternatively, use 
		/// DSForms.AddControl.
		/// </summary>
		public DSBaseControl AddControl(DSBaseControl oNewCtrl, string sControlName, Point oLocation, Vector2 vSize)
		{
			oNewCtrl.Name = sControlName;
			oNewCtrl.Location = oLocation;
			// A copy of the size vector is stored on the control.
			oNewCtrl.Size = new Vector2(vSize.X, vSize.Y);
			oNewCtrl.Forms = m_oForms;
			oNewCtrl.Form = this;
			
			AddControl(oNewCtrl);

			return oNewCtrl;
		}

		/// <summary>
		/// Adds a control to this form.  The control must have already been created with a Name and it must NOT NOT NOT
		/// be already in the collection of control names.  Once added, the form owns the control and is responsible for freeing its memory.
		/// </summary>
		/// <param name="oNewCtrl"></param>
		public DSBaseControl AddControl(DSBaseControl oNewCtrl)
		{
			oNewCtrl.DSGraphicsWrapper = m_oDSGraphicsWrapper;
			
			// SortedList.Add throws if the name is already present, so names must be unique within
			// a form. A null name also throws.
			m_oControls.Add(oNewCtrl.Name, oNewCtrl);

			// Have the control initialize itself
			oNewCtrl.OnInitialize();

			// Have the control resize itself to meet its needs
			oNewCtrl.OnResize();

			oNewCtrl.Forms = m_oForms;

			return oNewCtrl;
		}

        /// <summary>
        /// Removes a control from a form if it exists
        /// </summary>
        /// <param name="sControlName">Name of the control to remove</param>
		public void RemoveControl(string sControlName)
		{
			// Removing a name that is not present does nothing. Focus or mouse-down references to
			// the removed control are not cleared here.
			m_oControls.Remove(sControlName);
		}

        /// <summary>
        /// This function is a convenience function that returns the control at the passed point.
        /// This allows other controls or methods to determine where any control rests on this form
        /// </summary>
        /// <param name="vMousePosInFormSpace">form space</param>
        /// <returns>If found the control, null otherwise</returns>
		public DSBaseControl GetControlAt(Vector2 vMousePosInFormSpace)
		{
			DSBaseControl oCurCtrl = null;
			DSBaseControl oRval = null;

			try
			{
                if (m_oControls != null)
                {
                    // The search goes in name order and returns the first visible child containing
                    // the point. Where children overlap, the alphabetically first one wins, even
                    // though it is drawn underneath.
                    for (int nCtr = 0; nCtr < m_oControls.Count; nCtr++)
                    {
                        oCurCtrl = (DSBaseControl)m_oControls.GetByIndex(nCtr);

                        if (oCurCtrl != null)
                            if (oCurCtrl.ContainsPoint(new Point((int)vMousePosInFormSpace.X, (int)vMousePosInFormSpace.Y)))
                                if (oCurCtrl.Visible)
                                {
                                    oRval = oCurCtrl;
                                    break;
                                }
                    }
                }
            }
            catch (Exception exc)
			{
				throw new Exception("IxtaLia.DSForm.GetControlAt Failed.", exc);
			}
			
			return oRval;
		}

        /// <summary>
        /// This function is a convenience function that returns the control with the passed name.
        /// It is meant to be used by JScript or screen developers who need easy access to any control on name
        /// </summary>
        /// <param name="sControlName">name to search for</param>
        /// <returns>If found, a pointer to the control, null if not found</returns>
		public DSBaseControl GetControl(string sControlName)
		{
			DSBaseControl oCurCtrl = null;
			DSBaseControl oRval = null;

			try
			{
				for (int nCtr = 0; nCtr < m_oControls.Count; nCtr++)
				{
					oCurCtrl = (DSBaseControl)m_oControls.GetByIndex(nCtr);

					if (oCurCtrl != null)
						if (oCurCtrl.Name.Equals(sControlName))
						{
							oRval = oCurCtrl;
							break;
						}

				}
			}
			catch(Exception exc)
			{
				throw new Exception("IxtaLia.DSForm.GetControl Failed.", exc);
			}

			return oRval;
		}

        /// <summary>
        /// focuses to the this controls parent form.
        /// </summary>
        public override void SetFocus()
        {
            m_oForms.SetFormFocus(this);
        }


        /// <summary>
        /// Sets the focus received keyboard inputs on this form
        /// </summary>
        /// <param name="oControlToFocusOn">which control received these inputs</param>
		public void SetFocus(DSBaseControl oControlToFocusOn)
		{
			m_oControlWithFocus = oControlToFocusOn;
		}

        /// <summary>
        /// Implimenting a form just copies the background texture and each of the controls from the 
        /// passed form into this form.
        /// </summary>
        /// <param name="oFormToImpliment">form to copy</param>
		public void ImplimentsForm(DSForm oFormToImpliment)
		{

			DSBaseControl oNewCtrl = null;

			// The size is set before the controls are copied, so the copied controls are not
			// shifted by anchor deltas from this resize.
			this.Size = oFormToImpliment.Size;
			this.Location = oFormToImpliment.Location;
			this.Text = oFormToImpliment.Text;
			this.GobBorderKey = oFormToImpliment.GobBorderKey;

			foreach(DSBaseControl oCurCtrl in oFormToImpliment.Controls.GetValueList())
			{
				// Each child is copied with Copy and re-owned by this form. The copy keeps its
				// name, so a name already on this form makes AddControl throw.
				oNewCtrl = oCurCtrl.Copy();
				oNewCtrl.Form = this;
				oNewCtrl.Forms = this.Forms;
				this.AddControl(oNewCtrl);
			}
		}

        /// <summary>
        /// This is the control function used by all of the forms to render their background then
        /// all of their sub-control.  This function also triggers the initialze and on resize events
        /// the first time the form is rendered.
        /// </summary>
		public override void Render()
		{
			DSBaseControl oCurCtrl = null;

			if (m_bVisible)
			{
				// The first Render or FrameMove, whichever comes first, runs one-time
				// initialization and resize. This lets OnInitialize see the graphics wrapper and
				// the final size.
				if(m_bHaveInitedForm == false)
				{
					// Form is set to this before OnInitialize, so base-class code that goes
					// through Form reaches this form.
					Form = this;
					OnInitialize();
					OnResize();
					m_bHaveInitedForm = true;
				}

				// Order matters: the base draws the background, then the pre-render handlers run,
				// then the children, then the post-render handlers. Children are drawn over the
				// background, and post-render content is drawn over the children.
				base.Render();

				RaiseRenderPreEvent(this);

				// Children are drawn in SortedList key order, which is alphabetical by name. Later
				// names are drawn on top.
				for( int nCtr = 0; nCtr < m_oControls.Count; nCtr++)
				{
					oCurCtrl = (DSBaseControl)m_oControls.GetByIndex(nCtr);
					oCurCtrl.Render();
				}

				RaiseRenderPostEvent(this);
			}
		}

        /// <summary>
        /// Gets the texture key that should be used for the cursor if the form has focus.  if this
        /// bubbles past all of the controls
        /// </summary>
		public override string GetCurrentCursorTextureKey(Vector2 vMousePosInFormSpace)
		{
			string sRval = "";
            
            DSBaseControl oCtrl = null;
            Vector2 vCtrlSpaceMouse;
            Vector2 vCtrlPos;

			try
			{
                oCtrl = this.GetControlAt(vMousePosInFormSpace);
                if (oCtrl != null)
                {
                    // The mouse position is converted from form space to the child's own space
                    // before delegating. For example, a form point of (120, 40) over a child at
                    // (100, 30) becomes (20, 10).
                    vCtrlPos = new Vector2(oCtrl.Location.X, oCtrl.Location.Y);
                    vCtrlSpaceMouse = vMousePosInFormSpace - vCtrlPos;

                    sRval = oCtrl.GetCurrentCursorTextureKey(vCtrlSpaceMouse);
                }
                else
                {
                    sRval = this.MouseCursorTextureKey;
                }
			}
            catch (Exception exc)
			{
				throw new Exception("IxtaLia.DSForm.GetCurrentCursorTextureKey Failed.", exc);
			}

			return sRval;
		}
        
        public override void FrameMove(double dElapsedTime, double dAppTime)
		{
			DSBaseControl oCurCtrl = null;

			try
			{
				if(m_bHaveInitedForm == false)
				{
					Form = this;
					OnInitialize();
					OnResize();
					m_bHaveInitedForm = true;
				}

				base.FrameMove(dElapsedTime, dAppTime);

				for( int nCtr = 0; nCtr < m_oControls.Count; nCtr++)
				{
					oCurCtrl = (DSBaseControl)m_oControls.GetByIndex(nCtr);
					oCurCtrl.FrameMove(dElapsedTime, dAppTime);
				}
			}
			catch(Exception exc)
			{
				throw new Exception("IxtaLia.DSForm.FrameMove Failed.", exc);
			}

		}

		public override void OnInitialize()
		{
			// Start-position placement happens only while nothing has set Location, Top or Left
			// yet.
			if (!m_bUserSetLocation)
			{
				// CenterParent is rejected here, although the message text names
				// WindowsDefaultBounds.
				if (m_nFormStartPosition == FormStartPosition.CenterParent)
				{
					throw new Exception("Form startup positions of <WindowsDefaultBounds> have not yet been implimented for this form <" + Name + ">");
				}
				else if (m_nFormStartPosition == FormStartPosition.CenterScreen)
				{
					long x = 0;
					long y = 0;

					// The form is centered on the back buffer. For example, a 1024 wide buffer and
					// a 300 wide form give X = 362. Negative results are clamped to 0 in the next
					// step.
					x = (long)((this.DSGraphicsWrapper.Direct3DDevice.PresentationParameters.BackBufferWidth - this.Size.X)/ 2);
					y = (long)((this.DSGraphicsWrapper.Direct3DDevice.PresentationParameters.BackBufferHeight - this.Size.Y)/ 2);
                    
					this.Location = new Point((int)DSMisc.Max(0, x), (int)DSMisc.Max(0, y));
					// Reassigning the size runs OnResize with a zero delta so children resize
					// themselves at the new position.
					this.Size = this.Size;
				}
				else if (m_nFormStartPosition == FormStartPosition.Manual)
				{
					this.Location = new Point(0,0);
				}
				else if (m_nFormStartPosition == FormStartPosition.WindowsDefaultBounds)
				{
					throw new Exception("Form startup positions of <WindowsDefaultBounds> have not yet been implimented for this form <" + Name + ">");
				}
				else if (m_nFormStartPosition == FormStartPosition.WindowsDefaultLocation)
				{
					throw new Exception("Form startup positions of <WindowsDefaultLocation> have not yet been implimented for this form <" + Name + ">");
				}
			}
		}

        /// <summary>
        /// This method should be overloaded by any Form that implements a 'CanBeDragged'
        /// </summary>
		public virtual void OnMoving()
		{

		}

        /// <summary>
        /// This method should be overloaded by any Form that implements a 'CanBeDragged'
        /// </summary>
        public virtual void OnMoved()
        {

        }

        /// <summary>
        /// Moves and resizes the child controls according to their anchors, then lets each of them resize itself
        /// </summary>
		public override void OnResize()
		{
			DSBaseControl oCurCtrl = null;

            float fNewSizeX = 0.0f;
            float fNewSizeY = 0.0f;
            float fNewPosX = 0.0f;
            float fNewPosY = 0.0f;

			for( int nCtr = 0; nCtr < m_oControls.Count; nCtr++)
			{
				oCurCtrl = (DSBaseControl)m_oControls.GetByIndex(nCtr);

                if (((oCurCtrl.Anchor & AnchorStyles.Left) == AnchorStyles.Left) && ((oCurCtrl.Anchor & AnchorStyles.Right) == AnchorStyles.Right))
                {
                    // When anchored both left and right, the child stretches by the change in form
                    // width and keeps its X position.
                    fNewSizeX = oCurCtrl.Size.X + (this.Size.X - m_vPreResizeSize.X);
                    fNewPosX = oCurCtrl.Location.X;
                }                    
                else if ((oCurCtrl.Anchor & AnchorStyles.Right) == AnchorStyles.Right)
                {
                    fNewSizeX = oCurCtrl.Size.X;
                    // When anchored right only, the child keeps its width and moves by the change
                    // in form width.
                    fNewPosX = oCurCtrl.Location.X + (this.Size.X - m_vPreResizeSize.X);
                }                    
                else
                {
                    fNewPosX = oCurCtrl.Location.X;
                    fNewSizeX = oCurCtrl.Size.X;
                }



                if (((oCurCtrl.Anchor & AnchorStyles.Top) == AnchorStyles.Top) && ((oCurCtrl.Anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom))
                {
                    // Same rule as the horizontal case, applied vertically using the change in
                    // form height.
                    fNewSizeY = oCurCtrl.Size.Y + (this.Size.Y - m_vPreResizeSize.Y);
                    fNewPosY = oCurCtrl.Location.Y;
                }
                else if ((oCurCtrl.Anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
                {
                    fNewSizeY = oCurCtrl.Size.Y;
                    fNewPosY = oCurCtrl.Location.Y + (this.Size.Y - m_vPreResizeSize.Y);
                }
                else
                {
                    fNewPosY = oCurCtrl.Location.Y;
                    fNewSizeY = oCurCtrl.Size.Y;
                }

                // When PreResizeSize is Empty, OnResize was called directly rather than from the
                // Size setter. In that case children keep their size and location and only resize
                // themselves. For example, a right-anchored child at X 50 on a form growing from
                // 200 to 260 wide moves to X 110.
                if (m_vPreResizeSize != Vector2.Empty)
                {
                    oCurCtrl.Size = new Vector2(fNewSizeX, fNewSizeY);
                    oCurCtrl.Location = new Point((int)fNewPosX, (int)fNewPosY);
                }

                oCurCtrl.OnResize();
            }
        }

        /// <summary>
        /// Determines if the mouse sits in the 20 pixel resize corner at the lower right of the form
        /// </summary>
		public virtual bool IsResizeHotSpot(Vector2 vMousePosInFormSpace)
		{
			// The resize corner is the 20 by 20 pixel square at the bottom right, edges included.
			if(vMousePosInFormSpace.X >= Size.X - 20 && vMousePosInFormSpace.X <= Size.X &&
				vMousePosInFormSpace.Y >= Size.Y - 20 && vMousePosInFormSpace.Y <= Size.Y)
				return true;

			return false;
		}

        /// <summary>
        /// member variable used in drag and drop
        /// </summary>
        private Vector2 m_vFormDraggingPoint;

        /// <summary>
        /// Set while the user is dragging the form with the mouse.
        /// </summary>
        private bool m_bBeingDragged;

        /// <summary>
        /// member variable used in drag and drop
        /// </summary>
        private Vector2 m_vFormDraggingToLowerRightDiff;


		public override void DoDragDrop(object oData)
		{
			m_oForms.DoDragDrop(this, oData);
		}

        /// <summary>
        /// Triggers the event chain if any handlers are attached to this event.
        /// </summary>
		public override void OnDragOver()
		{
			RaiseDragOverEvent(this);
		}

        /// <summary>
        /// Triggers the event chain if any handlers are attached to this event.
        /// </summary>
		public override void OnDragLeave()
		{
			RaiseDragLeaveEvent(this);
		}

        /// <summary>
        /// Triggers the event chain if any handlers are attached to this event.
        /// </summary>
		public override void OnDragEnter()
		{
			RaiseDragEnterEvent(this);
		}

        /// <summary>
        /// Triggers the event chain if any handlers are attached to this event.
        /// </summary>
		public override void OnDragDrop()
		{
			m_oForms.DragAndDropInProgress = false;
			RaiseDragDropEvent(this);
		}

        #region mouse move minutia
        private DSBaseControl m_oControlMouseDownOn;
     
        /// <summary>
        /// OnMouseDown interacts with underneath controls and if this control is clicked on, decides if it
        /// will be moving, dragging, or handing off the click event to the child controls.
        /// </summary>
        /// <param name="vMousePosInFormSpace">position of mouse in form space</param>
        /// <param name="nButton">which button was clicked</param>
        /// <returns>if the event was eaten or passed alone</returns>
		public override bool OnMouseDown(Vector2 vMousePosInFormSpace, long nButton)
        {
			bool bRval = false;

            if (m_bVisible)
            {
                // The control under the mouse at button-down is remembered. Later Move, Up and
                // Click events go to it even if the mouse leaves it.
                m_oControlMouseDownOn = this.GetControlAt(vMousePosInFormSpace);
                this.RaiseMouseDownEvent(this, vMousePosInFormSpace, nButton);

                // bRval is always false at this point, so only the null check decides which branch
                // runs.
                if ((m_oControlMouseDownOn == null) && (!bRval))
                {
                    // The resize corner is checked before the title band, so the lower-right 20
                    // pixels take priority.
                    if (this.IsResizeHotSpot(vMousePosInFormSpace))
                    {
                        this.m_bBeingResized = true;
                    }
                    else if (this.IsMoveHotSpot(vMousePosInFormSpace))
                    {
                        m_bBeingDragged = true;
                    }
                    // The offset to the lower-right corner and the grab point are recorded for
                    // both resizing and dragging. For example, grabbing at (290, 190) on a 300 by
                    // 200 form stores (10, 10), and resizing then sets the size to the mouse
                    // position plus (10, 10).
                    m_vFormDraggingToLowerRightDiff = this.Size - vMousePosInFormSpace;
                    m_vFormDraggingPoint = vMousePosInFormSpace;
                    // Clicking empty form area clears keyboard focus.
                    SetFocus(null);
                    bRval = true;
                }
                else
                {
                    if ((!bRval) && (m_bEnabled))
                    {
                        // Focus moves to the clicked child only when the form is enabled. A
                        // disabled form still records the child but does not forward the press.
                        SetFocus(m_oControlMouseDownOn);
                        Vector2 vCtrlSpaceMouse, vControlPos;

                        vControlPos = new Vector2(m_oControlMouseDownOn.Location.X, m_oControlMouseDownOn.Location.Y);
                        vCtrlSpaceMouse = vMousePosInFormSpace - vControlPos;
                        m_oControlMouseDownOn.OnMouseDown(vCtrlSpaceMouse, nButton);
                        bRval = true;
                    }
                }
            }

			return bRval;
		}

        /// <summary>
        /// OnMouseUp finishes off the controls that are being clicked on, handles the dragging events,
        /// and the form dragging and resizing events.
        /// </summary>
        /// <param name="vMousePosInFormSpace">location of the mouse in form space</param>
        /// <param name="nButton">which button is being clicked</param>
        /// <returns>if the event gets eaten by a child or just passed along</returns>
		public override bool OnMouseUp(Vector2 vMousePosInFormSpace, long nButton)
        {
			bool bRval = false;


            if (m_bVisible)
            {
                this.RaiseMouseUpEvent(this, vMousePosInFormSpace, nButton);
                // Ending a drag or resize calls OnMoved and returns right away. No child mouse-up
                // or drop handling runs in that case.
                if (this.m_bBeingDragged || m_bBeingResized)
                {
                    if (!bRval)
                    {
                        this.m_bBeingResized = false;
                        this.m_bBeingDragged = false;
                        this.OnMoved();
                        bRval = true;
                        return bRval;
                    }
                }
                if (this.m_oForms.DragAndDropInProgress || (this.m_oControlMouseDownOn != null))
                {

                    if ((!bRval) && (m_bEnabled))
                    {
                        if (m_oControlMouseDownOn != null)
                        {
                            Vector2 vCtrlSpaceMouse, vControlPos;

                            vControlPos = new Vector2(m_oControlMouseDownOn.Location.X, m_oControlMouseDownOn.Location.Y);
                            vCtrlSpaceMouse = vMousePosInFormSpace - vControlPos;
                            m_oControlMouseDownOn.OnMouseUp(vCtrlSpaceMouse, nButton);
                            // After the child's mouse-up, OnMouseClick is called, which forwards a
                            // click only if the release happens over the same control that was
                            // pressed.
                            OnMouseClick(vMousePosInFormSpace, nButton);
                        }
                        if (m_oForms.DragAndDropInProgress)
                        {
							// When a drop is in progress, the current drag target gets DragLeave
							// first and then DragDrop. CurrentlyDragAndDropOver is read here
							// before the null check below.
							if(DSMisc.BottomMostBaseType(m_oForms.CurrentlyDragAndDropOver.GetType()).FullName == "IxtaLia.DSForm")
							{
								((DSForm)m_oForms.CurrentlyDragAndDropOver).OnDragLeave();
							}
							else
							{
								((DSBaseControl)m_oForms.CurrentlyDragAndDropOver).OnDragLeave();								
							}

                            if (m_oForms.CurrentlyDragAndDropOver != null)
							{
								if(DSMisc.BottomMostBaseType(m_oForms.CurrentlyDragAndDropOver.GetType()).FullName == "IxtaLia.DSForm")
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
                                // With no drag target, the drop lands on this form, and OnDragDrop
                                // clears DragAndDropInProgress.
                                OnDragDrop();
                            }
                        }
                        // The press target is cleared only in this branch. If the form is disabled
                        // when the button is released, the press target stays set.
                        m_oControlMouseDownOn = null;
                        bRval = true;
                    }
                }
            }
			return bRval;

		}

        /// <summary>
        /// Handles moving and resizing the form and forwards mouse movement to the child controls.
        /// </summary>
		public override bool OnMouseMove(Vector2 vMousePosInFormSpace, bool[] baButtons)
        {	
			bool bRval = false;
            DSBaseControl oDSCurrentlyMovingOver = null;
			if(m_bVisible)
			{
                // While a child holds the press, every move goes only to that child. Hover
                // tracking, form dragging and cursor updates are skipped until release.
                if (m_oControlMouseDownOn != null)
                {
                    Vector2 vCtrlSpaceMouse, vControlPos;

                    vControlPos = new Vector2(m_oControlMouseDownOn.Location.X, m_oControlMouseDownOn.Location.Y);
                    vCtrlSpaceMouse = vMousePosInFormSpace - vControlPos;
                    m_oControlMouseDownOn.OnMouseMove(vCtrlSpaceMouse, baButtons);
                    bRval = true;
                }
                else
                {
                    this.RaiseMouseMoveEvent(this, vMousePosInFormSpace, baButtons);
                    if ((m_bBeingResized) && (!bRval))
                    {
                        // The new size is the mouse position plus the recorded corner offset, so
                        // the grabbed point stays fixed relative to the corner.
                        this.Size = vMousePosInFormSpace + m_vFormDraggingToLowerRightDiff;
                        this.OnResize();								
                        bRval = true;
                    }
                    else if ((m_bBeingDragged) && (!bRval))
                    {
                        // The form moves by how far the mouse has travelled from the grab point.
                        // The mouse position is in form space, so the form's own location is added
                        // back.
                        this.Location = new Point((int)(vMousePosInFormSpace.X - m_vFormDraggingPoint.X + this.Location.X), (int)(vMousePosInFormSpace.Y - m_vFormDraggingPoint.Y + this.Location.Y));
                        OnMoving();
                        // OnResize runs with a zero delta, since PreResizeSize is Empty outside
                        // the Size setter. Children keep their layout and only refresh themselves.
                        this.OnResize();
                        bRval = true;
                    }
                    else if ((!bRval) && (m_bEnabled))
                    {
                        oDSCurrentlyMovingOver = this.GetControlAt(vMousePosInFormSpace);

                        // Enter and leave events fire only when the hovered target changes. The
                        // target is either a child or, when over empty area, this form.
                        if ((oDSCurrentlyMovingOver != null &&
                            (Object)oDSCurrentlyMovingOver != this.m_oForms.CurrentlyMovingOver)
                            || (oDSCurrentlyMovingOver == null && (Object)this != this.m_oForms.CurrentlyMovingOver))
                        {
                            if (m_oForms.CurrentlyMovingOver != null)
							{
								// The type check by name picks the DSForm overload for form
								// targets. Other targets go through DSBaseControl.
								if(DSMisc.BottomMostBaseType(m_oForms.CurrentlyMovingOver.GetType()).FullName == "IxtaLia.DSForm")
								{
									((DSForm)m_oForms.CurrentlyMovingOver).OnMouseLeave(vMousePosInFormSpace, baButtons);
								}
								else
								{
									((DSBaseControl)m_oForms.CurrentlyMovingOver).OnMouseLeave(vMousePosInFormSpace, baButtons);
								}
							}

                            if (oDSCurrentlyMovingOver != null)
                            {
                                if (m_oForms.CurrentlyMovingOver != (Object)oDSCurrentlyMovingOver)
                                {
                                    m_oForms.CurrentlyMovingOver = oDSCurrentlyMovingOver;
                                    oDSCurrentlyMovingOver.OnMouseEnter(vMousePosInFormSpace, baButtons);
                                }
                            }
                            else
                            {
                                m_oForms.CurrentlyMovingOver = this;
                                this.OnMouseEnter(vMousePosInFormSpace, baButtons);
                            }
                        }

                        if (m_oForms.DragAndDropInProgress)
                        {	
                            if (m_oForms.CurrentlyDragAndDropOver == (Object)this)
                            {
                                OnDragOver();								
                            }
                            else
                            {
								if(DSMisc.BottomMostBaseType(m_oForms.CurrentlyDragAndDropOver.GetType()).FullName == "IxtaLia.DSForm")
								{
									((DSForm)m_oForms.CurrentlyDragAndDropOver).OnDragLeave();
								}
								else
								{
									((DSBaseControl)m_oForms.CurrentlyDragAndDropOver).OnDragLeave();
								}
                                
                                // When the drag moves onto this form from another target, the old
                                // target gets DragLeave before this form gets DragEnter.
                                m_oForms.CurrentlyDragAndDropOver = this;
                                OnDragEnter();								
                            }
                        }

                        if (oDSCurrentlyMovingOver != null)
                        {
                            Vector2 vCtrlSpaceMouse, vControlPos;

                            vControlPos = new Vector2(oDSCurrentlyMovingOver.Location.X, oDSCurrentlyMovingOver.Location.Y);
                            vCtrlSpaceMouse = vMousePosInFormSpace - vControlPos;
                            oDSCurrentlyMovingOver.OnMouseMove(vCtrlSpaceMouse, baButtons);
                        }

                        // set the cursor for the host form
                        if (this.IsResizeHotSpot(vMousePosInFormSpace))
                        {
                            this.DSGraphicsWrapper.TopmostForm.Cursor = System.Windows.Forms.Cursors.SizeNWSE;
                        }
                        else if (this.IsMoveHotSpot(vMousePosInFormSpace))
                        {
                            this.DSGraphicsWrapper.TopmostForm.Cursor = System.Windows.Forms.Cursors.SizeAll;
                        }
                        else
                        {
                            this.DSGraphicsWrapper.TopmostForm.Cursor = System.Windows.Forms.Cursors.Default;
                        }
                        bRval = true;
                    }
                }
            }


            // Only moves that nothing above handled, such as on an invisible form, fall back to
            // the base implementation.
            if (!bRval)
                bRval = base.OnMouseMove(vMousePosInFormSpace, baButtons);
             

            return bRval;
		}

		public override bool OnMouseClick(Vector2 vMousePosInFormSpace, long nButton)
		{
			bool bRval = false;

			Vector2 vCtrlSpaceMouse, vControlPos;

			if (m_bVisible)
			{
				DSBaseControl oCtrl = this.GetControlAt(vMousePosInFormSpace);
				this.RaiseMouseClickEvent(this, vMousePosInFormSpace, nButton);

                // This compares names against the press target, which is read without a null
                // check. A click is only forwarded when press and release happen on the same-named
                // control.
                if ((oCtrl != null) && (!bRval) &&(m_bEnabled) && (m_oControlMouseDownOn.Name.Equals( oCtrl.Name)))
				{
					vControlPos = new Vector2(m_oControlMouseDownOn.Location.X,  m_oControlMouseDownOn.Location.Y);
					vCtrlSpaceMouse = vMousePosInFormSpace - vControlPos;
					m_oControlMouseDownOn.OnMouseClick(vCtrlSpaceMouse, nButton);
					bRval = true;
				}
			}

			return bRval;
		}

        /// <summary>
        /// Raises the mouse enter event of this form so that other controls outside of it can react.
        /// </summary>
        /// <param name="vMousePosInFormSpace"></param>
        /// <param name="baButtons">true if button is down false if not.</param>
		public override bool OnMouseEnter(Vector2 vMousePosInFormSpace, bool[] baButtons)
		{
			bool bRval = false;
			
			if (m_bVisible)
			{
				this.RaiseMouseEnterEvent(this, vMousePosInFormSpace, baButtons);
			}

			return bRval;
		}

        /// <summary>
        /// Raises the mouse leave event of this form so that other controls outside of it can react.
        /// </summary>
        /// <param name="vMousePosInFormSpace"></param>
        /// <param name="baButtons">true if button is down false if not.</param>
		public override bool OnMouseLeave(Vector2 vMousePosInFormSpace, bool[] baButtons)
		{
			bool bRval = false;
			
			if (m_bVisible)
			{
				this.RaiseMouseLeaveEvent(this, vMousePosInFormSpace, baButtons);
			}

			return bRval;
		}
        #endregion
        #endregion
        #region KeyDown and KeyUp

        /// <summary>
        /// This keydown sits inside of DSForm and is basicly used as a stub to forward its message inside.
        /// SubControls inside of it shouls implement the OnKeyDown for thier  own actions.
        /// </summary>
        /// <param name="oKey">direct input key value</param>
        /// <param name="oState">is it pressed or not</param>
        /// <returns>true or false depending on if it sops here or at a sub control</returns>
		public override bool OnKeyDown(Key oKey, bool[] oState)
		{
			bool bRval = false;

			if (m_bVisible)
			{
				// The form's own key-down event always fires before the key is forwarded. The
				// focused child's return value is ignored, and the key counts as handled whenever
				// a child has focus.
				RaiseKeyDownEvent(this, oKey, oState);
		
				if((m_oControlWithFocus != null) && (!bRval) && (m_bEnabled))
				{
					m_oControlWithFocus.OnKeyDown(oKey, oState);
					bRval = true;
				}
			}

			return bRval;
		}



        /// <summary>
        /// Forwards the key to the control with focus, otherwise fires the hot key of the matching control
        /// </summary>
		public override bool OnKeyUp(Key oKey, bool[] oState)
		{
			bool bRval = false;
			DSBaseControl oCurCtrl = null;

			if (m_bVisible)
			{
				RaiseKeyUpEvent(this, oKey, oState);

				if (m_oControlWithFocus != null)
					if (!bRval)
						bRval = m_oControlWithFocus.OnKeyUp(oKey, oState);
 
				if ((!bRval) && (m_oControls != null) && (m_bEnabled))
				{
					for(int nCtr = 0; nCtr < m_oControls.Count; nCtr++)
					{
						oCurCtrl = (DSBaseControl)m_oControls.GetByIndex(nCtr);
						if (oCurCtrl != null)
							if (oCurCtrl.HotKey == oKey)
							{
								oCurCtrl.OnHotKey();
								bRval = true;
								break;
							}
					}
				}
			}

			return bRval;
		
		}
        #endregion



        #region move and resize hot spots

        /// <summary>
        /// Basic function for computing a move hotspot.  The move hotspot is the top 20 pixels of the form.
        /// </summary>
		public virtual bool IsMoveHotSpot(Vector2 vMousePosInFormSpace)
		{
            // Any point at Y 20 or less counts, including negative Y values.
            if (vMousePosInFormSpace.Y <= 20)
				return true;
			// IsMoveHotSpots can be overridden if moving shoud tough really wierd any where
			return false;
		}
        #endregion

        #region dispose and serialize


		public virtual void Dispose()
		{
			// Dispose drops the references, so calling Render, input handlers or Serialize
			// afterward throws on the null list.
			m_oControls = null;
			m_oControlMouseDownOn = null;
			m_oControlWithFocus = null;
		}

		public override string Serialize()
		{
			string sRval = "";
			string sTmp = "";
			DSBaseControl oCtrl  = null;

			for (int nCtr = 0; nCtr < m_oControls.Count; nCtr++)
			{
				oCtrl = (DSBaseControl)m_oControls.GetByIndex(nCtr);
				// Each control adds three fields: its type name, its namespace and its own
				// serialized text, each followed by the control separator. This trailing separator
				// is why DeSerialize reads in steps of three and stops before the last element.
				sTmp = sTmp + oCtrl.GetType().Name + m_cCTRLSEP + oCtrl.GetType().Namespace + m_cCTRLSEP + oCtrl.Serialize() + m_cCTRLSEP;
			}

			// Version 2.0 layout: version, name, width, height, X, Y, border key, controls.
			// Location is written but never read back by DeSerialize.
			sRval = DSForm.m_cVERSION_20 + m_cFORMSEP + Name + m_cFORMSEP + m_vSize.X + m_cFORMSEP + m_vSize.Y + m_cFORMSEP + Location.X + m_cFORMSEP + Location.Y + m_cFORMSEP + GobBorderKey + m_cFORMSEP + sTmp;

			return sRval;
		}


		public override string  DeSerialize(string sRecord)
		{
			string[] sParts = null;
			string[] sCtrls = null;

			System.Reflection.Assembly oAssy = null;
			Type oType = null;
			object [] oParams = null;
			DSBaseControl oNewCtrl = null;

			sParts = DSMisc.Split(sRecord, m_cFORMSEP);

			// Version 1.0 records have no border key, so their control block is at index 6 instead
			// of 7.
			if (sParts[0] == DSForm.m_cVERSION || sParts[0] == DSForm.m_cVERSION_20)
			{
				this.Name = sParts[1];
				// Size is written straight to the field, so loading does not run OnResize or
				// anchor adjustment.
				m_vSize = new Vector2(0,0);
				m_vSize.X = (float)Convert.ToDouble(sParts[2]);
				m_vSize.Y = (float)Convert.ToDouble(sParts[3]);

				if (sParts[0] == DSForm.m_cVERSION_20)
				{
					GobBorderKey = sParts[6];
					sCtrls = DSMisc.Split(sParts[7], m_cCTRLSEP);
				}
				else
				{
					sCtrls = DSMisc.Split(sParts[6], m_cCTRLSEP);
				}
			
				// Each control is recreated by loading the assembly named by its namespace and
				// building the type namespace.name. The type needs a constructor taking (DSForms,
				// DSForm).
				for (int nCtr = 0; nCtr < sCtrls.Length - 1; nCtr = nCtr + 3)
				{

					oAssy = System.Reflection.Assembly.Load(sCtrls[nCtr + 1]);
					oType = oAssy.GetType(sCtrls[nCtr + 1] + "." + sCtrls[nCtr]);
					oParams = new object[]{m_oForms, this};
					oNewCtrl = (DSBaseControl)Activator.CreateInstance(oType, oParams);
					oNewCtrl.DeSerialize(sCtrls[nCtr + 2]);
					this.AddControl(oNewCtrl);
                }
			}
			else
				throw new Exception("Form was found with version <" + sParts[0] + "> which is not valid.");

			return "";
		}
        #endregion
        #region render and color

		public void RenderTexture2D(string sTextureKey, Rectangle oTargetRect, int nColor, Rectangle oSourceRect)
		{
			Rectangle oNewTargetRect = oTargetRect;
			Color oCtrlColor;
			double nAlpha;

 			// Form-space rectangles are offset by the form location to get screen space. Rectangle
 			// is a struct, so the caller's rectangle is not changed.
 			oNewTargetRect.Offset(this.Location.X, this.Location.Y);
            
			oCtrlColor = Color.FromArgb(nColor);
			// The alpha passed to the wrapper is inverted from the color's alpha channel. For
			// example, A = 255 gives 0 and A = 0 gives 1.
			nAlpha = 1 - ((double)oCtrlColor.A / 255);

			m_oDSGraphicsWrapper.RenderTexture2D(sTextureKey, oSourceRect, oNewTargetRect, new Vector2(), 0, nAlpha, false, nColor);
		}


		public void RenderRect2D(Rectangle oTargetRect, int nColor)
		{
			Rectangle oNewTargetRect = oTargetRect;
 			oNewTargetRect.Offset(this.Location.X, this.Location.Y);
			m_oDSGraphicsWrapper.RenderRect2D(oNewTargetRect, nColor);
		}

        public void RenderText(System.Drawing.Font oFont, double nX, double nY, Color cColor, string sText)
        {
            m_oDSGraphicsWrapper.RenderText(oFont, nX + this.Location.X, nY + this.Location.Y, cColor, sText);
        }

        public void RenderText(System.Drawing.Font oFont, string text, double nX, double nY, double nWidth, double nHeight, bool shadow, BlendColor oFontColor, DrawTextFormat m_oTextFormat)
        {
            m_oDSGraphicsWrapper.RenderText(oFont, text, nX + this.Location.X, nY + this.Location.Y, nWidth, nHeight, shadow, oFontColor, m_oTextFormat);
        }

        public void RenderText(System.Drawing.Font oFont, string text, System.Drawing.Rectangle rect, BlendColor oFontColor, DrawTextFormat m_oTextFormat)
        {
            System.Drawing.Rectangle trect = rect;
            trect.Offset(this.Location.X, this.Location.Y);

            m_oDSGraphicsWrapper.RenderText(oFont, text, trect, oFontColor, m_oTextFormat);
        }

        public void RenderText(System.Drawing.Font oFont, string text, System.Drawing.Rectangle rect, bool shadow, BlendColor oFontColor, DrawTextFormat m_oTextFormat)
        {
            System.Drawing.Rectangle trect = rect;
            trect.Offset(this.Location.X, this.Location.Y);

            m_oDSGraphicsWrapper.RenderText(oFont, text, trect, shadow, oFontColor, m_oTextFormat);
        }

        
        #endregion
        #region properties

		public string TextureKey
		{
			get { return m_sTextureKey; }
			set { m_sTextureKey = value; }
		}

        /// <summary>
        /// If a form is set to 'IsModal' then it will consume all mouse events and the only one
        /// that responds to them is it.  
        /// </summary>
		public bool IsModal
		{
			get { return m_bIsModal; }
			set 
			{ 
				m_bIsModal = value;
				// Making a form modal also moves it to the top of the form collection by name.
				// Clearing IsModal does not move it.
				if (value == true)
				{
					m_oForms.MoveFormToTop(Name);
				}
			}
		}


        /// <summary>
        /// Determines if the form can be dragged.
        /// </summary>
		public bool CanBeDragged
		{
			get { return m_bCanBeDragged; }
			set { m_bCanBeDragged = value; }
		}

        /// <summary>
        /// Determines wich control has focus and recieves keboard events first
        /// </summary>
		public DSBaseControl ControlWithFocus
		{
			get 
			{ 
				return m_oControlWithFocus; 
			}
		}


        /// <summary>
        /// Graphics wrapper used for rendering, it is passed on to all of the child controls
        /// </summary>
		public override DSGraphicsWrapper DSGraphicsWrapper
		{
			get {	return m_oDSGraphicsWrapper;	}
			set 
			{
				m_oDSGraphicsWrapper = value;
				
				// Setting the wrapper here passes it on to every current child. Controls added
				// later get it through AddControl.
				for(int nCtr = 0; nCtr < m_oControls.Count; nCtr++)
				{
					((DSBaseControl)m_oControls.GetByIndex(nCtr)).DSGraphicsWrapper = value;
				}
			}
		}


		public System.Collections.SortedList Controls
		{
			get { return m_oControls; }
			set { m_oControls = value; }
		}

        /// <summary>
        /// Sets the screen size that the form will cover, and calls on resize for the controls
        /// </summary>
        /// <value>any vector will work</value>

        public override Vector2 Size
		{
			get 
			{ 
				return m_vSize; 
			}
			// Every Size assignment runs OnResize with PreResizeSize holding the old size, then
			// resets PreResizeSize to Empty. Because of that reset, anchor deltas are only applied
			// inside this setter's own OnResize call. The m_bInOnResize flag stops a nested Size
			// set, made from inside OnResize, from starting another pass.
			set 
			{
                m_vPreResizeSize = m_vSize;
				m_vSize = value;

                if (m_bInOnResize == false)
                {
                    m_bInOnResize = true;
                    OnResize();
                    m_bInOnResize = false;
                }
                m_vPreResizeSize = Vector2.Empty;
			}
		}

        public Vector2 PreResizeSize
        {
            get
            {
                return m_vPreResizeSize;
            }
        }

		/// <summary>
		/// Location of the form on screen
		/// </summary>
		public override Point Location
		{
			get {	return new Point((int)m_vPos.X, (int)m_vPos.Y); }
			set 
			{ 
				// Any location change marks the form as placed, so OnInitialize no longer applies
				// FormStartPosition. This includes the centering done inside OnInitialize itself.
				m_bUserSetLocation = true;

				m_vPos.X = value.X;
				m_vPos.Y = value.Y;

                // Reassigning the same size runs OnResize with an old size equal to the new one.
                // The anchor delta is therefore zero, so children keep their offsets and only get
                // their own OnResize call after the form moves.
                this.Size = this.Size;
			}
		}

		public override int Top
		{
			set
			{
				m_bUserSetLocation = true;

				m_vPos.Y = value;

				this.Size = this.Size;
			}
		}

		public override int Left
		{
			set 
			{ 
				m_bUserSetLocation = true;

				m_vPos.X = value;

				this.Size = this.Size;
			}
		}

        /// <summary>
        /// These are shared color constants: opaque white, fully transparent white and opaque
        /// black, given 0..1 (the int constructor takes 0..255, as the controls' font colors use it).
        /// </summary>
        public readonly static Microsoft.DirectX.Direct3D.ColorValue WhiteColorValue = new Microsoft.DirectX.Direct3D.ColorValue(1f, 1f, 1f, 1f);
        public readonly static Microsoft.DirectX.Direct3D.ColorValue TransparentWhite = new Microsoft.DirectX.Direct3D.ColorValue(1f, 1f, 1f, 0f);
        public readonly static Microsoft.DirectX.Direct3D.ColorValue BlackColorValue = new Microsoft.DirectX.Direct3D.ColorValue(0f, 0f, 0f, 1f);

        /// <summary>
        /// New forms default to centering on screen. Only CenterScreen and Manual are supported;
        /// the other start positions throw in OnInitialize.
        /// </summary>
        private FormStartPosition m_nFormStartPosition = FormStartPosition.CenterScreen;
                
        #endregion

       
        

	}
}
