/*
 * Models a ship module placed on a chassis grid at a cell offset and spanning MGridWidth by
 * MGridHeight cells. World positions come from the chassis's upper-left corner plus offsets times
 * the grid cell size, and the center is then rotated with the parent entity, so Chassis and
 * ParentEntity must be set before any positioning, rendering or thrust call. Rendering picks the
 * editor texture on the editor screen and the space texture elsewhere, and an empty texture key
 * skips drawing. Serialization stores only the offsets, the primary key and the base Item data.
 * Damage passes through the item's reductions and any excess beyond structure is returned to the
 * caller.
 */
using System.Collections;
using System.Drawing;
using BribeBex.StellarLanes.SharedDLL;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.Direct3DX;
using Microsoft.DirectX.DirectInput;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
    public class Module : Item
    {
        //Member Variables
        private Window_Popup m_oPopup = null;
        /// <summary>
        /// Used by GetUpperLeftCornerWorldPt, so it must be set before any world position is
        /// computed.
        /// </summary>
        private Chassis m_oChassis = null;
        /// <summary>
        /// Offsets are counted in grid cells from the chassis's upper-left corner, not in world
        /// units.
        /// </summary>
        private int m_nXOffset = 0;
        private int m_nYOffset = 0;
        private int m_nMGridWidth = 0;
        private int m_nMGridHeight = 0;
        /// <summary>
        /// An empty texture key turns off drawing in that mode; Render and RenderForEditor3D check
        /// Length &gt; 0.
        /// </summary>
        private string m_sTexture_Editor = "";
        private string m_sTexture_Space = "";
        private enumChassisDirection m_nDirection = enumChassisDirection.Up;
        //End Member Variables

        //Properties
        public int XOffset
        {
            get { return m_nXOffset; }
            set { m_nXOffset = value; }
        }

        public int YOffset
        {
            get { return m_nYOffset; }
            set { m_nYOffset = value; }
        }

        /// <summary>
        /// The base module reports All; derived modules override this to narrow their type.
        /// </summary>
        public virtual enumModuleType ModuleType
        {
            get { return enumModuleType.All; }
        }

        public virtual int MGridWidth
        {
            get { return m_nMGridWidth; }
            set { m_nMGridWidth = value; }
        }

        public virtual int MGridHeight
        {
            get { return m_nMGridHeight; }
            set { m_nMGridHeight = value; }
        }

        public virtual enumChassisDirection Direction
        {
            get { return m_nDirection; }
            set { m_nDirection = value; }
        }

        public Chassis Chassis
        {
            get { return m_oChassis; }
            set { m_oChassis = value; }
        }

        public string Texture_Editor
        {
            get { return m_sTexture_Editor; }
            set { m_sTexture_Editor = value; }
        }

        public string Texture_Space
        {
            get { return m_sTexture_Space; }
            set { m_sTexture_Space = value; }
        }
        //End Properties

        //Methods
        public Module()
            : base()
        {
            // Each new module takes a fresh key from the global key generator; DeSerialize later
            // overwrites it with the stored key.
            this.PKeyObject = Globals.Inst().PrimaryKey.GetNewPrimarykey();
        }

        public Module(ComplexEntity oParentEntity)
            : base()
        {
            this.PKeyObject = Globals.Inst().PrimaryKey.GetNewPrimarykey();
            this.ParentEntity = oParentEntity;
        }

        /// <summary>
        /// Slot layout is 0 X offset, 1 Y offset, 2 primary key, 3 base Item data; grid size,
        /// direction, textures and chassis are not written here.
        /// </summary>
        public override DSSerialize Serialize(Session oSession)
        {
            DSSerialize oSerialize = new DSSerialize();
            
            oSerialize.Set(0, m_nXOffset);
            oSerialize.Set(1, m_nYOffset);
            oSerialize.Set(2, this.PKeyObject.Serialize());
            oSerialize.Set(3, base.Serialize(oSession));

            return oSerialize;
        }

        public override void DeSerialize(Session oSession, DSSerialize oSerialize)
        {
            m_nXOffset = (int) oSerialize.GetInt(0);
            m_nYOffset = (int) oSerialize.GetInt(1);
            // Deserializes into the key object made by the constructor rather than replacing it.
            this.PKeyObject.DeSerialize((DSSerialize)oSerialize.Get(2));
            base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(3));
        }

        public virtual void PreRenderRenderSettingsChange(RenderSettings oRenderSettings)
        {
            return;
        }

        public virtual void Render(RenderSettings oRenderSettings, Chassis oParentChassis)
        {
            // On the editor screen the editor texture is drawn unrotated; on any other screen the
            // space texture is drawn at the parent entity's angle.
            if (oRenderSettings.RenderType == enumRenderType.Modules && oRenderSettings.InGameScreen == enumGameScreen.Editor
                && m_sTexture_Editor.Length > 0)
                RenderModule3D(this.m_sTexture_Editor, oRenderSettings, 0);
            else if (oRenderSettings.RenderType == enumRenderType.Modules && oRenderSettings.InGameScreen != enumGameScreen.Editor
                && m_sTexture_Space.Length > 0)
                RenderModule3D(m_sTexture_Space, oRenderSettings, ParentEntity.Angle);
        }

        public override void RenderForEditor3D(Rectangle oAreaToDrawAt, RenderSettings oRenderSettings)
        {
            if (oRenderSettings.RenderType == enumRenderType.Modules && oRenderSettings.InGameScreen == enumGameScreen.Editor)
            {
                // Skins display draws the space texture; Modules or Unassigned display draws the
                // editor texture.
                if ((m_sTexture_Editor.Length > 0 && (oRenderSettings.EditorDisplay == enumEditorObject.Modules || oRenderSettings.EditorDisplay == enumEditorObject.Unassigned)) ||
                    (m_sTexture_Space.Length > 0 && oRenderSettings.EditorDisplay == enumEditorObject.Skins))
                {
                    Globals.Inst().GameEngine.RenderTexture2D((oRenderSettings.EditorDisplay == enumEditorObject.Skins ? m_sTexture_Space : m_sTexture_Editor), Rectangle.Empty, oAreaToDrawAt, Vector2.Empty, 0, oRenderSettings.PercentTransparent, false, oRenderSettings.BaseDrawColor.ToArgb());
                }
            }
        }

        public void RenderModule3D(string sGraphicKey, RenderSettings oRenderSettings, double nAngle)
        {
            Vector2 vCenter = Vector2.Empty;
            Vector2 vWorldRotatedCenter = Vector2.Empty;
            Vector2 vParentCenter = Vector2.Empty;
            Vector2 vTempWorldPt = Vector2.Empty;
            Vector2 vTempScreenPt = Vector2.Empty;
            Vector2 vSpinCenter = Vector2.Empty;
            Rectangle oRenderRectangle = Rectangle.Empty;

            // Drawing happens only when the camera is centered on this module's parent entity;
            // otherwise nothing is drawn.
            if (oRenderSettings.EntityToCenterOn == this.ParentEntity)
            {
                vWorldRotatedCenter = GetUpperLeftCornerWorldPt();
                vTempWorldPt = vWorldRotatedCenter;
                vTempScreenPt = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, vTempWorldPt);
                vParentCenter = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, ParentEntity.Pos);

                vWorldRotatedCenter = GetRotatedCenterWorldPt();
                vCenter = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, vWorldRotatedCenter);
                oRenderRectangle = new Rectangle((int)(vCenter.X - (this.m_nMGridWidth*GraphicConstants.m_cGRID_WIDTH*oRenderSettings.ZoomLevel)/2), (int)(vCenter.Y - (this.m_nMGridHeight*GraphicConstants.m_cGRID_HEIGHT*oRenderSettings.ZoomLevel)/2), (int)(this.m_nMGridWidth*GraphicConstants.m_cGRID_WIDTH*oRenderSettings.ZoomLevel), (int)(this.m_nMGridHeight*GraphicConstants.m_cGRID_HEIGHT*oRenderSettings.ZoomLevel));
                // The rectangle starts at the screen position of the module's upper-left corner
                // and is sized cells times 10 times zoom; 3 by 2 cells at zoom 1.5 gives 45 by 30.
                oRenderRectangle = new Rectangle((int)vTempScreenPt.X, (int)vTempScreenPt.Y, (int)(this.m_nMGridWidth*GraphicConstants.m_cGRID_WIDTH*oRenderSettings.ZoomLevel), (int)(this.m_nMGridHeight*GraphicConstants.m_cGRID_HEIGHT*oRenderSettings.ZoomLevel));
                // Casting to int can make the size zero for tiny zooms or zero-cell modules, and
                // such draws are skipped.
                if (oRenderRectangle.Width>0 && oRenderRectangle.Height>0)
                {
                    vSpinCenter = new Vector2((float)(this.m_nMGridWidth*GraphicConstants.m_cGRID_WIDTH*oRenderSettings.ZoomLevel)/2, (float)(this.m_nMGridHeight*GraphicConstants.m_cGRID_HEIGHT*oRenderSettings.ZoomLevel)/2);
                    Vector2 vupleft = new Vector2(vTempWorldPt.X + ((float)this.m_nMGridWidth/2)*GraphicConstants.m_cGRID_WIDTH, vTempWorldPt.Y + ((float)this.m_nMGridHeight/2)*GraphicConstants.m_cGRID_HEIGHT);
                    Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, vupleft);
                    // The spin center is the parent's screen position relative to the rectangle's
                    // corner, so the texture turns about the ship's center along with the hull.
                    vSpinCenter = new Vector2(vParentCenter.X - vTempScreenPt.X, vParentCenter.Y - vTempScreenPt.Y);                    
                    Globals.Inst().GameEngine.RenderTexture2D(sGraphicKey,Rectangle.Empty,oRenderRectangle,vSpinCenter,nAngle,oRenderSettings.PercentTransparent,false,oRenderSettings.BaseDrawColor.ToArgb());
                }
            }
        }

        public override void HoverStart()
        {
            m_oPopup = new Window_Popup();
            // The popup shows the editor texture and the text built by GetHoverRenderText at the
            // mouse cursor.
            m_oPopup.Display(Globals.Inst().GameEngine.MouseCursor, this, this.m_sTexture_Editor, GetHoverRenderText());
        }

        public override void HoverStop()
        {
            if (m_oPopup != null)
            {
                m_oPopup.Dispose();
                m_oPopup = null;
            }
        }

        public override ArrayList GetHoverRenderText()
        {
            ArrayList aTxt = base.GetHoverRenderText();
            // The "0" format rounds to whole numbers, giving text such as "Structure: 12 / 40".
            aTxt.Add("Structure: " + this.StructurePoints.ToString("0") + " / " + this.MaxStructurePoints.ToString("0"));
            return aTxt;
        }

        public virtual Vector2 GetUpperLeftCornerWorldPt()
        {
            Vector2 vWorldCenter = Vector2.Empty;
            Vector2 vWorldUL = Vector2.Empty;

            vWorldCenter = m_oChassis.GetUpperLeftCornerWorldPt();
            // Y is reduced as the row offset grows, so rows run downward in world space; chassis
            // corner (100,200) with offset (2,3) gives (120,170).
            vWorldUL = new Vector2(vWorldCenter.X + this.m_nXOffset*GraphicConstants.m_cGRID_WIDTH,vWorldCenter.Y - this.m_nYOffset*GraphicConstants.m_cGRID_HEIGHT);
            return vWorldUL;
        }

        public virtual Vector2 GetRotatedCenterWorldPt()
        {
            Vector2 vWorldCenter = Vector2.Empty;
            Vector2 vWorldUL = Vector2.Empty;
            Vector2 vRtn = Vector2.Empty;

            vWorldUL = GetUpperLeftCornerWorldPt();
            // The unrotated center is half the module size right and down from the corner; corner
            // (120,170) with 3 by 2 cells gives (135,160) before the parent rotation.
            vWorldCenter = new Vector2((float)(vWorldUL.X+((double)this.m_nMGridWidth/2)*GraphicConstants.m_cGRID_WIDTH),(float)(vWorldUL.Y - ((double)this.m_nMGridHeight/2)*GraphicConstants.m_cGRID_HEIGHT));
            vRtn = ParentEntity.GetRotatedWorldPt(vWorldCenter);
            return vRtn;
        }

        public virtual bool MGridIsInUse(int nXOffset, int nYOffset)
        {
            enumModuleType nNeededModuleType = MGridTypeNeeded(nXOffset, nYOffset);

            // A cell counts as free only when the needed type contains the OpenSpace flag; every
            // other type means the cell is in use.
            if ((nNeededModuleType & enumModuleType.OpenSpace) == enumModuleType.OpenSpace)
                return false;
            else
                return true;
        }

        public virtual enumModuleType MGridTypeNeeded(int nXOffset, int nYOffset)
        {
            return enumModuleType.All;
        }

        /// <summary>
        /// Assign and UnAssign are empty hooks for derived modules.
        /// </summary>
        public virtual void Assign()
        {
        }

        public virtual void UnAssign()
        {
        }

        //Helper Functions
        internal bool ModuleIsAvailable()
        {
            // A module can act only while it has a living parent and some structure left.
            return (ParentEntity != null && ParentEntity.IsDead == false && StructurePoints > 0);
        }

        internal bool CanLaunchProjectile()
        {
            // ParentEntity must be non-null; an unowned parent, or one owned by the same socket as
            // our ship, may launch.
            return (ParentEntity.OwnerSocketID == MiscConstants.m_cNOSOCKETIDASSIGNED || (Globals.Inst().OurShip != null && ParentEntity.OwnerSocketID == Globals.Inst().OurShip.OwnerSocketID));
        }

        public virtual void KeyProcess(Session oSession, Key oKey, bool bPressed)
        {
           
        }

        public virtual void NetworkMessageReceived(Session oSession, long nMessageType, string sMessage)
        {

        }

        public virtual double DealDamage(double nAmount, Region oDamageWhere)
        {
            //Return the leftover damage
            double nLeftOver = 0;
            double nFixedDmg = 0;
            double nFixedDmgPierce = 0;
            double nDamage = 0;

            nFixedDmg = this.GetPropertyTotal(enumEntProperties.Structure_FixedDamageRedux, false);
            nFixedDmgPierce = this.GetPropertyTotal(enumEntProperties.Structure_PercentDamageRedux, false);
            // Applies the fixed reduction and the Structure_PercentDamageRedux total through the
            // item's ReduceDamage before structure is touched.
            nDamage = this.ReduceDamage(nAmount, nFixedDmg, nFixedDmgPierce);

            //Now take the damage
            if (nDamage > StructurePoints)
            {
                // Damage beyond the remaining structure is returned; structure 30 against reduced
                // damage 50 sets structure to 0 and returns 20.
                nLeftOver = nDamage - StructurePoints;
                StructurePoints = 0;
            }
            else
            {
                StructurePoints = StructurePoints - nDamage;
                // Clamps structure so it never goes below zero.
                StructurePoints = DSMisc.Max(0, this.StructurePoints);
            }

            return nLeftOver;
        }

        /// <summary>
        /// Hook for derived modules; the base version returns the damage unchanged.
        /// </summary>
        public virtual double GetPreArmorDamageReduction(double nDamage)
        {
            //Player this function to give a primary damage reduction
            return nDamage;
        }

        public void ApplyThrust(double nThrustAmount)
        {
            // Offset from the parent's position to the module's center; corner (120,170), parent
            // at (100,150) and 3 by 2 cells give (20,20) + (15,10) = (35,30).
            Vector2 vDistanceOffset = GetUpperLeftCornerWorldPt() - ParentEntity.Pos + new Vector2(m_nMGridWidth * GraphicConstants.m_cGRID_WIDTH / 2f, m_nMGridHeight * GraphicConstants.m_cGRID_HEIGHT / 2f);

            ParentEntity.ApplyThrust(vDistanceOffset, ParentEntity.Angle, nThrustAmount);
        }
        //End Methods

        

    }
}
