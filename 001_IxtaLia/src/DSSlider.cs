using System;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

namespace IxtaLia
{
    /// <summary>
    /// A horizontal track with a square button (as wide as the control is high) that marks an
    /// integer value between a minimum and a maximum. Pressing on the track moves the button to
    /// the press and dragging it follows the mouse; Left/Right step by one and Home/End jump to
    /// the ends. ValueChanged is raised only for changes made by the user.
    /// </summary>
    public class DSSlider : DSBaseControl
    {
        #region Variables

        protected Rectangle m_oTrackLayer_TextureRect;
        protected Rectangle m_oButtonLayer_TextureRect;

        protected Rectangle m_oTrackRect;
        protected Rectangle m_oButtonRect;

        protected int m_nMin = 0;
        protected int m_nMax = 100;
        protected int m_nValue = 0;

        protected bool m_bIsPressed;

        #endregion

        #region Events

        public event EventHandler ValueChanged;

        /// <summary>
        /// Only user actions raise ValueChanged; programmatic changes pass false.
        /// </summary>
        protected void RaiseValueChangedEvent(DSSlider sender, bool wasTriggeredByUser)
        {
            if (!wasTriggeredByUser)
                return;

            if (this.ValueChanged != null)
                this.ValueChanged(sender, EventArgs.Empty);
        }

        #endregion

        #region Colors
        protected BlendColor m_oTrackLayer_TextureState = new BlendColor();
        protected BlendColor m_oButtonLayer_TextureState = new BlendColor();
        #endregion

        public DSSlider(DSForms oForms, DSForm oForm) : base(oForms, oForm)
        {
            // The track and the button are the horizontal scroll bar's track and thumb images.
            this.m_oTrackLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            this.m_oTrackLayer_TextureState.States[(int)ControlState.Normal] = new ColorValue(1, 1, 1, .55f);
            this.m_oTrackLayer_TextureRect = new Rectangle(263, 178, 11, 22);

            this.m_oButtonLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            this.m_oButtonLayer_TextureState.States[(int)ControlState.Normal] = new ColorValue(1, 1, 1, .8f);
            this.m_oButtonLayer_TextureRect = new Rectangle(246, 210, 44, 20);
        }

        #region Serialize/Deserialize

        /// <summary>
        /// Serialize this control to a string, use DeSerialize to set this control to a pre-existing state.
        /// </summary>
        public override String Serialize()
        {
            // Base fields first, then minimum, maximum and value; DeSerialize reads them in this
            // order.
            return base.Serialize() + m_cSEP +
                   this.m_nMin.ToString() + m_cSEP +
                   this.m_nMax.ToString() + m_cSEP +
                   this.m_nValue.ToString();
        }

        /// <summary>
        /// DeSerialize this control from a string written by Serialize, returning the fields after its own.
        /// </summary>
        public override String DeSerialize(String sRecord)
        {
            String sOut = "";
            String[] sValues = null;

            sValues = DSMisc.Split(base.DeSerialize(sRecord), m_cSEP);

            this.m_nMin = Convert.ToInt32(sValues[0]);
            this.m_nMax = Convert.ToInt32(sValues[1]);
            this.m_nValue = Convert.ToInt32(sValues[2]);
            this.UpdateButtonRectangle();

            for (int nIndex = 3; nIndex < sValues.Length; ++nIndex)
            {
                sOut += sValues[nIndex];
                if (nIndex < sValues.Length - 1)
                    sOut += m_cSEP;
            }

            return sOut;
        }

        #endregion

        #region Value

        /// <summary>
        /// Sets the range; the value is pulled into it.
        /// </summary>
        public void SetRange(int nMin, int nMax)
        {
            this.m_nMin = nMin;
            this.m_nMax = nMax;
            this.SetValue(this.m_nValue, false);
        }

        /// <summary>
        /// Clamps the value into the range and moves the button; ValueChanged is raised when the
        /// user changed the value.
        /// </summary>
        protected void SetValue(int nValue, bool wasTriggeredByUser)
        {
            nValue = Math.Max(this.m_nMin, Math.Min(this.m_nMax, nValue));

            if (nValue != this.m_nValue)
            {
                this.m_nValue = nValue;
                this.UpdateButtonRectangle();
                RaiseValueChangedEvent(this, wasTriggeredByUser);
            }
            else
            {
                this.UpdateButtonRectangle();
            }
        }

        /// <summary>
        /// The value under a point in form space: the button's centre runs from the track's left
        /// end (minimum) to its right end (maximum), rounded to the nearest step.
        /// </summary>
        protected int ValueFromPoint(int nX)
        {
            int nTravel = this.m_oTrackRect.Width - this.m_oButtonRect.Width;

            if (nTravel <= 0)
                return this.m_nMin;

            return this.m_nMin + (int)Math.Round((double)(nX - this.m_oTrackRect.Left - this.m_oButtonRect.Width / 2) * (this.m_nMax - this.m_nMin) / nTravel);
        }

