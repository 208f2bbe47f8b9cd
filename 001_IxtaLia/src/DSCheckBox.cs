/*
 * A check box built on the button: a square box texture and a check-mark texture, with the label
 * drawn to their right. OnResize must run before the box has a usable rectangle for drawing and
 * hit-testing. Mouse, Space key and hotkey input toggle m_bBoxIsChecked and raise Click followed
 * by Changed. Setting the state from code through IsChecked raises no event. Serialize and
 * DeSerialize add the checked flag after the data of the base classes.
 */
using System;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using System.Drawing;

namespace IxtaLia
{
    public class DSCheckBox : DSButton
    {
        #region Variables
        public const int m_cBoxLayer = 0;
        public const int m_cCheckLayer = 1;

        protected Rectangle m_oBoxLayer_TextureRect;
        protected Rectangle m_oCheckLayer_TextureRect;

        /// <summary>
        /// Both rectangles are computed only in OnResize. Until then they are empty, so the box and
        /// text draw nowhere and the box adds nothing to hit-testing.
        /// </summary>
        protected Rectangle m_oButtonRect;
        protected Rectangle m_oTextRect;

        /// <summary>
        /// The checked state itself. It is flipped by user input and written directly by IsChecked
        /// and DeSerialize.
        /// </summary>
        protected bool m_bBoxIsChecked;


        #endregion

        #region Events

        public event EventHandler Changed;

        /// <summary>
        /// Returns early when the change comes from code. Only user changes raise Click first and
        /// then Changed.
        /// </summary>
        protected void RaiseChangedEvent(DSCheckBox sender, bool wasTriggeredByUser)
        {
            if (!wasTriggeredByUser)
                return;

            RaiseClickEvent(sender, wasTriggeredByUser);

            if (this.Changed != null)
                this.Changed(sender, EventArgs.Empty);
        }


        #endregion

        #region Colors
        protected BlendColor m_oBoxLayer_TextureState = new BlendColor();
        protected BlendColor m_oBoxLayer_FontColor = new BlendColor();
        protected BlendColor m_oCheckLayer_TextureState = new BlendColor();

        /// <summary>
        /// This field hides the button's centred format with the same name, so the check box label
        /// is drawn left-aligned.
        /// </summary>
        protected DrawTextFormat m_oTextFormat = DrawTextFormat.Left | DrawTextFormat.VerticalCenter;
        #endregion
        public DSCheckBox(DSForms oForms, DSForm oForm) : base(oForms, oForm)
        {
            ColorValue colorValue;
            Color tmpcolor = this.FontColor;
            colorValue = new ColorValue((int)tmpcolor.R, (int)this.FontColor.G, (int)this.FontColor.B, (int)this.FontColor.A);
            this.m_bBoxIsChecked = false;
            
            // The box is semi-transparent at rest, brighter on focus and fully opaque when
            // pressed. Its texture comes from (0,54) in the form texture.
            this.m_oBoxLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            this.m_oBoxLayer_TextureState.States[(int)ControlState.Normal] = new ColorValue(1, 1, 1, .55f);
            this.m_oBoxLayer_TextureState.States[(int)ControlState.Focus] = new ColorValue(1, 1, 1, .8f);
            this.m_oBoxLayer_TextureState.States[(int)ControlState.Pressed] = DSForm.WhiteColorValue;
            this.m_oBoxLayer_TextureRect = new Rectangle(0, 54, 27, 27);

            this.m_oBoxLayer_FontColor.Initialize(colorValue);
            // Disabled text is a translucent light grey instead of BlendColor's default disabled
            // grey.
            this.m_oBoxLayer_FontColor.States[(int)ControlState.Disabled] = new ColorValue(.8f, .8f, .8f, .8f);

            // The check mark uses white in every shown state. Render hides it by forcing the
            // Hidden state when the box is unchecked.
            this.m_oCheckLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            this.m_oCheckLayer_TextureRect = new Rectangle(27, 54, 27, 27);


            this.m_oBoxLayer_FontColor.States[0] = colorValue;
            this.m_oBoxLayer_FontColor.States[(int)ControlState.Focus] = colorValue;
        }

