/*
 * Draws a clickable control as two stacked texture layers, each with its own label text. Every
 * frame, Render picks a single state from visibility, enabled, pressed, hover and focus. It eases
 * four BlendColors toward that state and draws the back layer, then the fill layer over it, in the
 * same offset rectangle. Mouse and Space-key handlers set and clear m_bIsPressed, which drives
 * both the Pressed look and the Click event. The FontColor setter keeps the font colour states in
 * step with the label colour inherited from the base class.
 */
using System;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;


namespace IxtaLia
{
    public class DSButton : DSLabel
    {
        #region Variables
        /// <summary>
        /// These layer indices are not read anywhere in this class. Each layer is instead drawn
        /// through its own rectangle and BlendColor fields.
        /// </summary>
        public const int m_cButtonLayer = 0;
        public const int m_cFillLayer = 1;


        /// <summary>
        /// Source rectangles in the shared form texture: the back layer at (0,0) and the fill layer
        /// at (136,0), both 136×54.
        /// </summary>
        protected Rectangle m_oBackLayer_TextureRect;
        protected Rectangle m_oFillLayer_TextureRect;

        /// <summary>
        /// Set on mouse-down or Space-down and cleared on release. While set, Render shows the
        /// Pressed state, and mouse-up uses it to decide whether to raise Click.
        /// </summary>
        protected bool m_bIsPressed;

        #endregion

        #region Events

        public event EventHandler Click;

        /// <summary>
        /// The wasTriggeredByUser flag is ignored here. Subclasses pass their own sender through
        /// this method so that Click is raised from their own code paths.
        /// </summary>
        protected void RaiseClickEvent(DSButton sender, bool wasTriggeredByUser)
        {
            if (this.Click != null)
                this.Click(sender, EventArgs.Empty);
        }


        #endregion

        #region Colors
        protected BlendColor m_oBackLayer_TextureState = new BlendColor();
        protected BlendColor m_oBackLayer_FontColor = new BlendColor();
        protected BlendColor m_oFillLayer_TextureState = new BlendColor();
        protected BlendColor m_oFillLayer_FontColor = new BlendColor();

        protected DrawTextFormat m_oTextFormat = DrawTextFormat.Center | DrawTextFormat.VerticalCenter;
        #endregion

        public DSButton(DSForms oForms, DSForm oForm) : base(oForms, oForm)
        {
            ColorValue colorValue;
            Color tmpcolor = this.FontColor;
            // Converts the inherited System.Drawing font colour into a ColorValue using 0–255
            // integer components, for use as the base font colour of both layers.
            colorValue = new ColorValue((int)tmpcolor.R, (int)this.FontColor.G, (int)this.FontColor.B, (int)this.FontColor.A);

            this.m_oBackLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            // The back layer keeps white RGB and only changes opacity: 0.55 at rest and 0.85 when
            // pressed.
            this.m_oBackLayer_TextureState.States[(int)ControlState.Normal] = new ColorValue(1,1,1, .55f);
            this.m_oBackLayer_TextureState.States[(int)ControlState.Pressed] = new ColorValue(1, 1, 1, .85f);
            this.m_oBackLayer_TextureRect = new Rectangle(0, 0, 136, 54);

            this.m_oBackLayer_FontColor.Initialize(colorValue);
            this.m_oBackLayer_FontColor.States[(int)ControlState.MouseOver] = DSForm.BlackColorValue;

            // The fill layer is transparent by default. It shows as a white highlight on hover, a
            // dark tint when pressed and a faint glow on focus.
            this.m_oFillLayer_TextureState.Initialize(DSForm.TransparentWhite);
            this.m_oFillLayer_TextureState.States[(int)ControlState.MouseOver] = new ColorValue(1, 1, 1, .6f);
            this.m_oFillLayer_TextureState.States[(int)ControlState.Pressed] = new ColorValue(0, 0, 0, .25f);
            this.m_oFillLayer_TextureState.States[(int)ControlState.Focus] = new ColorValue(1, 1, 1, .05f);
            this.m_oFillLayer_TextureRect = new Rectangle(136, 0, 136, 54);

            this.m_oFillLayer_FontColor.Initialize(colorValue);
            this.m_oFillLayer_FontColor.States[(int)ControlState.MouseOver] = DSForm.BlackColorValue;

            // Index 0, Focus and Pressed all use the label colour, so only hover turns the text
            // black. The FontColor setter rewrites these same three entries.
            this.m_oBackLayer_FontColor.States[0] = colorValue;
            this.m_oFillLayer_FontColor.States[0] = colorValue;
            this.m_oBackLayer_FontColor.States[(int)ControlState.Focus] = colorValue;
            this.m_oFillLayer_FontColor.States[(int)ControlState.Focus] = colorValue;
            this.m_oBackLayer_FontColor.States[(int)ControlState.Pressed] = colorValue;
            this.m_oFillLayer_FontColor.States[(int)ControlState.Pressed] = colorValue;

        }

        /// <summary>
        /// Handle mouse events related to this control
        /// </summary>
        public override bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bHandled = false;

            if (this.Enabled && this.Visible)
            {
                base.OnMouseDown(vMousePosInControlSpace, nButton);

                // Pressed is only set while the control is enabled and visible. A later mouse-up
                // raises Click only if this flag is still set.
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
                base.OnMouseUp(vMousePosInControlSpace, nButton);

                // Check for clicks
                if (this.m_bIsPressed)
                {
                    // The flag is cleared before Click is raised, so a handler that reads or
                    // changes the press state sees it already released.
                    this.m_bIsPressed = false;

                    bHandled = true;

                    RaiseClickEvent(this, true);
                }
            }

