using System;
using System.Collections;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

namespace IxtaLia
{
    /// <summary>
    /// A box showing the selected item's text with a drop button at its right. A press on it opens
    /// a list of the items below it; a press on an item selects it and closes the list, and the
    /// list also closes when focus moves to another control of the form. Up/Down step through the
    /// items. Changed is raised only when the user changes the selection.
    /// </summary>
    public class DSComboBox : DSBaseControl
    {
        #region Variables

        protected Rectangle m_oMainLayer_TextureRect;
        protected Rectangle m_oButtonLayer_TextureRect;
        protected Rectangle m_oDropdownLayer_TextureRect;
        protected Rectangle m_oSelectionLayer_TextureRect;

        protected Rectangle m_oTextRect;
        protected Rectangle m_oButtonRect;
        protected Rectangle m_oDropdownRect;

        /// <summary>
        /// Height of the opened list in pixels; items that do not fit are not shown.
        /// </summary>
        protected int m_nDropHeight = 100;

        protected ArrayList m_oaItemList = new ArrayList();
        protected int m_nSelectedIndex = -1;
        protected int m_nFocusedIndex = -1;
        protected bool m_bIsOpened;

        protected DrawTextFormat m_oTextFormat = DrawTextFormat.Left | DrawTextFormat.VerticalCenter;

        #endregion

        #region Events

        public event EventHandler Changed;

        /// <summary>
        /// Only user actions raise Changed; programmatic changes pass false.
        /// </summary>
        protected void RaiseChangedEvent(DSComboBox sender, bool wasTriggeredByUser)
        {
            if (!wasTriggeredByUser)
                return;

            if (this.Changed != null)
                this.Changed(sender, EventArgs.Empty);
        }

        #endregion

        #region Colors
        protected BlendColor m_oMainLayer_TextureState = new BlendColor();
        protected BlendColor m_oMainLayer_FontColor = new BlendColor();
        protected BlendColor m_oButtonLayer_TextureState = new BlendColor();
        protected BlendColor m_oDropdownLayer_TextureState = new BlendColor();
        protected BlendColor m_oSelectionLayer_TextureState = new BlendColor();
        #endregion

        public DSComboBox(DSForms oForms, DSForm oForm) : base(oForms, oForm)
        {
            ColorValue colorValue;
            Color tmpcolor = this.FontColor;
            colorValue = new ColorValue((int)tmpcolor.R, (int)this.FontColor.G, (int)this.FontColor.B, (int)this.FontColor.A);

            // The box is the edit box frame, the button the scroll bar's down arrow, and the list
            // the list box's background and selection band.
            this.m_oMainLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            this.m_oMainLayer_TextureState.States[(int)ControlState.Normal] = new ColorValue(1, 1, 1, .55f);
            this.m_oMainLayer_TextureState.States[(int)ControlState.Focus] = new ColorValue(1, 1, 1, .8f);
            this.m_oMainLayer_TextureRect = new Rectangle(7, 81, 240, 42);

            this.m_oMainLayer_FontColor.Initialize(colorValue);
            this.m_oMainLayer_FontColor.States[(int)ControlState.Normal] = colorValue;
            this.m_oMainLayer_FontColor.States[(int)ControlState.Focus] = colorValue;

            this.m_oButtonLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            this.m_oButtonLayer_TextureState.States[(int)ControlState.MouseOver] = new ColorValue(0.8F, 0.8F, 0.8F, 1.0F);
            this.m_oButtonLayer_TextureRect = new Rectangle(243, 155, 22, 21);

            this.m_oDropdownLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            this.m_oDropdownLayer_TextureRect = new Rectangle(13, 124, 228, 141);

            this.m_oSelectionLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            this.m_oSelectionLayer_TextureRect = new Rectangle(17, 269, 224, 18);
        }

        #region Serialize/Deserialize

        /// <summary>
        /// Serialize this control to a string, use DeSerialize to set this control to a pre-existing state.
        /// The items are not written; the program adds them.
        /// </summary>
        public override String Serialize()
        {
            return base.Serialize() + m_cSEP +
                   this.m_nDropHeight.ToString();
        }

        /// <summary>
        /// DeSerialize this control from a string written by Serialize, returning the fields after its own.
        /// </summary>
        public override String DeSerialize(String sRecord)
        {
            String sOut = "";
            String[] sValues = null;

            sValues = DSMisc.Split(base.DeSerialize(sRecord), m_cSEP);

            this.m_nDropHeight = Convert.ToInt32(sValues[0]);
            this.OnResize();

            for (int nIndex = 1; nIndex < sValues.Length; ++nIndex)
            {
                sOut += sValues[nIndex];
                if (nIndex < sValues.Length - 1)
                    sOut += m_cSEP;
            }

            return sOut;
        }

        #endregion

        #region Items

