/*
 * Two scroll bar controls, one vertical and one horizontal, map a logical range onto pixel
 * rectangles and draw them as textured layers on the owning form. The range is a start, an end, a
 * page size and a position, and the rectangles are two arrow buttons, a track and a thumb.
 * OnResize lays out the buttons and track from the control's location and size, then
 * UpdateThumbRectangle sizes and places the thumb from the range, while Cap keeps the position
 * between start and end minus page size. Mouse-down changes the position or starts a thumb drag,
 * mouse-move turns the dragged thumb's pixel offset back into a position, and mouse-up ends the
 * drag and re-snaps the thumb. Serialize and DeSerialize add and strip seven fields after the base
 * control's record.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxtaLia
{
    #region DSVertScrollBar
    /// <summary>
    /// Summary description for ScrollBar.
    /// </summary>
    public class DSVertScrollBar : DSBaseControl
    {
        /// <summary>
        /// Indices naming the four drawn layers, in the order Render draws them.
        /// </summary>
        public const int m_cTrackLayer = (int)0;
        public const int m_cUpButtonLayer = (int)1;
        public const int m_cDownButtonLayer = (int)2;
        public const int m_cThumbLayer = (int)3;

        /// <summary>
        /// Lower bound in pixels on the thumb's length, so a tiny page over a huge range still
        /// leaves a grabbable thumb.
        /// </summary>
        protected const int m_cMinimumThumbSize = (int)8;
        
        /// <summary>
        /// Source regions within the shared form texture, passed as the last argument of each
        /// RenderTexture2D call in Render.
        /// </summary>
        protected System.Drawing.Rectangle m_oTrackLayer_TextureRect;
        protected System.Drawing.Rectangle m_oUpArrowLayer_TextureRect;
        protected System.Drawing.Rectangle m_oDownArrowLayer_TextureRect;
        protected System.Drawing.Rectangle m_oThumbLayer_TextureRect;

        /// <summary>
        /// Per-layer colour state; Render blends each one toward the colour for the current
        /// ControlState on every frame.
        /// </summary>
        protected BlendColor m_oTrackLayer_TextureState = new BlendColor();
        protected BlendColor m_oUpArrowLayer_TextureState = new BlendColor();
        protected BlendColor m_oDownArrowLayer_TextureState = new BlendColor();
        protected BlendColor m_oThumbLayer_TextureState = new BlendColor();

        /// <summary>
        /// Step sizes for arrow-button clicks and track clicks in OnMouseDown, in logical units
        /// rather than pixels.
        /// </summary>
        int m_nSmallChange = (int)1;
        int m_nLargeChange = (int)10;
        /// <summary>
        /// False when the whole range fits in one page; UpdateThumbRectangle sets it, and Render
        /// then draws every layer in the Disabled state.
        /// </summary>
        protected bool m_bShowingThumb = true;


        /// <summary>
        /// Layout rectangles in form coordinates, because OnResize builds them from Location; mouse
        /// handlers add Location to the control-space mouse position before testing them.
        /// </summary>
        protected System.Drawing.Rectangle m_oUpButtonRect = System.Drawing.Rectangle.Empty;
        protected System.Drawing.Rectangle m_oDownButtonRect = System.Drawing.Rectangle.Empty;
        protected System.Drawing.Rectangle m_oTrackRect = System.Drawing.Rectangle.Empty;
        protected System.Drawing.Rectangle m_oThumbRect = System.Drawing.Rectangle.Empty;

        /// <summary>
        /// Logical scroll state: m_nPosition is the first visible unit, and Cap keeps it within
        /// m_nStart to m_nEnd - m_nPageSize, or at m_nStart when the range is no larger than a
        /// page.
        /// </summary>
        protected int m_nPosition = (int)0;
        protected int m_nPageSize = (int)1;
        protected int m_nStart = (int)0;
        protected int m_nEnd = (int)1;
        /// <summary>
        /// Distance from the thumb's top to the point where the drag began, so the thumb keeps the
        /// same grab point while following the mouse.
        /// </summary>
        int m_nThumbOffsetY;


        /// <summary>
        /// Set by a mouse-down on the thumb and cleared by OnMouseUp; OnMouseMove only moves the
        /// thumb while it is set.
        /// </summary>
        private bool m_bIsDragging = false;

  
        public DSVertScrollBar(DSForms oForms, DSForm oForm)
            : base(oForms, oForm)
        {
            m_oForms = oForms;
            m_oForm = oForm;

            m_oTrackLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oTrackLayer_TextureRect = new System.Drawing.Rectangle(243, 144, 22, 11);

            // The arrow buttons dim to a 0.8 grey when hovered, while the track and thumb stay
            // white in every state.
            m_oUpArrowLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oUpArrowLayer_TextureState.States[(int)ControlState.MouseOver] = new ColorValue(0.8F, 0.8F, 0.8F, 1.0F);
            m_oUpArrowLayer_TextureRect = new System.Drawing.Rectangle(243, 124, 22, 20);

            m_oDownArrowLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oDownArrowLayer_TextureState.States[(int)ControlState.MouseOver] = new ColorValue(0.8F, 0.8F, 0.8F, 1.0F);
            m_oDownArrowLayer_TextureRect = new System.Drawing.Rectangle(243, 155, 22, 21);

            m_oThumbLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oThumbLayer_TextureRect = new System.Drawing.Rectangle(266, 123, 20, 44);



        }

        /// <summary>
        /// Appends, after the base record, the thumb flag, position, page size, start, end, small
        /// change and large change, each preceded by m_cSEP; DeSerialize reads them back in exactly
        /// this order.
        /// </summary>
        public override string Serialize()
        {

            string oData = "";

            oData = base.Serialize() +
                    m_cSEP + m_bShowingThumb + 
                    m_cSEP + m_nPosition +
                    m_cSEP + m_nPageSize +
                    m_cSEP + m_nStart +
                    m_cSEP + m_nEnd +
                    m_cSEP + m_nSmallChange +
                    m_cSEP + m_nLargeChange;
                    

            return oData;

        }

        /// <summary>
        /// The base call consumes its own fields and returns the rest of the record, from which
        /// this reads the seven fields written by Serialize. Any remaining fields are rejoined with
        /// m_cSEP and returned, so a derived class can continue parsing. For example, fields
        /// "True,3,10,0,50,1,10,X,Y" leave position 3, page 10, range 0 to 50 and return "X,Y" when
        /// the separator is a comma.
        /// </summary>
        public override string DeSerialize(string sRecord)
        {

            string oRecord = "";
            string oData = "";

            string[] saFields = null;
            int nIndex = 5;

            oData = base.DeSerialize(sRecord);


            saFields = DSMisc.Split(oData, m_cSEP);

            m_bShowingThumb = Convert.ToBoolean(saFields[0]);
            m_nPosition = Convert.ToInt32(saFields[1]);
            m_nPageSize = Convert.ToInt32(saFields[2]);
            m_nStart = Convert.ToInt32(saFields[3]);
            m_nEnd = Convert.ToInt32(saFields[4]);
            m_nSmallChange = Convert.ToInt32(saFields[5]);
            m_nLargeChange = Convert.ToInt32(saFields[6]);
            
            // Rejoins the fields after the seventh; the separator goes between fields but not
            // after the last one, so the returned record has no trailing separator.
            nIndex = 7;
            while (nIndex < saFields.Length)
            {

                oRecord += saFields[nIndex];

                if (nIndex < (saFields.Length - 1))
                {
                    oRecord += m_cSEP;
                }

                nIndex++;
            }


            return oRecord;
        }





        /// <summary>
        /// Chooses one state in priority order: Hidden, then Disabled (also when there is nothing
        /// to scroll), then MouseOver, then Focus, otherwise Normal.
        /// </summary>
        public override void Render()
        {

            ControlState oState = ControlState.Normal;

            if (!Visible)
            {
                oState = ControlState.Hidden;
            }
            else if (!Enabled || !m_bShowingThumb)
            {
                oState = ControlState.Disabled;
            }
            else if (m_bIsMouseOver)
            {
                oState = ControlState.MouseOver;
            }
            else if (m_oForm.ControlWithFocus == this)
            {
                oState = ControlState.Focus;
            }





            // The layers below are still blended and drawn while hidden, with Hidden as the blend
            // target; only the base rendering is skipped.
            if (Visible)
            {
                base.Render();
            }

            // Blend current color
            float oOpacity;

            // Opacity 0 is passed for the Pressed state and 0.8 for every other state.
            if (oState == ControlState.Pressed)
            {
              oOpacity = 0.0f;
            }
            else
            {
              oOpacity = 0.8f;
            }


            // Each layer is blended for the frame's elapsed time and then drawn with its current
            // colour into its layout rectangle; the thumb is drawn last.
            m_oTrackLayer_TextureState.Blend(oState, m_dElapsedTime, oOpacity);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, this.m_oTrackRect, m_oTrackLayer_TextureState.Current.ToArgb(), m_oTrackLayer_TextureRect);

            m_oUpArrowLayer_TextureState.Blend(oState, m_dElapsedTime, oOpacity);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, this.m_oUpButtonRect, m_oUpArrowLayer_TextureState.Current.ToArgb(), m_oUpArrowLayer_TextureRect);

            m_oDownArrowLayer_TextureState.Blend(oState, m_dElapsedTime, oOpacity);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, this.m_oDownButtonRect, m_oDownArrowLayer_TextureState.Current.ToArgb(), m_oDownArrowLayer_TextureRect);

            m_oThumbLayer_TextureState.Blend(oState, m_dElapsedTime, oOpacity);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, this.m_oThumbRect, m_oThumbLayer_TextureState.Current.ToArgb(), m_oThumbLayer_TextureRect);


        }

        /// <summary>
        /// Buttons are squares whose side is the control's width, pinned to the top and bottom, and
        /// the track fills the gap. For a 20x200 control at (0,0), up is (0,0,20,20), down is
        /// (0,180,20,20) and the track is (0,20,20,160).
        /// </summary>
        public override void OnResize()
        {
            System.Drawing.Rectangle oClient;

            oClient = new Rectangle(Location.X, Location.Y, (int)Size.X, (int)Size.Y);

            m_oUpButtonRect = new System.Drawing.Rectangle(oClient.Location, new Size(oClient.Width, oClient.Width));
            m_oDownButtonRect = new System.Drawing.Rectangle(oClient.Left, oClient.Bottom - oClient.Width, oClient.Width, oClient.Width);
            m_oTrackRect = new System.Drawing.Rectangle(m_oUpButtonRect.Left,
                                                        m_oUpButtonRect.Bottom,
                                                        m_oUpButtonRect.Width,
                                                        m_oDownButtonRect.Top - m_oUpButtonRect.Bottom);
            // The thumb starts as a copy of the up button so that its left edge and width match
            // the bar; UpdateThumbRectangle then replaces only its Y and height.
            m_oThumbRect = m_oUpButtonRect;

            this.UpdateThumbRectangle();

        }

        /// <summary>
        /// Makes sure given value lies within max/min range.
        /// </summary>
        protected void Cap()
        {
            // The first test also covers a range no larger than one page, where the only valid
            // position is m_nStart. Example with start 0, end 50 and page 10: position 45 becomes
            // 40, and position -3 becomes 0.
            if (m_nPosition < m_nStart ||
                m_nEnd - m_nStart <= m_nPageSize)
            {
                m_nPosition = m_nStart;
            }
            else if (m_nPosition + m_nPageSize > m_nEnd)
            {
                m_nPosition = m_nEnd - m_nPageSize;
            }
        }


        /// <summary>
        /// Updates the thumbrectangle and if visible 
        /// </summary>
        protected void UpdateThumbRectangle()
        {
            // The thumb's length is proportional to page over range, and its offset is
            // proportional to how far the position sits within 0 to nMaxPosition. With a 100-pixel
            // track, range 0 to 50 and page 10, the thumb is 20 pixels long, nMaxPosition is 40,
            // and position 20 puts it 20*80/40 = 40 pixels below the track top.
            if (m_nEnd - m_nStart > m_nPageSize)
            {
                // Integer division can yield 0 for a small page over a large range, such as
                // 100*1/1000, so the result is raised to m_cMinimumThumbSize.
                int nThumbHeight = Math.Max(m_oTrackRect.Height * m_nPageSize / (m_nEnd - m_nStart), m_cMinimumThumbSize);
                int nMaxPosition = m_nEnd - m_nStart - m_nPageSize;
                m_oThumbRect.Location = new Point(m_oThumbRect.Left,
                                                  m_oTrackRect.Top + (m_nPosition - m_nStart) * (m_oTrackRect.Height - nThumbHeight) / nMaxPosition);
                m_oThumbRect.Size = new Size(m_oThumbRect.Width, nThumbHeight);
                m_bShowingThumb = true;
            }
            else
            {
                // No content to scroll
                m_oThumbRect.Height = 0;
                m_bShowingThumb = false;
            }

        }


        /// <summary>
        /// Adds delta, clamps it through Cap and re-places the thumb; a negative delta scrolls
        /// toward m_nStart.
        /// </summary>
        public void Scroll(int delta)
        {
            m_nPosition += delta;
            Cap();
            UpdateThumbRectangle();
        }

        /// <summary>
        /// Scrolls the scroll bar to show the specified item.
        /// </summary>
        /// <param name="index"></param>
        public void ShowItem(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index >= m_nEnd)
            {
                index = m_nEnd - 1;
            }
            if (m_nPosition > index)
            {
                m_nPosition = index;
            }
            else if (m_nPosition + m_nPageSize <= index)
            {
                m_nPosition = index - m_nPageSize + 1;
            }

            UpdateThumbRectangle();
        }

        /// <summary>
        /// Sets the track range...
        /// </summary>
        public void SetTrackRange(int startRange, int endRange)
        {
            // Cap runs after both bounds are stored, so a position that the new range leaves out
            // is pulled back in before the thumb is rebuilt.
            m_nStart = startRange;
            m_nEnd = endRange;
            Cap();
            UpdateThumbRectangle();
        }

        
        /// <summary>
        /// Process mouse down notifications. Returns true if this 
        /// control is enabled and visible.
        /// </summary>
        /// <param name="vMousePosInControlSpace">X,Y pos of mouse down in Control space</param>
        public override bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bRetVal = false;


            if (Enabled && Visible)
            {
                base.OnMouseDown(vMousePosInControlSpace, nButton);

                if (this.m_oUpButtonRect.Contains((int)(vMousePosInControlSpace.X + this.Location.X), 
                                                  (int)(vMousePosInControlSpace.Y + this.Location.Y)))
                {
                    // Stepping up is clamped only against m_nStart, which is enough because the
                    // position can only decrease.
                    this.m_nPosition -= this.m_nSmallChange;
                    this.m_nPosition = DSMisc.Max(this.m_nStart, this.m_nPosition);
                    this.UpdateThumbRectangle();
                }
                else if (this.m_oDownButtonRect.Contains((int)(vMousePosInControlSpace.X + this.Location.X), 
                                                         (int)(vMousePosInControlSpace.Y + this.Location.Y)))
                {
                    this.m_nPosition += this.m_nSmallChange;
                    // Stepping down is clamped to end minus page. Cap then handles the case where
                    // the range is smaller than a page, in which end minus page falls below start.
                    this.m_nPosition = DSMisc.Min(this.m_nEnd - this.m_nPageSize, this.m_nPosition);
                    this.Cap();
                    this.UpdateThumbRectangle();
                }
                else if (this.m_oThumbRect.Contains((int)(vMousePosInControlSpace.X + this.Location.X), 
                                                    (int)(vMousePosInControlSpace.Y + this.Location.Y)))
                {
                    this.m_bIsDragging = true;
                    // Starts a drag and records the grab offset that OnMouseMove uses to keep the
                    // thumb under the same point of the cursor.
                    this.m_nThumbOffsetY = (int)vMousePosInControlSpace.Y - this.m_oThumbRect.Top;
                }
                else if (this.m_oThumbRect.Left <= vMousePosInControlSpace.X &&
                         this.m_oThumbRect.Right > vMousePosInControlSpace.X)
                {
                    // Within the thumb's horizontal span, a click above the thumb pages back and a
                    // click below it pages forward. Each step is PageSize - 1, so one unit stays
                    // visible across the jump: a page of 10 moves 9.
                    if (this.m_oThumbRect.Top > vMousePosInControlSpace.Y && 
                        this.m_oTrackRect.Top <= vMousePosInControlSpace.Y)
                    {
                        this.Scroll(-(this.m_nPageSize - 1));
                    }
                    else if (this.m_oThumbRect.Bottom <= vMousePosInControlSpace.Y && 
                             this.m_oTrackRect.Bottom > vMousePosInControlSpace.Y)
                    {
                        this.Scroll(this.m_nPageSize - 1);
                    }
                }
                else if (this.m_oTrackRect.Contains((int)(vMousePosInControlSpace.X + this.Location.X), 
                                                    (int)(vMousePosInControlSpace.Y + this.Location.Y)))
                {
                    // A track click moves by LargeChange toward the click. The thumb rectangle is
                    // not rebuilt here; OnMouseUp recomputes it from the new position.
                    if ((int)(vMousePosInControlSpace.Y + this.Location.Y) < this.m_oThumbRect.Y)
                    {
                        this.m_nPosition -= this.m_nLargeChange;
                        this.m_nPosition = DSMisc.Max(this.m_nStart, this.m_nPosition);
                    }
                    else
                    {
                        this.m_nPosition += this.m_nLargeChange;
                        this.m_nPosition = DSMisc.Min(this.m_nEnd - this.m_nPageSize, this.m_nPosition);
                        this.Cap();
                    }

                }
                bRetVal = true;
            }


            return bRetVal;
        }



        /// <summary>
        /// Process mouse up notifications. Returns true if this 
        /// control is enabled and visible.
        /// </summary>
        /// <param name="vMousePosInControlSpace">X,Y position of mouse up in Control space</param>
        public override bool OnMouseUp(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bRetVal = false;


            if (Enabled && Visible)
            {
                base.OnMouseUp(vMousePosInControlSpace, nButton);

                // Ending the drag here lets UpdateThumbRectangle snap the thumb from its pixel
                // position during the drag to the exact place for the integer position.
                m_bIsDragging = false;
                bRetVal = true;

                this.UpdateThumbRectangle();
            }




            return bRetVal;

        }

        /// <summary>
        /// Process mouse moved notifications. Returns true if the 
        /// thumb is being dragged.
        /// </summary>
        /// <param name="vMousePosInControlSpace">X,Y position of mouse move in Control space</param>
        public override bool OnMouseMove(Vector2 vMousePosInControlSpace, bool[] baButtons)
        {
            bool bRetVal = false;



            if (Enabled && Visible)
            {
                int nBottom;
                int nThumbOffset;

                base.OnMouseMove(vMousePosInControlSpace, baButtons);

                // The new top is the mouse Y minus the grab offset, and nBottom shifts the old
                // bottom by the same amount, so the thumb keeps its height and only moves.
                if (this.m_bIsDragging)
                {
                    nBottom = this.m_oThumbRect.Bottom + ((int)vMousePosInControlSpace.Y - this.m_nThumbOffsetY - this.m_oThumbRect.Top);
                    nThumbOffset = (int)vMousePosInControlSpace.Y - this.m_nThumbOffsetY;
                    this.m_oThumbRect = new Rectangle(this.m_oThumbRect.Left, nThumbOffset, this.m_oThumbRect.Width, nBottom - nThumbOffset);

                    // Slides the thumb back inside the track if it was dragged past either end,
                    // keeping its height.
                    if (this.m_oThumbRect.Top < this.m_oTrackRect.Top)
                    {
                        this.m_oThumbRect.Offset(0, this.m_oTrackRect.Top - this.m_oThumbRect.Top);
                    }
                    else if (this.m_oThumbRect.Bottom > this.m_oTrackRect.Bottom)
                    {
                        this.m_oThumbRect.Offset(0, this.m_oTrackRect.Bottom - this.m_oThumbRect.Bottom);
                    }

                    int nMaxPosition = this.m_nEnd - this.m_nStart - this.m_nPageSize;
                    int nThumbableHeight = this.m_oTrackRect.Height - this.m_oThumbRect.Height;
                    // Converts the thumb's pixel offset to a position, adding half a position step
                    // in pixels so the result rounds to the nearest unit instead of down. With an
                    // 80-pixel travel and nMaxPosition 40 the step is 1 pixel: offset 31 gives
                    // (31+1)*40/80 = 16, whereas plain truncation would give 15.
                    this.m_nPosition = this.m_nStart + (this.m_oThumbRect.Top - this.m_oTrackRect.Top + nThumbableHeight / (nMaxPosition * 2)) * nMaxPosition / nThumbableHeight;
                    bRetVal = true;
                }
            }


            return bRetVal;

        }




        /// <summary>
        /// Read-only here; the range changes only through SetTrackRange, which also re-caps the
        /// position.
        /// </summary>
        public int StartRange
        {
            get
            {
                return m_nStart;
            }            
        }

        public int EndRange
        {
            get
            {
                return m_nEnd;
            }
        }


        /// <summary>
        /// Setting the position caps it into range and moves the thumb, so callers can assign any
        /// value.
        /// </summary>
        public int TrackPosition
        {
            get { return this.m_nPosition; }
            set 
            { 
                this.m_nPosition = value; 
                this.Cap(); 
                this.UpdateThumbRectangle(); 
            }
        }

        /// <summary>
        /// Changing the page size alters both the valid position range and the thumb length, so it
        /// re-caps and then rebuilds the thumb.
        /// </summary>
        public int PageSize
        {
            get { return this.m_nPageSize; }
            set 
            { 
                this.m_nPageSize = value; 
                this.Cap(); 
                this.UpdateThumbRectangle(); 
            }
        }


        /// <summary>
        /// The scroll was an up delta in form points (not pixels).
        /// </summary>
        public int SmallChange
        {
            // Not validated; OnMouseDown adds or subtracts it and then clamps the result.
            get { return m_nSmallChange; }
            set { m_nSmallChange = value; }
        }

        /// <summary>
        /// The scroll was an up delta in form points (not pixels).
        /// </summary>
        public int LargeChange
        {
            get { return m_nLargeChange; }
            set { m_nLargeChange = value; }
        }


    }
    #endregion

    #region DSHorzScrollBar
    /// <summary>
    /// Summary description for ScrollBar.
    /// </summary>
    public class DSHorzScrollBar : DSBaseControl
    {
        /// <summary>
        /// Layer indices as in the vertical bar; here the up and down layers are the left and right
        /// arrows.
        /// </summary>
        public const int m_cTrackLayer = (int)0;
        public const int m_cUpButtonLayer = (int)1;
        public const int m_cDownButtonLayer = (int)2;
        public const int m_cThumbLayer = (int)3;

        /// <summary>
        /// Lower bound in pixels on the thumb's width.
        /// </summary>
        protected const int m_cMinimumThumbSize = (int)8;

        /// <summary>
        /// Source regions in the shared form texture for the horizontal layers, drawn by Render.
        /// </summary>
        protected System.Drawing.Rectangle m_oTrackLayer_TextureRect;
        protected System.Drawing.Rectangle m_oLeftArrowLayer_TextureRect;
        protected System.Drawing.Rectangle m_oRightArrowLayer_TextureRect;
        protected System.Drawing.Rectangle m_oThumbLayer_TextureRect;

        /// <summary>
        /// Per-layer colour states; the left and right arrows dim when hovered.
        /// </summary>
        protected BlendColor m_oTrackLayer_TextureState = new BlendColor();
        protected BlendColor m_oLeftArrowLayer_TextureState = new BlendColor();
        protected BlendColor m_oRightArrowLayer_TextureState = new BlendColor();
        protected BlendColor m_oThumbLayer_TextureState = new BlendColor();

        /// <summary>
        /// Logical step sizes for arrow clicks and track clicks.
        /// </summary>
        int m_nSmallChange = (int)1;
        int m_nLargeChange = (int)10;
        /// <summary>
        /// False when the range fits in one page, which makes Render use the Disabled state.
        /// </summary>
        protected bool m_bShowingThumb = true;


        /// <summary>
        /// Layout rectangles in form coordinates, built by OnResize from Location and Size.
        /// </summary>
        protected System.Drawing.Rectangle m_oLeftButtonRect = System.Drawing.Rectangle.Empty;
        protected System.Drawing.Rectangle m_oRightButtonRect = System.Drawing.Rectangle.Empty;
        protected System.Drawing.Rectangle m_oTrackRect = System.Drawing.Rectangle.Empty;
        protected System.Drawing.Rectangle m_oThumbRect = System.Drawing.Rectangle.Empty;

        /// <summary>
        /// Logical range and position; Cap keeps the position between m_nStart and m_nEnd -
        /// m_nPageSize.
        /// </summary>
        protected int m_nPosition = (int)0;
        protected int m_nPageSize = (int)1;
        protected int m_nStart = (int)0;
        protected int m_nEnd = (int)1;
        /// <summary>
        /// Horizontal distance from the thumb's left edge to the drag's grab point.
        /// </summary>
        int m_nThumbOffsetX;


        /// <summary>
        /// True from a mouse-down on the thumb until OnMouseUp.
        /// </summary>
        private bool m_bIsDragging = false;


        public DSHorzScrollBar(DSForms oForms, DSForm oForm)
            : base(oForms, oForm)
        {


            m_oTrackLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oTrackLayer_TextureRect = new System.Drawing.Rectangle(263, 178, 11, 22);

            m_oLeftArrowLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oLeftArrowLayer_TextureState.States[(int)ControlState.MouseOver] = new ColorValue(0.8F, 0.8F, 0.8F, 1.0F);
            m_oLeftArrowLayer_TextureRect = new System.Drawing.Rectangle(243, 178, 21, 22);

            m_oRightArrowLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oRightArrowLayer_TextureState.States[(int)ControlState.MouseOver] = new ColorValue(0.8F, 0.8F, 0.8F, 1.0F);
            m_oRightArrowLayer_TextureRect = new System.Drawing.Rectangle(275, 178, 21, 22);

            m_oThumbLayer_TextureState.Initialize(DSForm.WhiteColorValue);
            m_oThumbLayer_TextureRect = new System.Drawing.Rectangle(246, 210, 44, 20);



        }


        /// <summary>
        /// Writes the same seven fields in the same order as the vertical bar, after the base
        /// record.
        /// </summary>
        public override string Serialize()
        {

            string oData = "";

            oData = base.Serialize() +
                    m_cSEP + m_bShowingThumb +
                    m_cSEP + m_nPosition +
                    m_cSEP + m_nPageSize +
                    m_cSEP + m_nStart +
                    m_cSEP + m_nEnd +
                    m_cSEP + m_nSmallChange +
                    m_cSEP + m_nLargeChange;


            return oData;

        }

        /// <summary>
        /// Reads the first five fields unconditionally after the base record has been consumed,
        /// then any fields from nIndex onward are rejoined with m_cSEP and returned for a derived
        /// class to parse.
        /// </summary>
        public override string DeSerialize(string sRecord)
        {

            string oRecord = "";
            string oData = "";

            string[] saFields = null;
            int nIndex = 5;

            oData = base.DeSerialize(sRecord);


            saFields = DSMisc.Split(oData, m_cSEP);

            m_bShowingThumb = Convert.ToBoolean(saFields[0]);
            m_nPosition = Convert.ToInt32(saFields[1]);
            m_nPageSize = Convert.ToInt32(saFields[2]);
            m_nStart = Convert.ToInt32(saFields[3]);
            m_nEnd = Convert.ToInt32(saFields[4]);

            // The small and large change values are read only when there are more than 6 fields.
            // Otherwise they keep their defaults, and the fields from index 5 onward are passed
            // back to the caller.
            if (saFields.Length > 6)
            {
                m_nSmallChange = Convert.ToInt32(saFields[5]);
                m_nLargeChange = Convert.ToInt32(saFields[6]);

                nIndex = 7;
            }

            while (nIndex < saFields.Length)
            {

                oRecord += saFields[nIndex];

                if (nIndex < (saFields.Length - 1))
                {
                    oRecord += m_cSEP;
                }

                nIndex++;
            }


            return oRecord;
        }

        /// <summary>
        /// Uses the same state priority as the vertical bar: Hidden, Disabled (including when there
        /// is no thumb), MouseOver, Focus, then Normal.
        /// </summary>
        public override void Render()
        {

            ControlState oState = ControlState.Normal;

            if (!Visible)
            {
                oState = ControlState.Hidden;
            }
            else if (!Enabled || !m_bShowingThumb)
            {
                oState = ControlState.Disabled;
            }
            else if (m_bIsMouseOver)
            {
                oState = ControlState.MouseOver;
            }
            else if (m_oForm.ControlWithFocus == this)
            {
                oState = ControlState.Focus;
            }





            if (Visible)
            {
                base.Render();
            }

            // Blend current color
            float oOpacity;

            if (oState == ControlState.Pressed)
            {
                oOpacity = 0.0f;
            }
            else
            {
                oOpacity = 0.8f;
            }


            // Draws the track, left arrow, right arrow and thumb in that order, each with its
            // blended colour.
            m_oTrackLayer_TextureState.Blend(oState, m_dElapsedTime, oOpacity);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, this.m_oTrackRect, m_oTrackLayer_TextureState.Current.ToArgb(), m_oTrackLayer_TextureRect);

            m_oLeftArrowLayer_TextureState.Blend(oState, m_dElapsedTime, oOpacity);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, this.m_oLeftButtonRect, m_oLeftArrowLayer_TextureState.Current.ToArgb(), m_oLeftArrowLayer_TextureRect);

            m_oRightArrowLayer_TextureState.Blend(oState, m_dElapsedTime, oOpacity);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, this.m_oRightButtonRect, m_oRightArrowLayer_TextureState.Current.ToArgb(), m_oRightArrowLayer_TextureRect);

            m_oThumbLayer_TextureState.Blend(oState, m_dElapsedTime, oOpacity);
            m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, this.m_oThumbRect, m_oThumbLayer_TextureState.Current.ToArgb(), m_oThumbLayer_TextureRect);


        }

        /// <summary>
        /// Buttons are squares whose side is the control's height, pinned to the left and right
        /// ends. For a 200x20 control at (0,0), left is (0,0,20,20), right is (180,0,20,20) and the
        /// track is (20,0,160,20).
        /// </summary>
        public override void OnResize()
        {
            System.Drawing.Rectangle oClient;

            oClient = new Rectangle(Location.X, Location.Y, (int)Size.X, (int)Size.Y);

            m_oLeftButtonRect = new System.Drawing.Rectangle(oClient.Location, new Size(oClient.Height, oClient.Height));
            m_oRightButtonRect = new System.Drawing.Rectangle(oClient.Right - oClient.Height, oClient.Top, oClient.Height, oClient.Height);
            m_oTrackRect = new System.Drawing.Rectangle(m_oLeftButtonRect.Right,
                                                        m_oLeftButtonRect.Top,
                                                        m_oRightButtonRect.Left - m_oLeftButtonRect.Right,
                                                        oClient.Height);
            // Copying the left button gives the thumb its top edge and height;
            // UpdateThumbRectangle then sets its X and width.
            m_oThumbRect = m_oLeftButtonRect;

            this.UpdateThumbRectangle();

        }


        /// <summary>
        /// Makes sure given value lies within max/min range.
        /// </summary>
        protected void Cap()
        {
            // Same clamping rule as the vertical bar: start 0, end 50, page 10 maps position 45 to
            // 40, and any range no larger than a page forces position 0.
            if (m_nPosition < m_nStart ||
                m_nEnd - m_nStart <= m_nPageSize)
            {
                m_nPosition = m_nStart;
            }
            else if (m_nPosition + m_nPageSize > m_nEnd)
            {
                m_nPosition = m_nEnd - m_nPageSize;
            }
        }


        /// <summary>
        /// Updates the thumbrectangle and if visible 
        /// </summary>
        protected void UpdateThumbRectangle()
        {
            // The thumb width is proportional to page over range, and its left offset is
            // proportional to the position within 0 to nMaxPosition. With a 100-pixel track, range
            // 0 to 100 and page 25, the width is 25, the travel is 75, and position 25 sits
            // 25*75/75 = 25 pixels from the track's left.
            if (m_nEnd - m_nStart > m_nPageSize)
            {
                int nThumbWidth = Math.Max(m_oTrackRect.Width * m_nPageSize / (m_nEnd - m_nStart), m_cMinimumThumbSize);
                int nMaxPosition = m_nEnd - m_nStart - m_nPageSize;
                m_oThumbRect.Location = new Point(m_oTrackRect.Left + (m_nPosition - m_nStart) * (m_oTrackRect.Width - nThumbWidth) / nMaxPosition,
                                                  m_oThumbRect.Top);
                m_oThumbRect.Size = new Size(nThumbWidth, m_oThumbRect.Height);
                m_bShowingThumb = true;
            }
            else
            {
                // No content to scroll
                m_oThumbRect.Width = 0;
                m_bShowingThumb = false;
            }

        }


        /// <summary>
        /// Adds delta, caps the result and re-places the thumb.
        /// </summary>
        public void Scroll(int delta)
        {
            m_nPosition += delta;
            Cap();
            UpdateThumbRectangle();
        }

        /// <summary>
        /// Scrolls the scroll bar to show the specified item.
        /// </summary>
        /// <param name="index"></param>
        public void ShowItem(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index >= m_nEnd)
            {
                index = m_nEnd - 1;
            }
            if (m_nPosition > index)
            {
                m_nPosition = index;
            }
            else if (m_nPosition + m_nPageSize <= index)
            {
                m_nPosition = index - m_nPageSize + 1;
            }

            UpdateThumbRectangle();
        }

        /// <summary>
        /// Sets the track range...
        /// </summary>
        public void SetTrackRange(int startRange, int endRange)
        {
            // Stores both bounds before Cap, so the position is checked against the new range.
            m_nStart = startRange;
            m_nEnd = endRange;
            Cap();
            UpdateThumbRectangle();
        }


        /// <summary>
        /// Process mouse down notifications. Returns true if this 
        /// control is enabled and visible.
        /// </summary>
        /// <param name="vMousePosInControlSpace">X,Y pos of mouse down in Control space</param>
        public override bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bRetVal = false;


            if (Enabled && Visible)
            {
                base.OnMouseDown(vMousePosInControlSpace, nButton);

                if (this.m_oLeftButtonRect.Contains((int)(vMousePosInControlSpace.X + this.Location.X),
                                                  (int)(vMousePosInControlSpace.Y + this.Location.Y)))
                {
                    // Stepping left is clamped to m_nStart.
                    this.m_nPosition -= this.m_nSmallChange;
                    this.m_nPosition = DSMisc.Max(this.m_nStart, this.m_nPosition);
                    this.UpdateThumbRectangle();
                }
                else if (this.m_oRightButtonRect.Contains((int)(vMousePosInControlSpace.X + this.Location.X),
                                                         (int)(vMousePosInControlSpace.Y + this.Location.Y)))
                {
                    this.m_nPosition += this.m_nSmallChange;
                    // Stepping right is clamped to end minus page, and Cap then handles ranges
                    // smaller than a page.
                    this.m_nPosition = DSMisc.Min(this.m_nEnd - this.m_nPageSize, this.m_nPosition);
                    this.Cap();
                    this.UpdateThumbRectangle();
                }
                else if (this.m_oThumbRect.Contains((int)(vMousePosInControlSpace.X + this.Location.X),
                                                    (int)(vMousePosInControlSpace.Y + this.Location.Y)))
                {
                    this.m_bIsDragging = true;
                    // Starts a drag and records the horizontal grab offset for OnMouseMove.
                    this.m_nThumbOffsetX = (int)vMousePosInControlSpace.X - this.m_oThumbRect.Left;
                }
                else if (this.m_oThumbRect.Left <= vMousePosInControlSpace.X &&
                         this.m_oThumbRect.Right > vMousePosInControlSpace.X)
                    {
                        // Pages by PageSize - 1 in either direction through Scroll, keeping one
                        // unit of overlap.
                        if (this.m_oThumbRect.Top > vMousePosInControlSpace.Y &&
                            this.m_oTrackRect.Top <= vMousePosInControlSpace.Y)
                        {
                            this.Scroll(-(this.m_nPageSize - 1));
                        }
                        else if (this.m_oThumbRect.Bottom <= vMousePosInControlSpace.Y &&
                                 this.m_oTrackRect.Bottom > vMousePosInControlSpace.Y)
                        {
                            this.Scroll(this.m_nPageSize - 1);
                        }
                    }
                else if (this.m_oTrackRect.Contains((int)(vMousePosInControlSpace.X + this.Location.X),
                                                    (int)(vMousePosInControlSpace.Y + this.Location.Y)))
                {
                    // A track click left of the thumb moves back by LargeChange, and otherwise
                    // forward; OnMouseUp rebuilds the thumb afterwards.
                    if ((int)(vMousePosInControlSpace.X + this.Location.X) < this.m_oThumbRect.X)
                    {
                        this.m_nPosition -= this.m_nLargeChange;
                        this.m_nPosition = DSMisc.Max(this.m_nStart, this.m_nPosition);
                    }
                    else
                    {
                        this.m_nPosition += this.m_nLargeChange;
                        this.m_nPosition = DSMisc.Min(this.m_nEnd - this.m_nPageSize, this.m_nPosition);
                        this.Cap();
                    }

                }
                bRetVal = true;
            }


            return bRetVal;
        }



        /// <summary>
        /// Process mouse up notifications. Returns true if this 
        /// control is enabled and visible.
        /// </summary>
        /// <param name="vMousePosInControlSpace">X,Y position of mouse up in Control space</param>
        public override bool OnMouseUp(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bRetVal = false;


            if (Enabled && Visible)
            {
                base.OnMouseUp(vMousePosInControlSpace, nButton);

                // Clears the drag and re-snaps the thumb to the rectangle for the integer
                // position.
                m_bIsDragging = false;
                bRetVal = true;

                this.UpdateThumbRectangle();
            }




            return bRetVal;

        }

        /// <summary>
        /// Process mouse moved notifications. Returns true if the 
        /// thumb is being dragged.
        /// </summary>
        /// <param name="vMousePosInControlSpace">X,Y position of mouse move in Control space</param>
        public override bool OnMouseMove(Vector2 vMousePosInControlSpace, bool[] baButtons)
        {
            bool bRetVal = false;


            if (Enabled && Visible)
            {
                int nRight;
                int nThumbOffset;

                base.OnMouseMove(vMousePosInControlSpace, baButtons);

                if (this.m_bIsDragging)
                {
                    // The new left edge is the mouse X minus the grab offset, and nRight shifts
                    // the old right edge by the same amount, so the width is preserved.
                    nRight = this.m_oThumbRect.Right + ((int)vMousePosInControlSpace.X - this.m_nThumbOffsetX - this.m_oThumbRect.Left);
                    nThumbOffset = (int)vMousePosInControlSpace.X - this.m_nThumbOffsetX;
                    this.m_oThumbRect = new Rectangle(nThumbOffset, this.m_oThumbRect.Top, nRight - nThumbOffset, this.m_oThumbRect.Height);

                    // Keeps the dragged thumb within the track's left and right edges.
                    if (this.m_oThumbRect.Left < this.m_oTrackRect.Left)
                    {
                        this.m_oThumbRect.Offset(this.m_oTrackRect.Left - this.m_oThumbRect.Left, 0);
                    }
                    else if (this.m_oThumbRect.Right > this.m_oTrackRect.Right)
                    {
                        this.m_oThumbRect.Offset(this.m_oTrackRect.Right - this.m_oThumbRect.Right, 0);
                    }

                    int nMaxPosition = this.m_nEnd - this.m_nStart - this.m_nPageSize;
                    int nThumbableWidth = this.m_oTrackRect.Width - this.m_oThumbRect.Width;
                    // Maps the thumb's left offset to a position with rounding to nearest, by
                    // adding half a step in pixels. With a 60-pixel travel and nMaxPosition 20 the
                    // half step is 1: offset 4 gives (4+1)*20/60 = 1, while offset 5 gives 2.
                    this.m_nPosition = this.m_nStart + (this.m_oThumbRect.Left - this.m_oTrackRect.Left + nThumbableWidth / (nMaxPosition * 2)) * nMaxPosition / nThumbableWidth;
                    bRetVal = true;
                }
            }


            return bRetVal;

        }




        /// <summary>
        /// Read-only; SetTrackRange is the only path that changes the range.
        /// </summary>
        public int StartRange
        {
            get
            {
                return m_nStart;
            }
        }

        public int EndRange
        {
            get
            {
                return m_nEnd;
            }
        }


        /// <summary>
        /// The setter caps the value and updates the thumb, so out-of-range assignments are pulled
        /// back into the valid range.
        /// </summary>
        public int TrackPosition
        {
            get { return this.m_nPosition; }
            set
            {
                this.m_nPosition = value;
                this.Cap();
                this.UpdateThumbRectangle();
            }
        }

        /// <summary>
        /// Changing the page size re-caps the position and recomputes the thumb width.
        /// </summary>
        public int PageSize
        {
            get { return this.m_nPageSize; }
            set
            {
                this.m_nPageSize = value;
                this.Cap();
                this.UpdateThumbRectangle();
            }
        }


        /// <summary>
        /// The scroll was an up delta in form points (not pixels).
        /// </summary>
        public int SmallChange
        {
            // Unvalidated step size for left and right arrow clicks.
            get { return m_nSmallChange; }
            set { m_nSmallChange = value; }
        }

        /// <summary>
        /// The scroll was an up delta in form points (not pixels).
        /// </summary>
        public int LargeChange
        {
            // Unvalidated step size for track clicks beside the thumb.
            get { return m_nLargeChange; }
            set { m_nLargeChange = value; }
        }




    }
    #endregion
}