        /// <summary>
        /// Serialize this control to a string, use DeSerialize to set this control to a pre-existing state.
        /// </summary>
        public override String Serialize()
        {
            String sOut = "";

            // Adds the checked flag and a trailing separator to the base record. DeSerialize reads
            // this flag back as the first value after the base fields.
            sOut = base.Serialize() + m_cSEP +
                   this.m_bBoxIsChecked.ToString() + m_cSEP;

            return sOut;
        }

        /// <summary>
        /// DeSerialize this control to a string, use DeSerialize to set this control to a pre-existing state.
        /// </summary>
        public override String DeSerialize(String sRecord)
        {
            String sOut = "";
            String sOmitBase;
            String[] sValues = null;

            // The base call consumes its own fields and returns the rest of the record, so this
            // method reads the next value and passes its own remainder on.
            sOmitBase = base.DeSerialize(sRecord);

            sValues = DSMisc.Split(sOmitBase, m_cSEP);

            // An empty or missing value leaves the current checked state unchanged. Any other
            // value must parse as a boolean.
            if (sValues.Length > 0 && sValues[0].Length > 0)
                this.m_bBoxIsChecked = Convert.ToBoolean(sValues[0]);


            // Joins every value after the flag back together with the separator, so that a
            // subclass can read its fields from the returned string.
            for (int nIndex = 1; nIndex < sValues.Length; ++nIndex)
            {
                sOut += sValues[nIndex];
                if (nIndex < sValues.Length - 1)
                    sOut += m_cSEP;
            }

            return sOut;
        }


        /// <summary>
        /// Check if the point is within control bounds.
        /// </summary>
        public override Boolean ContainsPoint(Point pt)
        {
            Rectangle rcWindow;
            Point tmpPoint = Location;
            Rectangle rcTexture = new Rectangle(tmpPoint.X, this.Location.Y, (int)this.Size.X, (int)this.Size.Y);
            rcWindow = rcTexture;

            // A hit on either the full control rectangle or the box square counts as a hit.
            return (rcWindow.Contains(pt) || this.m_oButtonRect.Contains(pt));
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


            // The rate is chosen after the state, so pressing makes the box jump to its pressed
            // colour at once, while other changes fade at 0.8.
            fBlendRate = (oState == ControlState.Pressed) ? 0.0f : 0.8f;

            #region BOX
            this.m_oBoxLayer_TextureState.Blend(oState, this.m_dElapsedTime, fBlendRate);
            this.m_oBoxLayer_FontColor.Blend(oState, this.m_dElapsedTime, fBlendRate);

            
            this.m_oForm.RenderTexture2D(DSBaseControl.m_cFORMTEXTUREKEY, this.m_oButtonRect, this.m_oBoxLayer_TextureState.Current.ToArgb(), this.m_oBoxLayer_TextureRect);
            this.m_oForm.RenderText(Font, Label, this.m_oTextRect, this.m_oBoxLayer_FontColor, this.m_oTextFormat);
            #endregion

            #region CHECK
            // An unchecked box makes the check layer blend toward Hidden whatever the control's
            // state is. Unchecking fades the mark out, and checking fades it in.
            if (!this.m_bBoxIsChecked)
            {
                oState = ControlState.Hidden;
            }

            this.m_oCheckLayer_TextureState.Blend(oState, this.m_dElapsedTime, fBlendRate);

            this.m_oForm.RenderTexture2D(DSBaseControl.m_cFORMTEXTUREKEY, this.m_oButtonRect, this.m_oCheckLayer_TextureState.Current.ToArgb(), this.m_oCheckLayer_TextureRect);

            #endregion
        }