        /// <summary>
        /// Adds an item; the first item added becomes the selection.
        /// </summary>
        public void AddItem(string sText, object oData)
        {
            ComboBoxItem oItem = new ComboBoxItem();

            oItem.ItemText = sText;
            oItem.ItemData = oData;
            m_oaItemList.Add(oItem);

            if (m_nSelectedIndex == -1)
            {
                m_nSelectedIndex = 0;
            }
        }

        /// <summary>
        /// The data of the selected item, or null when nothing is selected.
        /// </summary>
        public object GetSelectedData()
        {
            if (m_nSelectedIndex < 0)
                return null;

            return ((ComboBoxItem)m_oaItemList[m_nSelectedIndex]).ItemData;
        }

        /// <summary>
        /// Selects the first item whose data equals oData; with no such item the selection stays.
        /// Raises no event.
        /// </summary>
        public void SetSelectedByData(object oData)
        {
            for (int i = 0; i < m_oaItemList.Count; i++)
            {
                if (Object.Equals(((ComboBoxItem)m_oaItemList[i]).ItemData, oData))
                {
                    m_nSelectedIndex = i;
                    break;
                }
            }
        }

        protected void SelectItem(int nIndex, bool wasTriggeredByUser)
        {
            if (nIndex >= 0 && nIndex < m_oaItemList.Count && nIndex != m_nSelectedIndex)
            {
                m_nSelectedIndex = nIndex;
                RaiseChangedEvent(this, wasTriggeredByUser);
            }
        }

        /// <summary>
        /// The item row of the opened list under a point in form space, or -1.
        /// </summary>
        protected int ItemAt(Point oPointInFormSpace)
        {
            int nTextHeight = (int)DSResourceManager.GetGlobalInstance().GetFontSize().Y;
            int nIndex = -1;

            if (m_bIsOpened && m_oDropdownRect.Contains(oPointInFormSpace))
            {
                nIndex = (oPointInFormSpace.Y - m_oDropdownRect.Top) / nTextHeight;
                if (nIndex >= m_oaItemList.Count)
                    nIndex = -1;
            }

            return nIndex;
        }

        #endregion

        #region Input

        /// <summary>
        /// Handle mouse events related to this control
        /// </summary>
        public override bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bHandled = false;
            Point oPoint;

            if (this.Enabled && this.Visible)
            {
                base.OnMouseDown(vMousePosInControlSpace, nButton);

                // The rectangles are in form space and the mouse in control space.
                oPoint = new Point((int)vMousePosInControlSpace.X + this.Location.X, (int)vMousePosInControlSpace.Y + this.Location.Y);
                if (m_bIsOpened && m_oDropdownRect.Contains(oPoint))
                {
                    this.SelectItem(this.ItemAt(oPoint), true);
                    m_bIsOpened = false;
                }
                else
                {
                    m_bIsOpened = !m_bIsOpened;
                    m_nFocusedIndex = m_nSelectedIndex;
                }
                bHandled = true;
            }

            return bHandled;
        }

        /// <summary>
        /// Tracks the item under the mouse while the list is open.
        /// </summary>
        public override bool OnMouseMove(Vector2 vMousePosInControlSpace, bool[] baButtons)
        {
            bool bHandled = false;
            int nIndex = -1;

            if (this.Enabled && this.Visible)
            {
                base.OnMouseMove(vMousePosInControlSpace, baButtons);

                nIndex = this.ItemAt(new Point((int)vMousePosInControlSpace.X + this.Location.X, (int)vMousePosInControlSpace.Y + this.Location.Y));
                if (nIndex != -1)
                {
                    m_nFocusedIndex = nIndex;
                    bHandled = true;
                }
            }

            return bHandled;
        }

        /// <summary>
        /// Handle key events related to this control
        /// </summary>
        public override bool OnKeyDown(Key oKey, bool[] oState)
        {
            bool bHandled = false;

            if (this.Enabled && this.Visible)
            {
                base.OnKeyDown(oKey, oState);

                if (oKey == Key.Up || oKey == Key.Down)
                {
                    this.SelectItem(m_nSelectedIndex + ((oKey == Key.Up) ? -1 : 1), true);
                    m_nFocusedIndex = m_nSelectedIndex;
                    bHandled = true;
                }
            }

            return bHandled;
        }

        /// <summary>
        /// While open, the list below the control counts as part of it.
        /// </summary>
        public override Boolean ContainsPoint(Point oPointInFormSpace)
        {
            return (new Rectangle(this.Location.X, this.Location.Y, (int)this.Size.X, (int)this.Size.Y).Contains(oPointInFormSpace) ||
                    (m_bIsOpened && m_oDropdownRect.Contains(oPointInFormSpace)));
        }

        public override bool CanHaveFocus
        {
            get
            {
                return (this.Visible && this.Enabled);
            }
        }

        #endregion

        #region Render