        protected void UpdateButtonRectangle()
        {
            int nTravel = this.m_oTrackRect.Width - this.m_oButtonRect.Width;
            int nOffset = 0;

            if (this.m_nMax > this.m_nMin)
            {
                nOffset = nTravel * (this.m_nValue - this.m_nMin) / (this.m_nMax - this.m_nMin);
            }
            this.m_oButtonRect.Location = new Point(this.m_oTrackRect.Left + nOffset, this.m_oTrackRect.Top);
        }

        #endregion

        #region Input

        /// <summary>
        /// Handle mouse events related to this control
        /// </summary>
        public override bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bHandled = false;

            if (this.Enabled && this.Visible)
            {
                base.OnMouseDown(vMousePosInControlSpace, nButton);

                // The rectangles are in form space and the mouse in control space, so Location is
                // added back.
                this.m_bIsPressed = true;
                this.SetValue(ValueFromPoint((int)vMousePosInControlSpace.X + this.Location.X), true);
                bHandled = true;
            }

            return bHandled;
        }

        /// <summary>
        /// While pressed, the button follows the mouse even outside the control.
        /// </summary>
        public override bool OnMouseMove(Vector2 vMousePosInControlSpace, bool[] baButtons)
        {
            bool bHandled = false;

            if (this.Enabled && this.Visible)
            {
                base.OnMouseMove(vMousePosInControlSpace, baButtons);

                if (this.m_bIsPressed)
                {
                    this.SetValue(ValueFromPoint((int)vMousePosInControlSpace.X + this.Location.X), true);
                    bHandled = true;
                }
            }

            return bHandled;
        }

        public override bool OnMouseUp(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bHandled = false;

            if (this.Enabled && this.Visible)
            {
                base.OnMouseUp(vMousePosInControlSpace, nButton);
                bHandled = this.m_bIsPressed;
            }
            this.m_bIsPressed = false;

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

                bHandled = true;
                if (oKey == Key.Left || oKey == Key.Down)
                    this.SetValue(this.m_nValue - 1, true);
                else if (oKey == Key.Right || oKey == Key.Up)
                    this.SetValue(this.m_nValue + 1, true);
                else if (oKey == Key.Home)
                    this.SetValue(this.m_nMin, true);
                else if (oKey == Key.End)
                    this.SetValue(this.m_nMax, true);
                else
                    bHandled = false;
            }

            return bHandled;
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

        /// <summary>
        /// Call when this control is resized, so that mouse events can be processed correctly.
        /// </summary>
        public override void OnResize()
        {
            this.m_oTrackRect = new Rectangle(this.Location.X, this.Location.Y, (int)this.Size.X, (int)this.Size.Y);
            this.m_oButtonRect = new Rectangle(this.m_oTrackRect.Location, new Size(this.m_oTrackRect.Height, this.m_oTrackRect.Height));
            this.UpdateButtonRectangle();
        }

        /// <summary>
        /// Render the control.
        /// </summary>
        public override void Render()
        {
            ControlState oState = ControlState.Normal;
            float fBlendRate = 0;

            if (!this.Visible)
            {
                oState = ControlState.Hidden;
            }
            else
            {
                if (!this.Enabled)
                    oState = ControlState.Disabled;
                else if (this.m_bIsPressed)
                    oState = ControlState.Pressed;
                else if (this.m_bIsMouseOver)
                    oState = ControlState.MouseOver;
                else if (this.m_oForm.ControlWithFocus == this)
                    oState = ControlState.Focus;
            }

            fBlendRate = (oState == ControlState.Pressed) ? 0.0f : 0.8f;

            this.m_oTrackLayer_TextureState.Blend(oState, this.m_dElapsedTime, fBlendRate);
            this.m_oButtonLayer_TextureState.Blend(oState, this.m_dElapsedTime, fBlendRate);

            // The button is drawn after the track so it sits on top.
            this.m_oForm.RenderTexture2D(DSBaseControl.m_cFORMTEXTUREKEY, this.m_oTrackRect, this.m_oTrackLayer_TextureState.Current.ToArgb(), this.m_oTrackLayer_TextureRect);
            this.m_oForm.RenderTexture2D(DSBaseControl.m_cFORMTEXTUREKEY, this.m_oButtonRect, this.m_oButtonLayer_TextureState.Current.ToArgb(), this.m_oButtonLayer_TextureRect);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The value; setting it clamps it into the range and raises no event.
        /// </summary>
        public int Value
        {
            get
            {
                return this.m_nValue;
            }
            set
            {
                this.SetValue(value, false);
            }
        }

        #endregion
    }
}
