/*
 * A text control that draws its Label string inside its bounds with a font colour that fades
 * between normal and disabled. FrameMove advances that colour every frame, and Render draws with
 * whatever value it has reached. The label is stored as one field in the serialized record, after
 * the fields of the base control.
 */
using System;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxtaLia
{  
    public class DSLabel : DSBaseControl
    {
        /// <summary>
        /// A struct field, so it has no States array until the constructor calls Initialize on it.
        /// </summary>
        protected BlendColor m_oFontColor;

        protected DrawTextFormat m_oTextFormat = DrawTextFormat.Center | DrawTextFormat.VerticalCenter;

        private String m_sLabel ="";

        public DSLabel( DSForms oForms,
                        DSForm oForm) : base(oForms, oForm)
        {
            ColorValue colorValue;
            Color tmpcolor = this.FontColor;
            colorValue = new ColorValue((int)tmpcolor.R, (int)this.FontColor.G, (int)this.FontColor.B, (int)this.FontColor.A);
            // Every state starts as the label colour, and then Disabled is overridden below with
            // translucent light grey.
            this.m_oFontColor.Initialize(colorValue);
            this.m_oFontColor.States[0] = colorValue;
            this.m_oFontColor.States[(int)ControlState.Focus] = colorValue;

            this.m_oFontColor.States[(int)ControlState.Disabled] = new ColorValue(0.75f, 0.75f, 0.75f, 0.75f);
        }

        
        public override void FrameMove(double dElapsedTime, double dAppTime)
        {
            ControlState oState = ControlState.Normal;
            try
            {
                 // Any exception from the base update or the blend is shown through
                 // DSMisc.ShowErrors and does not escape the frame.
                 base.FrameMove(dElapsedTime, dAppTime);
            
                // Only Disabled and Normal are used here, so the plain label never shows hover,
                // pressed or focus colours.
                if (!this.Enabled)
                    oState = ControlState.Disabled;

                // Uses the default rate of 0.7, so for every 1/30 s of elapsed time the colour
                // closes 30% of the gap to its target.
                m_oFontColor.Blend(oState, dElapsedTime);
            }

            catch (System.Exception oException)
            {
                DSMisc.ShowErrors(oException);
            }
        }
        /// <summary>
        /// Render the control.
        /// </summary>
        public override void Render()
        {
            if (!this.Visible)
                return;

            // The base control is drawn first and the text is drawn over it.
            base.Render();

            this.m_oForm.RenderText(this.Font, this.m_sLabel,
                (double)this.Location.X, (double)this.Location.Y,
                (double)this.Size.X, (double)this.Size.Y,
                true, m_oFontColor, this.m_oTextFormat);
        }

        /// <summary>
        /// Serialize this control to a string, use DeSerialize to set this control to a pre-existing state.
        /// </summary>
        public override String Serialize()
        {
            String sOut = "";

            sOut = base.Serialize() + m_cSEP +
                    this.m_sLabel;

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

            sOmitBase = base.DeSerialize(sRecord);

            sValues = DSMisc.Split(sOmitBase, m_cSEP);

            // The first remaining value is always taken as the label, even when it is empty.
            this.m_sLabel = sValues[0];



            // Joins the later values back together with the separator and returns them for a
            // subclass to read.
            for (int nIndex = 1; nIndex < sValues.Length; ++nIndex)
            {
                sOut += sValues[nIndex];
                if (nIndex < sValues.Length - 1)
                    sOut += m_cSEP;
            }

            return sOut;
        }

        public String Label
        {
            get
            {
                return m_sLabel;
            }
            set
            {
                m_sLabel = value;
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
                // After the base colour changes, index 0 and Focus are rebuilt from it. The
                // Disabled colour is left as it was.
                base.FontColor = value;
                ColorValue colorValue;
                Color tmpcolor = this.FontColor;
                colorValue = new ColorValue((int)tmpcolor.R, (int)this.FontColor.G, (int)this.FontColor.B, (int)this.FontColor.A);
                this.m_oFontColor.States[0] = colorValue;
                this.m_oFontColor.States[(int)ControlState.Focus] = colorValue; 
            }
        }
    }
}