        /// <summary>
        /// Call when this control is resized, so that mouse events can be processed correctly.
        /// </summary>
        public override void OnResize()
        {
            Rectangle rcWindow;
            Point tmpPoint = Location;
            Rectangle rcTexture = new Rectangle(tmpPoint.X, this.Location.Y, (int)this.Size.X, (int)this.Size.Y);
            rcWindow = rcTexture;

            this.m_oButtonRect = rcWindow;
            // The box is a square as tall as the control. For a 100×20 control it is 20×20, and
            // the text rectangle keeps the full 100-pixel width but starts 25 px (1.25 × 20) to
            // the right.
            this.m_oButtonRect = new Rectangle(rcWindow.Location, new Size(rcWindow.Height, rcWindow.Height));

            this.m_oTextRect = rcWindow;
            this.m_oTextRect.Offset((int)(1.25f * this.m_oButtonRect.Width), 0);
        }

        /// <summary>
        /// Handle key events related to this control
        /// </summary>
        public override bool OnKeyUp(Key oKey, bool[] oState)
        {
            bool bHandled = false;

            if (this.Enabled && this.Visible)
            {
                // Unlike the button, a Space release toggles the box only if a Space press set the
                // flag first. The base method is not called, so the button's Click path does not
                // run a second time.
                if (oKey == Key.Space && this.m_bIsPressed == true)
                {
                    this.m_bIsPressed = false;
                    bHandled = true;
                    this.m_bBoxIsChecked = !this.m_bBoxIsChecked;

                    RaiseChangedEvent(this, true);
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
                // Space-down is reported as handled here, unlike in the button, and the base
                // handler is skipped.
                if (oKey == Key.Space)
                {
                    this.m_bIsPressed = true;
                    bHandled = true;
                }
            }

            return bHandled;
        }

        /// <summary>
        /// Handle mouse events related to this control
        /// </summary>
        public override bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bHandled = false;

            if (this.Enabled && this.Visible)
            {
                // The button's handler also sets the pressed flag, so the assignment below repeats
                // it.
                base.OnMouseDown(vMousePosInControlSpace, nButton);

                this.m_bIsPressed = true;
                bHandled = true;
            }

            return bHandled;
        }

        /// <summary>
        /// Handle mouse events related to this control
        /// </summary>
        public override bool OnMouseUp(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bHandled = false;

            if (this.Enabled && this.Visible)
            {
                // The base mouse-up is not called, so Click comes only from RaiseChangedEvent here
                // and is not raised twice.
                if (this.m_bIsPressed)
                {
                    this.m_bIsPressed = false;

                    this.m_bBoxIsChecked = !this.m_bBoxIsChecked;

                    RaiseChangedEvent(this, true);

                    bHandled = true;
                }
            }

            return bHandled;
        }

        public override void OnHotKey()
        {
            // A hotkey toggles the box whatever its enabled or visible state, and it counts as a
            // user change.
            this.m_bBoxIsChecked = !this.m_bBoxIsChecked;
            RaiseChangedEvent(this, true);
        }

        /// <summary>
        /// Data binding.
        /// </summary>
        public virtual bool IsChecked
        {
            get
            {
                return m_bBoxIsChecked;
            }

            set
            {
                // Passing false makes RaiseChangedEvent return at once, so a change from code
                // raises neither Click nor Changed.
                this.m_bBoxIsChecked = value;
                RaiseChangedEvent(this, false);

            }
        }

        public override Color FontColor
        {
            get
            {
                return base.FontColor;
            }
            set
            {
                // The button's setter runs first and updates its two layer font colours. Here only
                // the box font's index 0 and Focus entries are refreshed.
                base.FontColor = value;
                ColorValue colorValue;
                Color tmpcolor = this.FontColor;
                colorValue = new ColorValue((int)tmpcolor.R, (int)this.FontColor.G, (int)this.FontColor.B, (int)this.FontColor.A);
                this.m_oBoxLayer_FontColor.States[0] = colorValue;
                this.m_oBoxLayer_FontColor.States[(int)ControlState.Focus] = colorValue;
            }
        }
    }
}