        public override void FrameMove(double dElapsedTime, double dAppTime)
        {
            base.FrameMove(dElapsedTime, dAppTime);

            // A press elsewhere on the form moves its focus away, which closes the list.
            if (m_bIsOpened && this.m_oForm.ControlWithFocus != this)
            {
                m_bIsOpened = false;
            }
        }

        /// <summary>
        /// Call when this control is resized, so that mouse events can be processed correctly.
        /// </summary>
        public override void OnResize()
        {
            Rectangle rcWindow = new Rectangle(this.Location.X, this.Location.Y, (int)this.Size.X, (int)this.Size.Y);

            // The button is a square as high as the control at its right end; the text takes the
            // rest, inset by a quarter of the button, and the list hangs below the control.
            this.m_oButtonRect = new Rectangle(rcWindow.Right - rcWindow.Height, rcWindow.Top, rcWindow.Height, rcWindow.Height);
            this.m_oTextRect = new Rectangle(rcWindow.Left + rcWindow.Height / 4, rcWindow.Top, rcWindow.Width - rcWindow.Height - rcWindow.Height / 4, rcWindow.Height);
            this.m_oDropdownRect = new Rectangle(rcWindow.Left, rcWindow.Bottom, rcWindow.Width - rcWindow.Height, this.m_nDropHeight);
        }

        /// <summary>
        /// Render the control.
        /// </summary>
        public override void Render()
        {
            ControlState oState = ControlState.Normal;
            float fBlendRate = 0.8f;
            Rectangle rcWindow = new Rectangle(this.Location.X, this.Location.Y, (int)this.Size.X, (int)this.Size.Y);
            Rectangle rcItem;
            int nTextHeight = (int)DSResourceManager.GetGlobalInstance().GetFontSize().Y;
            ComboBoxItem oItem;

            if (!this.Visible)
            {
                oState = ControlState.Hidden;
            }
            else
            {
                if (!this.Enabled)
                    oState = ControlState.Disabled;
                else if (this.m_bIsOpened)
                    oState = ControlState.Pressed;
                else if (this.m_bIsMouseOver)
                    oState = ControlState.MouseOver;
                else if (this.m_oForm.ControlWithFocus == this)
                    oState = ControlState.Focus;
            }

            this.m_oMainLayer_TextureState.Blend(oState, this.m_dElapsedTime, fBlendRate);
            this.m_oMainLayer_FontColor.Blend(oState, this.m_dElapsedTime, fBlendRate);
            this.m_oButtonLayer_TextureState.Blend(oState, this.m_dElapsedTime, fBlendRate);

            this.m_oForm.RenderTexture2D(DSBaseControl.m_cFORMTEXTUREKEY, rcWindow, this.m_oMainLayer_TextureState.Current.ToArgb(), this.m_oMainLayer_TextureRect);
            this.m_oForm.RenderTexture2D(DSBaseControl.m_cFORMTEXTUREKEY, this.m_oButtonRect, this.m_oButtonLayer_TextureState.Current.ToArgb(), this.m_oButtonLayer_TextureRect);
            if (m_nSelectedIndex >= 0)
            {
                oItem = (ComboBoxItem)m_oaItemList[m_nSelectedIndex];
                this.m_oForm.RenderText(Font, oItem.ItemText, this.m_oTextRect, this.m_oMainLayer_FontColor, this.m_oTextFormat);
            }

            // The open list: its background, then one row per item from its top, the row under
            // the mouse (or else the selected one) on the selection band.
            if (this.m_bIsOpened && this.Visible)
            {
                this.m_oDropdownLayer_TextureState.Blend(ControlState.Normal, this.m_dElapsedTime);
                this.m_oSelectionLayer_TextureState.Blend(ControlState.Normal, this.m_dElapsedTime);
                this.m_oForm.RenderTexture2D(DSBaseControl.m_cFORMTEXTUREKEY, this.m_oDropdownRect, this.m_oDropdownLayer_TextureState.Current.ToArgb(), this.m_oDropdownLayer_TextureRect);

                rcItem = new Rectangle(this.m_oTextRect.Left, this.m_oDropdownRect.Top, this.m_oTextRect.Width, nTextHeight);
                for (int i = 0; i < m_oaItemList.Count && rcItem.Bottom <= this.m_oDropdownRect.Bottom; i++)
                {
                    oItem = (ComboBoxItem)m_oaItemList[i];
                    if (i == m_nFocusedIndex)
                    {
                        this.m_oForm.RenderTexture2D(DSBaseControl.m_cFORMTEXTUREKEY, new Rectangle(this.m_oDropdownRect.Left, rcItem.Top, this.m_oDropdownRect.Width, nTextHeight), this.m_oSelectionLayer_TextureState.Current.ToArgb(), this.m_oSelectionLayer_TextureRect);
                    }
                    this.m_oForm.RenderText(Font, oItem.ItemText, rcItem, this.m_oMainLayer_FontColor, this.m_oTextFormat);
                    rcItem.Offset(0, nTextHeight);
                }
            }
        }

        #endregion
    }
}
