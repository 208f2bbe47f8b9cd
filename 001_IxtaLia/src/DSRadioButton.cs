/*
 * A check box that belongs to a numbered group on its form, so that selecting one button unchecks
 * the others in that group. Each user selection first unchecks every radio button in the group,
 * including this one, and then toggles this one, which always ends checked. SetChecked and
 * IsChecked change the state without raising events. The group index is serialized after the check
 * box fields.
 */
using System;

using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

namespace IxtaLia
{
    public class DSRadioButton : DSCheckBox
    {

        protected int m_nButtonGroupIndex;

        public DSRadioButton(DSForms oForms, DSForm oForm) : base(oForms, oForm)
        {
            // Uses the round box and dot textures at (54,54) and (81,54) in place of the check box
            // images.
            m_oBoxLayer_TextureRect = new Rectangle(54, 54, 27, 27);
            m_oCheckLayer_TextureRect = new Rectangle(81, 54, 27, 27);
        }

        public void SetChecked(Boolean ischecked, Boolean clear)
        {
            // With clear true, the whole group, including this button, is unchecked before the new
            // value is applied.
            if (clear)
                ClearRadioButtonGroup(m_nButtonGroupIndex);
            m_bBoxIsChecked = ischecked;
            // Passing false means this change from code raises no Click or Changed event.
            RaiseChangedEvent(this, false);
        }

        public override void OnHotKey()
        {
            // A hotkey always selects this button instead of toggling it.
            ClearRadioButtonGroup(m_nButtonGroupIndex);
            m_bBoxIsChecked = true;
            RaiseChangedEvent(this, true);
        }

        /// <summary>
        /// Clears all radio butons of the given groupIndex spec in this control's form.
        /// </summary>
        public void ClearRadioButtonGroup(int groupIndex)
        {
            DSBaseControl oControl = null;
            // This throwaway instance only supplies the type to compare against. Because the
            // comparison is exact, controls of types derived from DSRadioButton are never cleared.
            DSRadioButton oRadioButtons = new DSRadioButton(null,null);
            
            for (int i=0; i < this.m_oForm.Controls.Count; ++i)
            {
                oControl = (DSBaseControl)this.m_oForm.Controls.GetByIndex(i);
                if (oControl.GetType() == oRadioButtons.GetType())
                {
                    oRadioButtons = (DSRadioButton)oControl;
                    // Buttons are cleared through SetChecked(false, false), which raises no events
                    // and does not clear the group again.
                    if (oRadioButtons.ButtonGroup == groupIndex)
                        oRadioButtons.SetChecked(false, false);
                }

            }
        }

        /// <summary>
        /// Serialize this control to a string, use DeSerialize to set this control to a pre-existing state.
        /// </summary>
        public override String Serialize()
        {
            String sOut = "";

            sOut = base.Serialize() + m_cSEP +
                    this.m_nButtonGroupIndex.ToString();

            return sOut;
        }

        /// <summary>
        /// DeSerialize this control from a string, use DeSerialize to set this control to a pre-existing state.
        /// </summary>
        public override String DeSerialize(String sRecord)
        {
            String sOut = "";
            String sOmitBase;
            String[] sValues = null;

            sOmitBase = base.DeSerialize(sRecord);

            sValues = DSMisc.Split(sOmitBase, m_cSEP);

            // The group index must be an integer string, because Convert.ToInt32 throws on any
            // other text.
            this.m_nButtonGroupIndex = Convert.ToInt32(sValues[0]);

            for (int nIndex = 1; nIndex < sValues.Length; ++nIndex)
            {
                sOut += sValues[nIndex];
                if (nIndex < sValues.Length - 1)
                    sOut += m_cSEP;
            }

            return sOut;
        }

        /// <summary>
        /// Handle mouse events.
        /// </summary>
        public override bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bHandled = false;

            if (this.Enabled && this.Visible)
            {
                base.OnMouseDown(vMousePosInControlSpace, nButton);

                this.m_bIsPressed = true;
                bHandled = true;
            }

            return bHandled;
        }

        /// <summary>
        /// Handle mouse events.
        /// </summary>
        public override bool OnMouseUp(Vector2 vMousePosInControlSpace, long nButton)
        {
            bool bHandled = false;

            if (this.Enabled && this.Visible)
            {
                if (this.m_bIsPressed)
                {
                    this.m_bIsPressed = false;

                    bHandled = true;

                    // This clear also unchecks this button, so the toggle below always leaves it
                    // checked. Clicking a button that is already selected keeps it selected.
                    ClearRadioButtonGroup(this.m_nButtonGroupIndex);

                    this.m_bBoxIsChecked = !this.m_bBoxIsChecked;

                    RaiseChangedEvent(this, true);
                }
            }

            return bHandled;
        }

        /// <summary>
        /// Handle key events.
        /// </summary>
        public override bool OnKeyUp(Key oKey, bool[] oState)
        {
            bool bHandled = false;

            if (this.Enabled && this.Visible)
            {
                // The check box's key-up toggles only if its pressed flag is set. The key-down
                // below clears that flag, so releasing Space does not toggle a second time.
                base.OnKeyUp(oKey, oState);

                if (oKey == Key.Space)
                {
                    this.m_bIsPressed = false;
                    bHandled = true;
                }
            }

            return bHandled;
        }


        /// <summary>
        /// Handle key events.
        /// </summary>
        public override bool OnKeyDown(Key oKey, bool[] oState)
        {
            bool bHandled = false;

            if (this.Enabled && this.Visible)
            {
                // The base key-down sets the pressed flag, and the next lines clear it again.
                // Space then selects this button on press instead of on release.
                base.OnKeyDown(oKey, oState);

                if (oKey == Key.Space)
                {
                    this.m_bIsPressed = false;

                    bHandled = true;

                    ClearRadioButtonGroup(this.m_nButtonGroupIndex);

                    this.m_bBoxIsChecked = !this.m_bBoxIsChecked;

                    RaiseChangedEvent(this, true);
                }
            }

            return bHandled;
        }


        /// <summary>
        /// Data binding.
        /// </summary>
        public int ButtonGroup
        {
            get
            {
                return m_nButtonGroupIndex;
            }

            set
            {
                m_nButtonGroupIndex = value;
            }
        }

    }
}