            return bHandled;
        }

        /// <summary>
        /// Handle key events related to this control
        /// </summary>
        public override bool OnKeyUp(Key oKey, bool[] oState)
        {
            bool bHandled = false;

            if (this.Enabled && this.Visible)
            {
                base.OnKeyUp(oKey, oState);

                // Releasing Space raises Click even if no matching key-down set the pressed flag.
                if (oKey == Key.Space)
                {
                    this.m_bIsPressed = false;
                    bHandled = true;
                    RaiseClickEvent(this, true);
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

                if (oKey == Key.Space)
                {
                    // This return value stays false, so the Space key-down is not reported as
                    // handled.
                    this.m_bIsPressed = true;
                }
            }

            return bHandled;
        }

        /// <summary>
        /// Render this control.
        /// </summary>
        public override void Render()
        {
            int nOffsetX = 0;
            int nOffsetY = 0;

            // Set color Index
            ControlState oState = ControlState.Normal;

            // Priority order: Hidden, then Disabled, then Pressed, then MouseOver, then Focus,
            // otherwise Normal. Only the first matching state is used.
            if (!this.Visible)
            {
                oState = ControlState.Hidden;
            }
            else
            {
                if (!this.Enabled)
                    oState = ControlState.Disabled;
                else if (this.m_bIsPressed)
                {
                    oState = ControlState.Pressed;

                    // Pressed moves the drawing 1 px right and 2 px down, while hover moves it 1
                    // px left and 2 px up. This gives a press-in and lift-out effect.
                    nOffsetX = (Int32)(1);
                    nOffsetY = (Int32)(2);
                }
                else if (this.m_bIsMouseOver)
                {
                    oState = ControlState.MouseOver;

                    nOffsetX = -1;
                    nOffsetY = -2;
                }
                else if (this.m_oForm.ControlWithFocus == this)
                {
                    oState = ControlState.Focus;
                }
            }

            // Background fill layer
            float fBlendRate = (oState == ControlState.Pressed) ?
                                0.0f : 0.8f;

            // With the blend rate chosen above, Pressed uses 0 so the colours jump at once, and
            // other states use 0.8, which closes 20% of the gap for every 1/30 s. The drawn
            // rectangle is the control's bounds shifted by the state offset.
            Rectangle rcWindow;
            Point tmpPoint = Location;
            Rectangle rcTexture = new Rectangle(tmpPoint.X, this.Location.Y, (int)this.Size.X, (int)this.Size.Y);
            rcWindow = rcTexture;
            rcWindow.Offset(nOffsetX, nOffsetY);

            // Blend current color
            this.m_oBackLayer_TextureState.Blend(oState, this.m_dElapsedTime, fBlendRate);
            this.m_oBackLayer_FontColor.Blend(oState, this.m_dElapsedTime, fBlendRate);

            // The back layer is drawn first and the fill layer is drawn over it in the same
            // rectangle. Each layer draws its text with its own font BlendColor.
            this.m_oForm.RenderTexture2D(DSBaseControl.m_cFORMTEXTUREKEY, rcWindow, this.m_oBackLayer_TextureState.Current.ToArgb(), this.m_oBackLayer_TextureRect);
            this.m_oForm.RenderText(Font, Label, rcWindow, this.m_oBackLayer_FontColor, this.m_oTextFormat);

            this.m_oFillLayer_TextureState.Blend(oState, this.m_dElapsedTime, fBlendRate);
            this.m_oFillLayer_FontColor.Blend(oState, this.m_dElapsedTime, fBlendRate);

            this.m_oForm.RenderTexture2D(DSBaseControl.m_cFORMTEXTUREKEY, rcWindow, this.m_oFillLayer_TextureState.Current.ToArgb(), this.m_oFillLayer_TextureRect);
            this.m_oForm.RenderText(Font, Label, rcWindow, this.m_oFillLayer_FontColor, this.m_oTextFormat);


        }

        public override bool CanHaveFocus
        {
            get
            {
                // A hidden or disabled button can never take focus.
                return (this.Visible && this.Enabled);
            }
        }

        public override void OnHotKey()
        {
            // A hotkey raises Click directly and skips the enabled, visible and pressed checks.
            RaiseClickEvent(this, true);
        }

        public override Color FontColor
        {
            get
            {
                return base.FontColor;
            }
            set
            {
                // The base setter runs first, so the getter used below already returns the new
                // colour.
                base.FontColor = value;
                ColorValue colorValue;
                Color tmpcolor = this.FontColor;
                colorValue = new ColorValue((int)tmpcolor.R, (int)this.FontColor.G, (int)this.FontColor.B, (int)this.FontColor.A);
                this.m_oBackLayer_FontColor.States[0] = colorValue;
                this.m_oFillLayer_FontColor.States[0] = colorValue;
                this.m_oBackLayer_FontColor.States[(int)ControlState.Focus] = colorValue;
                this.m_oFillLayer_FontColor.States[(int)ControlState.Focus] = colorValue;
                this.m_oBackLayer_FontColor.States[(int)ControlState.Pressed] = colorValue;
                this.m_oFillLayer_FontColor.States[(int)ControlState.Pressed] = colorValue;
            }
        }
    }
}
