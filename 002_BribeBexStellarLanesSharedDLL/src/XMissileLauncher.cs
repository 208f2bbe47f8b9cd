/*
 * Defines four ship modules that are attached to a parent ComplexEntity: two projectile launchers,
 * a radar HUD and a cloaking device. Each module claims cells on the ship grid through
 * MGridIsInUse and MGridTypeNeeded. Each is driven every frame by Advance, and KeyProcess changes
 * its state from player input. The launchers keep a cooldown timer and a held-fire flag; while the
 * flag is set, Advance calls Fire, which spends parent energy, spawns a projectile at the module's
 * rotated world position and adds it to the parent's zone. The radar and the cloak charge energy
 * per second of elapsed time and change what gets rendered. Stats are rolled by item level in
 * CreatedAsNewItem and carried through Serialize and DeSerialize in fixed numbered slots.
 */
using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.Direct3D;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
    /// <summary>
    /// Fires projectiles outside the ship that hurt other entities on impact
    /// </summary>
    public class XMissileLauncher : Module
    {
        /// <summary>
        /// When true, every Advance tick calls Fire, so holding the key keeps shooting at the
        /// cooldown rate. KeyProcess and the Firing property set it.
        /// </summary>
        private bool m_bFiring;
        /// <summary>
        /// Starts at 30 seconds so the first shot is ready at once. The longest cooldown here is
        /// the recharge time plus 8 seconds.
        /// </summary>
        private double m_nTimeSinceLastShot = 30.0;
        /// <summary>
        /// These defaults stand when CreatedAsNewItem sees a level other than the three it handles,
        /// or when DeSerialize reads data below Version 2.
        /// </summary>
        private int m_nMinDamage = 350;
        private int m_nMaxDamage = 350;
        private double m_nRechargeTime = 4;
        private double m_nECostPerShot = 10.0;

        /// <summary>
        /// Always throws, so every launcher must be built with its parent entity.
        /// </summary>
        public XMissileLauncher()
        {
            throw (new Exception("Initializing module with wrong constructor."));
        }

        public XMissileLauncher(ComplexEntity oParentEntity)
            : base()
        {
            // The parent supplies the energy, position, angle, velocity and zone for every shot,
            // so it must be set before Advance or Fire runs.
            this.ParentEntity = oParentEntity;

            // One cell wide and three tall, matching the three cells that MGridIsInUse reports.
            this.MGridWidth = 1;
            this.MGridHeight = 3;
            this.StructurePoints = 10.0;
            this.MaxStructurePoints = 10.0;

            this.PercentDamageRedux = 0.0;
            this.FixedDamageRedux = 0.0;

            this.Texture_Editor = "XMissile_Launcher";
            this.Texture_Space = "XMissile_Launcher";
        }

        public override void CreatedAsNewItem()
        {
            // Each handled level rolls its own damage, recharge and cost. Any other level keeps
            // the field defaults.
            base.CreatedAsNewItem();

            if (this.ItemLevel == enumItemLevel.Novice)
            {
                m_nMinDamage = DSMisc.GetRnd(200, 250);
                // Max damage is min plus a second roll; for example, rolls of 220 and 100 give a
                // range of 220 to 320.
                m_nMaxDamage = m_nMinDamage + DSMisc.GetRnd(50, 150);
                // Recharge is centred on 4 seconds: a GetRnd() of 0.25 gives 0.5 - 1 + 4 = 3.5.
                // Cost is centred on 10 the same way: 0.5 gives 5 - 5 + 10 = 10.
                m_nRechargeTime = (DSMisc.GetRnd() * 2) - 1 + 4;
                m_nECostPerShot = (DSMisc.GetRnd() * 10) - 5 + 10;
            }
            else if (this.ItemLevel == enumItemLevel.Advanced)
            {
                m_nMinDamage = DSMisc.GetRnd(450, 550);
                m_nMaxDamage = m_nMinDamage + DSMisc.GetRnd(100, 250);
                m_nRechargeTime = (DSMisc.GetRnd() * 2) - 1 + 4;
                // Same recharge spread as Novice. Cost is centred on 55, so a roll of 0.25 gives 5
                // - 10 + 55 = 50.
                m_nECostPerShot = (DSMisc.GetRnd() * 20) - 10 + 55;
            }
            else if (this.ItemLevel == enumItemLevel.Expert)
            {
                m_nMinDamage = DSMisc.GetRnd(1050, 1550);
                m_nMaxDamage = m_nMinDamage + DSMisc.GetRnd(200, 550);
                m_nRechargeTime = (DSMisc.GetRnd() * 2) - 1 + 4;
                // Cost is centred on 150: a roll of 0.75 gives 60 - 40 + 150 = 170.
                m_nECostPerShot = (DSMisc.GetRnd() * 80) - 40 + 150;
            }
        }

        public override void Advance(Session oSession, double nElapsedTime)
        {
            base.Advance(oSession, nElapsedTime);

            // The cooldown timer only runs while the module has structure, so a destroyed launcher
            // neither recovers nor fires.
            if (this.StructurePoints > 0)
            {
                m_nTimeSinceLastShot += nElapsedTime;

                // Fire does its own availability, cooldown and energy checks, so calling it every
                // tick while held only launches when all of them pass.
                if (m_bFiring == true)
                {
                    this.Fire(oSession);
                }
            }
        }

        public void Fire(Session oSession)
        {
            // Launch speed is added to the parent's velocity, so the missile's speed is relative
            // to the ship.
            double nMissileVel = 60;
            Microsoft.DirectX.Vector2 vUpperLeftCornerWorld = Vector2.Empty;
            Microsoft.DirectX.Vector2 vProjectileStartPos = Vector2.Empty;
            Microsoft.DirectX.Vector2 vProjectileStartWorld = Vector2.Empty;
            Zone oZone = null;
            XMissile oMissile = null;

            // The cooldown comparison is strict: a timer exactly equal to the cooldown waits
            // another tick.
            if (this.ModuleIsAvailable() == true && this.CanLaunchProjectile() == true && m_nTimeSinceLastShot > TimeBetweenShots())
            {
                // Energy must exceed the cost, not just equal it. The energy is taken before the
                // missile is built.
                if (this.ParentEntity.GetEnergyAvailable() > this.m_nECostPerShot)
                {
                    this.ParentEntity.TakeEnergy(m_nECostPerShot);

                    oMissile = new XMissile();
                    vUpperLeftCornerWorld = this.GetUpperLeftCornerWorldPt();
                    // The start point in unrotated ship space is centred horizontally on the
                    // module and 0.1 of its height below the top edge, which is 0.3 cells for a
                    // 3-cell module. GetRotatedWorldPt then turns it by the ship's angle.
                    vProjectileStartPos = new Vector2((float)(vUpperLeftCornerWorld.X + (this.MGridWidth * 0.5) * GraphicConstants.m_cGRID_WIDTH), (float)(vUpperLeftCornerWorld.Y + (this.MGridHeight * 0.1) * GraphicConstants.m_cGRID_HEIGHT));
                    vProjectileStartWorld = this.ParentEntity.GetRotatedWorldPt(vProjectileStartPos);
                    oMissile.Angle = this.ParentEntity.Angle;
                    // The missile keeps the ship's angle, and its velocity uses angle - π/2. At
                    // angle 0 this gives cos = 0 and sin = -1, so the missile moves at 60 toward
                    // negative Y, plus the ship's velocity.
                    oMissile.Vel = new Microsoft.DirectX.Vector2((float)(Math.Cos(oMissile.Angle - (Math.PI / 2)) * nMissileVel + this.ParentEntity.Vel.X), (float)(Math.Sin(oMissile.Angle - (Math.PI / 2)) * nMissileVel + this.ParentEntity.Vel.Y));

                    oMissile.Pos = vProjectileStartWorld;
                    oMissile.Location.ZoneID = this.ParentEntity.Location.ZoneID;
                    oMissile.OwnerSocketID = this.ParentEntity.OwnerSocketID;
                    // Damage is rolled per shot between the module's min and max, and the missile
                    // deals no explosion damage.
                    oMissile.ImpactDamage = DSMisc.GetRnd(m_nMinDamage, m_nMaxDamage);
                    oMissile.ExplodeDamage = 0;

                    // The timer is reset only on a successful launch, so a failed energy check
                    // leaves the launcher ready to try again next tick.
                    m_nTimeSinceLastShot = 0.0;

                    // The missile goes into the zone keyed by the string form of the parent's most
                    // up-to-date zone ID.
                    oZone = oSession.Zones[ParentEntity.MostUpToDateLoc.ZoneID.ToString()];
                    oZone.AddEntity(oSession, oMissile, true);
                }
                else
                {
                    // The no-energy sound plays only on a client and only for an entity whose
                    // owner socket is not -1.
                    if (Globals.Inst().IAmTheServer == false && this.ParentEntity.OwnerSocketID != -1)
                        Globals.PlaySound("NoEnergy", ParentEntity.Location);
                }
            }
        }

        /// <summary>
        /// Cooldown is the rolled recharge time plus a damage penalty. With a 4 second recharge it
        /// is 4 seconds at full structure, 4 + 8 × 0.5 = 8 seconds at half structure, and 12
        /// seconds at zero structure.
        /// </summary>
        private double TimeBetweenShots()
        {
            // Unlike the plasma launcher, this cooldown does not consult chassis or module
            // property totals.
            return m_nRechargeTime + (8.0 * (1.0 - this.StructurePoints / this.MaxStructurePoints));
        }

        public override ArrayList GetHoverRenderText()
        {
            ArrayList aString = base.GetHoverRenderText();

            // When damage lengthens the cooldown, the raw recharge time follows in parentheses,
            // for example "Fires every 8.0 (4.0) seconds".
            aString.Add("Damage: " + m_nMinDamage.ToString("0") + " - " + m_nMaxDamage.ToString("0"));
            
            if (this.TimeBetweenShots() != m_nRechargeTime)
                aString.Add("Fires every " + this.TimeBetweenShots().ToString("0.0") + " (" + m_nRechargeTime.ToString("0.0") + ") seconds");
            else
                aString.Add("Fires every " + this.TimeBetweenShots().ToString("0.0") + " seconds");

            aString.Add("Costs " + m_nECostPerShot.ToString("0.0") + " per shot");

            return aString;
        }

        public override void KeyProcess(Session oSession, Microsoft.DirectX.DirectInput.Key oKey, bool bPressed)
        {
            base.KeyProcess(oSession, oKey, bPressed);

            // Only the player's own ship responds, matched by PKey. Key down on M fires at once
            // and sets the held flag so Advance keeps firing; key up clears it.
            if (oKey == Microsoft.DirectX.DirectInput.Key.M && Globals.Inst().OurShip != null && Globals.Inst().OurShip.PKey == ParentEntity.PKey)
            {
                if (bPressed == true)
                    Fire(oSession);

                m_bFiring = bPressed;
            }
        }

        public override bool MGridIsInUse(int nXOffset, int nYOffset)
        {
            // Occupies one column at x 0, rows 0, -1 and -2 relative to the module anchor.
            if ((nXOffset == 0 && nYOffset == 0) || (nXOffset == 0 && nYOffset == -1) || (nXOffset == 0 && nYOffset == -2))
                return true;
            else
                return false;
        }

        public override enumModuleType MGridTypeNeeded(int nXOffset, int nYOffset)
        {
            // The anchor cell (0,0) must be open space and the cells at y -1 and -2 must be weapon
            // slots. Any other offset reports CantBeUsed.
            if (nXOffset == 0 && nYOffset == 0)
                return enumModuleType.OpenSpace;
            else if (nXOffset == 0)
            {
                if (nYOffset == -1 || nYOffset == -2)
                    return enumModuleType.Weapon;
            }

            return enumModuleType.CantBeUsed;
        }

        public override DSSerialize Serialize(Session oSession)
        {
            DSSerialize oData = new DSSerialize();

            // Slot order must match DeSerialize: 0 holds the base module data, 1 the firing flag,
            // and 2 to 5 the rolled stats.
            oData.Set(0, base.Serialize(oSession));

            oData.Set(1, m_bFiring);
            oData.Set(2, m_nMinDamage);
            oData.Set(3, m_nMaxDamage);
            oData.Set(4, m_nRechargeTime);
            oData.Set(5, m_nECostPerShot);

            return oData;
        }

        public override void DeSerialize(Session oSession, DSSerialize oSerialize)
        {
            base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));

            // The firing flag is restored, so a launcher saved while held keeps firing after load
            // until something clears it.
            m_bFiring = oSerialize.GetBool(1);

            // Data below Version 2 keeps the field-initializer stats instead of reading slots 2 to
            // 5.
            if (oSerialize.Version >= 2)
            {
                m_nMinDamage = oSerialize.GetInt(2);
                m_nMaxDamage = oSerialize.GetInt(3);
                m_nRechargeTime = oSerialize.GetDouble(4);
                m_nECostPerShot = oSerialize.GetDouble(5);
            }
        }

        /// <summary>
        /// Lets other code start or stop continuous fire without a key press; Advance acts on the
        /// new value on its next tick.
        /// </summary>
        public bool Firing
        {
            set { m_bFiring = value; }
            get { return m_bFiring; }
        }

        public override enumModuleType ModuleType
        {
            get { return enumModuleType.Weapon; }
        }

        public override string Name
        {
            get
            {
                // Returns an empty string for any level other than the three listed.
                string strName = "";

                if (this.ItemLevel == enumItemLevel.Novice)
                    strName = "K4 Rocket";
                else if (this.ItemLevel == enumItemLevel.Advanced)
                    strName = "Neutreno Missile";
                else if (this.ItemLevel == enumItemLevel.Expert)
                    strName = "Fission Torpedo";
                
                return strName;
            }
        }
    }

    /// <summary>
    /// Fires projectiles outside the ship that hurt other entities on impact
    /// </summary>
    public class UrquanPlasmaLauncher : Module
    {
        /// <summary>
        /// Held-fire flag read by Advance each tick. DeSerialize always clears it.
        /// </summary>
        private bool m_bFiring;
        /// <summary>
        /// Starts at 30 seconds so the first shot can fire at once.
        /// </summary>
        private double m_nTimeSinceLastShot = 30.0;

        /// <summary>
        /// Used only when CreatedAsNewItem sees an unhandled level. DeSerialize always overwrites
        /// these from slots 2 to 5.
        /// </summary>
        private int m_nMinDamage = 40;
        private int m_nMaxDamage = 40;
        private double m_nRechargeTime = 0.5;   //how fast it shoots again
        private double m_nECostPerShot = 20.0;

        /// <summary>
        /// Always throws; the constructor that takes the parent entity must be used.
        /// </summary>
        public UrquanPlasmaLauncher()
        {
            throw (new Exception("Initializing module with wrong constructor."));
        }

        public UrquanPlasmaLauncher(ComplexEntity oParentEntity)
            : base()
        {
            this.ParentEntity = oParentEntity;

            // A 3 by 4 footprint, matching the block of x 0 to 2 and y 0 to -3 in MGridIsInUse.
            this.MGridWidth = 3;
            this.MGridHeight = 4;
            this.StructurePoints = 10.0;
            this.MaxStructurePoints = 10.0;

            this.PercentDamageRedux = 0.0;
            this.FixedDamageRedux = 0.0;

            this.Texture_Editor = "Plasma_Launcher";
            this.Texture_Space = "Plasma_Launcher";
        }

        public override void CreatedAsNewItem()
        {
            base.CreatedAsNewItem();

            if (this.ItemLevel == enumItemLevel.Novice)
            {
                m_nMinDamage = DSMisc.GetRnd(20, 40);
                m_nMaxDamage = m_nMinDamage + DSMisc.GetRnd(10, 20);
                // Recharge spreads ±0.2 around its base: a GetRnd() of 0.5 gives 0.2 - 0.2 + 0.5 =
                // 0.5 seconds. Cost is centred on 6, so a roll of 0.5 gives 6.
                m_nRechargeTime = (DSMisc.GetRnd() * (0.4)) - 0.2 + 0.5;
                m_nECostPerShot = (DSMisc.GetRnd() * 10) - 5 + 6;
            }
            else if (this.ItemLevel == enumItemLevel.Advanced)
            {
                m_nMinDamage = DSMisc.GetRnd(90, 110);
                m_nMaxDamage = m_nMinDamage + DSMisc.GetRnd(30, 60);
                // Advanced is centred on 0.3 seconds, faster than Novice, and costs around 30.
                m_nRechargeTime = (DSMisc.GetRnd() * (0.4)) - 0.2 + 0.3;
                m_nECostPerShot = (DSMisc.GetRnd() * 20) - 10 + 30;
            }
            else if (this.ItemLevel == enumItemLevel.Expert)
            {
                m_nMinDamage = DSMisc.GetRnd(150, 190);
                m_nMaxDamage = m_nMinDamage + DSMisc.GetRnd(50, 80);
                // Expert is centred on 0.1 and can go below zero, so Math.Max clamps it. A roll of
                // 0.1 gives 0.04 - 0.2 + 0.1 = -0.06, which is stored as 0.
                m_nRechargeTime = Math.Max(0.0, (DSMisc.GetRnd() * (0.4)) - 0.2 + 0.1);
                m_nECostPerShot = (DSMisc.GetRnd() * 50) - 25 + 120;
            }
        }

        public override ArrayList GetHoverRenderText()
        {
            ArrayList aString = base.GetHoverRenderText();

            aString.Add("Damage: " + m_nMinDamage.ToString("0") + " - " + m_nMaxDamage.ToString("0"));
            
            // The parenthesised raw value appears whenever the computed cooldown differs from it,
            // whether through damage, chassis totals or rate modifiers.
            if (this.TimeBetweenShots() != m_nRechargeTime)
                aString.Add("Fires every " + this.TimeBetweenShots().ToString("0.0") + " (" + m_nRechargeTime.ToString("0.0") + ") seconds");
            else
                aString.Add("Fires every " + this.TimeBetweenShots().ToString("0.0") + " seconds");

            aString.Add("Costs " + m_nECostPerShot.ToString("0.0") + " per shot");

            return aString;
        }

        public override void Advance(Session oSession, double nElapsedTime)
        {
            base.Advance(oSession, nElapsedTime);

            // Cooldown time accrues only while structure is above zero.
            if (this.StructurePoints > 0)
            {
                m_nTimeSinceLastShot += nElapsedTime;

                if (m_bFiring == true)
                {
                    this.Fire(oSession);
                }
            }
        }

        public void Fire(Session oSession)
        {
            // Plasma leaves at 300 plus the ship's velocity, five times the missile's launch
            // speed.
            double nPlasmaVel = 300;
            Microsoft.DirectX.Vector2 vUpperLeftCornerWorld = Vector2.Empty;
            Microsoft.DirectX.Vector2 vProjectileStartPos = Vector2.Empty;
            Microsoft.DirectX.Vector2 vProjectileStartWorld = Vector2.Empty;
            Zone oZone = null;
            // A projectile object is created on every call, but it is only added to a zone when
            // all the checks pass.
            UrquanPlasmaProjectile oPlasma = new UrquanPlasmaProjectile();

            if (this.ModuleIsAvailable() == true && this.CanLaunchProjectile() == true && m_nTimeSinceLastShot > TimeBetweenShots())
            {
                // The strict energy check and charge-before-spawn order are the same as in the
                // missile launcher.
                if (this.ParentEntity.GetEnergyAvailable() > this.m_nECostPerShot)
                {
                    this.ParentEntity.TakeEnergy(m_nECostPerShot);

                    vUpperLeftCornerWorld = this.GetUpperLeftCornerWorldPt();
                    // The start point is the horizontal centre of the module's top edge, before
                    // rotation into world space.
                    vProjectileStartPos = new Vector2((float)(vUpperLeftCornerWorld.X + ((this.MGridWidth / 2.0) * GraphicConstants.m_cGRID_WIDTH)), (float)vUpperLeftCornerWorld.Y);
                    vProjectileStartWorld = this.ParentEntity.GetRotatedWorldPt(vProjectileStartPos);
                    // Unlike the missile, the stored angle already includes the -π/2 offset, so
                    // the velocity uses it directly.
                    oPlasma.Angle = this.ParentEntity.Angle - (Math.PI / 2);
                    oPlasma.Vel = new Microsoft.DirectX.Vector2((float)(Math.Cos(oPlasma.Angle) * nPlasmaVel + this.ParentEntity.Vel.X), (float)(Math.Sin(oPlasma.Angle) * nPlasmaVel + this.ParentEntity.Vel.Y));
                    oPlasma.Pos = vProjectileStartWorld;
                    oPlasma.OwnerSocketID = this.ParentEntity.OwnerSocketID;
                    oPlasma.ImpactDamage = DSMisc.GetRnd(m_nMinDamage, m_nMaxDamage);
                    oPlasma.ExplodeDamage = 0;
                    oPlasma.Location.ZoneID = this.ParentEntity.Location.ZoneID;

                    m_nTimeSinceLastShot = 0.0;

                    oZone = oSession.Zones[ParentEntity.MostUpToDateLoc.ZoneID.ToString()];
                    oZone.AddEntity(oSession, oPlasma, true);                    
                }
                else
                {
                    if (Globals.Inst().IAmTheServer == false && this.ParentEntity.OwnerSocketID != -1)
                        Globals.PlaySound("NoEnergy", ParentEntity.Location);
                }
            }
        }

        /// <summary>
        /// Cooldown is (chassis recharge seconds + module recharge seconds) × (chassis rate percent
        /// + 1 + module rate percent). With no chassis and zero base totals, a 0.5 recharge at full
        /// structure gives 0.5 × 1 = 0.5; at half structure the module term becomes 0.5 + 7.5 =
        /// 8.0.
        /// </summary>
        private double TimeBetweenShots()
        {
            double nTimeBetweenShots = 0;
            double nRawStatPerc = 0;

            // Without a chassis, both chassis terms stay zero and only the module's own totals
            // count.
            if (Chassis != null)
            {
                nTimeBetweenShots = Chassis.GetPropertyTotal(enumEntProperties.Weapon_SecondsToRecharge, false);
                nRawStatPerc = Chassis.GetPropertyTotal(enumEntProperties.SpecialTraits_Wpn_RechargeRate_Prcnt, false);
            }

            nTimeBetweenShots += GetPropertyTotal(enumEntProperties.Weapon_SecondsToRecharge, false);
            // The added 1 makes the multiplier neutral when the rate totals are zero. A total of
            // -0.2 would cut the cooldown by 20 percent.
            nRawStatPerc += 1 + GetPropertyTotal(enumEntProperties.SpecialTraits_Wpn_RechargeRate_Prcnt, false);

            nTimeBetweenShots *= nRawStatPerc;

            return nTimeBetweenShots;
        }

        public override void KeyProcess(Session oSession, Microsoft.DirectX.DirectInput.Key oKey, bool bPressed)
        {
            base.KeyProcess(oSession, oKey, bPressed);

            // Same held-fire pattern as the missile launcher, on the Space key and only for the
            // player's own ship.
            if (oKey == Microsoft.DirectX.DirectInput.Key.Space && Globals.Inst().OurShip != null && Globals.Inst().OurShip.PKey == ParentEntity.PKey)
            {
                if (bPressed == true)
                    Fire(oSession);

                m_bFiring = bPressed;
            }
        }

        public override bool MGridIsInUse(int nXOffset, int nYOffset)
        {
            // The block spans x 0 to 2 and y 0 down to -3, twelve cells in all.
            if (nXOffset >= 0 && nXOffset <= 2 && nYOffset <= 0 && nYOffset >= -3)
                return true;
            else
                return false;
        }

        public override enumModuleType MGridTypeNeeded(int nXOffset, int nYOffset)
        {
            // Every cell in row 0 reports open space. Rows -1 to -3 within x 0 to 2 need weapon
            // slots.
            if (nYOffset == 0)
                return enumModuleType.OpenSpace;
            else if (nXOffset >= 0 && nXOffset <= 2 && nYOffset <= -1 && nYOffset >= -3)
                return enumModuleType.Weapon;
            else
                return enumModuleType.CantBeUsed;
        }

        /// <summary>
        /// For recharge queries, this adds the module's recharge time plus a penalty of up to 15
        /// seconds as structure drops. At 10 of 10 points the penalty is 0; at 5 of 10 it is 7.5.
        /// Other properties get only the base total.
        /// </summary>
        public override double GetPropertyTotal(enumEntProperties nPropertyToGet, bool bIncludeChildren)
        {
            double nValue = base.GetPropertyTotal(nPropertyToGet, bIncludeChildren);

            double nProperty = 0;

            if (nPropertyToGet == enumEntProperties.Weapon_SecondsToRecharge)
            {
                nProperty = m_nRechargeTime + (15.0 * (1.0 - (this.StructurePoints / this.MaxStructurePoints)));
            }

            nValue += nProperty;

            return nValue;
        }

        public override DSSerialize Serialize(Session oSession)
        {
            DSSerialize oData = new DSSerialize();

            // The slot layout is the same as the missile launcher's, 0 through 5.
            oData.Set(0, base.Serialize(oSession));

            oData.Set(1, m_bFiring);
            oData.Set(2, m_nMinDamage);
            oData.Set(3, m_nMaxDamage);
            oData.Set(4, m_nRechargeTime);
            oData.Set(5, m_nECostPerShot);

            return oData;
        }

        public override void DeSerialize(Session oSession, DSSerialize oSerialize)
        {
            base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));

            // Firing is never restored from data, so a loaded launcher stays idle until a key
            // press or the Firing property sets it. Slot 1 is written by Serialize but not read
            // here.
            m_bFiring = false;

            // There is no version check, so slots 2 to 5 are always read.
            m_nMinDamage = oSerialize.GetInt(2);
            m_nMaxDamage = oSerialize.GetInt(3);
            m_nRechargeTime = oSerialize.GetDouble(4);
            m_nECostPerShot = oSerialize.GetDouble(5);
        }

        public bool Firing
        {
            set { m_bFiring = value; }
            get { return m_bFiring; }
        }

        public override enumModuleType ModuleType
        {
            get { return enumModuleType.Weapon; }
        }

        public override string Name
        {
            get
            {
                string strName = "";

                if (this.ItemLevel == enumItemLevel.Novice)
                    strName = "Plasma Launcher";
                else if (this.ItemLevel == enumItemLevel.Advanced)
                    strName = "Plasma Cannon";
                else if (this.ItemLevel == enumItemLevel.Expert)
                    strName = "Molten Caster";

                return strName;
            }
        }
    }

    /// <summary>
    /// Shows other entities on screen in regards to how far away they are
    /// </summary>
    public class Radar : Module
    {
        /// <summary>
        /// After payment lapses, the radar waits at least this many seconds from the last payment
        /// before paying again.
        /// </summary>
        private const double m_cMINTIMEBETWEENENERGYCHECK = 2.0;

        /// <summary>
        /// True while energy is being paid each tick. Render only draws when it is set.
        /// </summary>
        private bool m_bEnergyBillPaid = false;
        /// <summary>
        /// Starts at the threshold so the first Advance with enough energy pays at once.
        /// </summary>
        private double m_nTimeSinceLastEnergyCheck = m_cMINTIMEBETWEENENERGYCHECK;

        public Radar()
        {
            throw (new Exception("Initializing module with wrong constructor."));
        }

        public Radar(ComplexEntity oParentEntity)
            : base()
        {
            this.ParentEntity = oParentEntity;
            this.MGridWidth = 1;
            this.MGridHeight = 1;
            this.StructurePoints = 10.0;
            this.MaxStructurePoints = 10.0;

            this.PercentDamageRedux = 0.0;
            this.FixedDamageRedux = 0.0;

            this.Texture_Editor = "Radar";
            this.Texture_Space = "";
        }

        public override void Advance(Session oSession, double nElapsedTime)
        {
            base.Advance(oSession, nElapsedTime);

            // The cost is 5 energy per second, charged per tick: a 0.1 second tick takes 0.5.
            m_nTimeSinceLastEnergyCheck += nElapsedTime;
            if (ParentEntity != null && ParentEntity.GetEnergyAvailable() >= (5.0 * nElapsedTime))
            {
                // Once paid, payment continues every tick. After a lapse it resumes only once 2
                // seconds have passed since the last payment; a lapse 0.5 seconds after paying
                // needs 1.5 seconds more.
                if (m_bEnergyBillPaid == true || m_nTimeSinceLastEnergyCheck >= m_cMINTIMEBETWEENENERGYCHECK)
                {
                    m_nTimeSinceLastEnergyCheck = 0.0;
                    m_bEnergyBillPaid = true;
                    ParentEntity.TakeEnergy((5.0 * nElapsedTime));
                }
            }
            else
                m_bEnergyBillPaid = false;
        }

        public override void Render(RenderSettings oRenderSettings, Chassis oParentChassis)
        {
            Microsoft.DirectX.Vector2 vCameraPos;
            System.Drawing.Rectangle oDestRect;
            Zone oZone;
            string strTextureName;
            // Screen pixel position of the radar centre; entity markers are offset from here.
            double nScreenXCenter = 85;
            double nScreenYCenter = 92;

            // Draws only in the HUD pass, while the energy bill is paid, for a living parent that
            // is the player's own ship, and while the radar has structure left.
            if (oRenderSettings.RenderType == enumRenderType.HUD && m_bEnergyBillPaid && !ParentEntity.IsDead
                && StructurePoints > 0 && ParentEntity == Globals.Inst().OurShip)            
            {
                // The "HUD" texture is drawn first, with an empty destination rectangle, before
                // any markers.
                Globals.Inst().GameEngine.RenderTexture2D("HUD", Rectangle.Empty, new Rectangle(0, 0, 0, 0), Vector2.Empty, 0.0, 0.0, false, Color.White.ToArgb());

                oZone = Globals.Inst().Session.Zones[ParentEntity.MostUpToDateLoc.ZoneID.ToString()];
                foreach (Entity oEnt in oZone.Entitys.Values)
                {
                    // The entity's offset from the parent ship, in world units.
                    vCameraPos = oEnt.Pos - oParentChassis.ParentEntity.Pos;

                    // Only visible, in-play entities within 3000 units on both axes are plotted.
                    if (oEnt.IsVisible == true && oEnt.IsInPlay == true && vCameraPos.X > -3000 && vCameraPos.X < 3000 && vCameraPos.Y > -3000 && vCameraPos.Y < 3000)
                    {
                        // World offsets scale by 0.01, so the ±3000 window maps to ±30 pixels. An
                        // entity 1500 to the right with a Y offset of -500 lands at (100, 87).
                        oDestRect = new Rectangle((int)(nScreenXCenter + (vCameraPos.X * 0.01)), (int)(nScreenYCenter + (vCameraPos.Y * 0.01)), 4, 4);

                        // GetType() is compared exactly, so subclasses of ComplexEntity or Portal
                        // fall through to the EntityType checks.
                        if (oEnt.GetType() == typeof(ComplexEntity))
                            strTextureName = "Radar_Marker_Player";
                        else if (oEnt.GetType() == typeof(Portal))
                        {
                            strTextureName = "Radar_Marker_Portal";
                            // Portals get a larger 6 by 6 marker.
                            oDestRect.Width = 6;
                            oDestRect.Height = 6;
                        }
                        else if (oEnt.EntityType == enumEntityType.Monster)
                            strTextureName = "Radar_Marker_Shagot";
                        else if (oEnt.EntityType == enumEntityType.Astrological)
                            strTextureName = "Radar_Marker_Asteroid";
                        else
                            strTextureName = "";

                        // Entities that match none of the types get no marker.
                        if (strTextureName.Length > 0)
                            Globals.Inst().GameEngine.RenderTexture2D(strTextureName, Rectangle.Empty, oDestRect, Vector2.Empty, 0.0, 0.0, false, Color.White.ToArgb());
                    }
                }
            }
        }

        public override bool MGridIsInUse(int nXOffset, int nYOffset)
        {
            return nXOffset == 0 && nYOffset == 0;
        }

        public override enumModuleType MGridTypeNeeded(int nXOffset, int nYOffset)
        {
            // The single anchor cell must be a HUD slot.
            if (MGridIsInUse(nXOffset, nYOffset) == true)
                return enumModuleType.HUD;
            else
                return enumModuleType.CantBeUsed;
        }

        public override DSSerialize Serialize(Session oSession)
        {
            DSSerialize oData = new DSSerialize();

            // Only base data is saved. The payment state rebuilds itself in Advance.
            oData.Set(0, base.Serialize(oSession));

            return oData;
        }

        public override void DeSerialize(Session oSession, DSSerialize oSerialize)
        {
            base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
        }

        public override enumModuleType ModuleType
        {
            get { return enumModuleType.HUD; }
        }
    }

    /// <summary>
    /// Makes entity see-through
    /// </summary>
    public class CloakingDevice : Module
    {
        /// <summary>
        /// States cycle Uncloaked, Cloaking, Cloaked, UnCloaking and back. The C key can reverse a
        /// transition midway.
        /// </summary>
        private enum enumCloakingStatus
        {
            Uncloaked = 0,
            Cloaking = 1,
            Cloaked = 2,
            UnCloaking = 3
        }

        private enumCloakingStatus m_nStatus;
        /// <summary>
        /// Runs from 0 (visible) to 1 (fully cloaked). The transition speed sets how fast it moves,
        /// and it drives the tint and transparency in PreRenderRenderSettingsChange.
        /// </summary>
        private double m_nPercentCloaking;
        /// <summary>
        /// These flags make each cloak and decloak sound play once per transition. Each is cleared
        /// when its transition completes.
        /// </summary>
        private bool m_bHavePlayedCloakingSound = false;
        private bool m_bHavePlayedDeCloakingSound = false;

        public CloakingDevice()
        {
            throw (new Exception("Initializing module with wrong constructor."));
        }

        public CloakingDevice(ComplexEntity oParentEntity)
            : base()
        {
            this.ParentEntity = oParentEntity;

            this.MGridWidth = 2;
            this.MGridHeight = 2;
            this.StructurePoints = 10.0;
            this.MaxStructurePoints = 10.0;
            
            this.PercentDamageRedux = 0.0;
            this.FixedDamageRedux = 0.0;

            this.Texture_Editor = "CloakingDevice";
            this.Texture_Space = "";
        }

        public override void Advance(Session oSession, double nElapsedTime)
        {
            // The tick's energy need is the per-second need times the tick length, computed before
            // base.Advance runs.
            double nEnergyNeeds = this.GetCloakingEnergyNeeds() * nElapsedTime;

            base.Advance(oSession, nElapsedTime);

            // A dead parent or destroyed module forces UnCloaking from any state but Uncloaked, on
            // every tick.
            if (m_nStatus != enumCloakingStatus.Uncloaked && (ParentEntity.IsDead || this.StructurePoints <= 0))
                m_nStatus = enumCloakingStatus.UnCloaking;

            if (m_nStatus == enumCloakingStatus.Cloaking || m_nStatus == enumCloakingStatus.Cloaked)
            {
                // Energy must strictly exceed the tick's need; otherwise the cloak starts
                // dropping.
                if (ParentEntity.GetEnergyAvailable() > nEnergyNeeds)
                    ParentEntity.TakeEnergy(nEnergyNeeds);
                else
                {
                    if (Globals.Inst().IAmTheServer == false)
                        Globals.PlaySound("NoEnergy", ParentEntity.Location);

                    m_nStatus = enumCloakingStatus.UnCloaking;
                }
            }

            if (m_nStatus == enumCloakingStatus.Cloaking)
            {
                if (m_bHavePlayedCloakingSound == false && Globals.Inst().IAmTheServer == false)
                {
                    m_bHavePlayedCloakingSound = true;
                    Globals.PlaySound("CloakingDevice_Cloak", ParentEntity.Location);
                }

                // Speed equals the structure fraction, so at full structure a full cloak takes 1
                // second and at half structure 2 seconds.
                m_nPercentCloaking += this.GetCloakingSpeedChange() * nElapsedTime;

                // The value clamps at 1 and the state moves to Cloaked, ready for the next cloak
                // sound.
                if (m_nPercentCloaking >= 1)
                {
                    m_nPercentCloaking = 1;
                    m_nStatus = enumCloakingStatus.Cloaked;
                    m_bHavePlayedCloakingSound = false;
                }
            }
            else if (m_nStatus == enumCloakingStatus.UnCloaking)
            {
                if (m_bHavePlayedDeCloakingSound == false && Globals.Inst().IAmTheServer == false)
                {
                    m_bHavePlayedDeCloakingSound = true;
                    Globals.PlaySound("CloakingDevice_DeCloak", ParentEntity.Location);
                }

                m_nPercentCloaking -= this.GetCloakingSpeedChange() * nElapsedTime;


                // The value clamps at 0 and the state moves to Uncloaked, ready for the next
                // decloak sound.
                if (m_nPercentCloaking <= 0)
                {
                    m_nPercentCloaking = 0;
                    m_nStatus = enumCloakingStatus.Uncloaked;
                    m_bHavePlayedDeCloakingSound = false;
                }
            }

            // Only the fully Cloaked state hides the entity. During both transitions it stays
            // visible.
            if (m_nStatus == enumCloakingStatus.Cloaked)
                this.ParentEntity.IsVisible = false;
            else
                this.ParentEntity.IsVisible = true;
        }

        private double GetCloakingSpeedChange()
        {
            return 1 * (this.StructurePoints / this.MaxStructurePoints);
        }

        private double GetCloakingEnergyNeeds()
        {
            // The per-second drain is 50 + mass/40 + 300 × damage fraction. A 2000-mass ship at
            // full structure pays 50 + 50 = 100; at half structure it pays 100 + 150 = 250.
            return 50.0 + ParentEntity.GetPropertyTotal(enumEntProperties.Structure_Mass) / 40.0 + 300 * (1.0 - (this.StructurePoints / this.MaxStructurePoints));
        }

        public override void PreRenderRenderSettingsChange(RenderSettings oRenderSettings)
        {
            base.PreRenderRenderSettingsChange(oRenderSettings);

            // When fully cloaked, the player's own ship is drawn red at half transparency, and any
            // other ship is fully transparent.
            if (m_nStatus == enumCloakingStatus.Cloaked)
            {
                if (Globals.Inst().OurShip != null && ParentEntity.PKey == Globals.Inst().OurShip.PKey)
                {
                    oRenderSettings.BaseDrawColor = System.Drawing.Color.Red;
                    oRenderSettings.PercentTransparent = 0.5;
                }
                else
                    oRenderSettings.PercentTransparent = 1.0;
            }
            else if (m_nStatus != enumCloakingStatus.Uncloaked)
            {
                if (m_nPercentCloaking > 0 && m_nPercentCloaking < 0.3)
                {
                    // Below 0.3 the tint fades from white to blue. At 0.15, red and green are
                    // (0.15 / 0.3) × 255 truncated to 127, giving (127, 127, 255).
                    oRenderSettings.BaseDrawColor = System.Drawing.Color.FromArgb((int)((0.3 - m_nPercentCloaking) / 0.3 * 255.0), (int)((0.3 - m_nPercentCloaking) / 0.3 * 255.0), 255);
                }
                else if(m_nPercentCloaking > 0.3)
                {
                    // Above 0.3 the colour is pure blue and transparency rises linearly toward 1;
                    // at 0.65 it is 0.35 / 0.7 = 0.5. At exactly 0 or 0.3, neither branch changes
                    // the settings.
                    oRenderSettings.BaseDrawColor = System.Drawing.Color.FromArgb(0, 0, 255);
                    oRenderSettings.PercentTransparent = (m_nPercentCloaking - 0.3) / 0.7;
                }
            }
        }

        /// <param name="bPressed">True = KeyDown, false = Keyup</param>
        public override void KeyProcess(Session oSession, Microsoft.DirectX.DirectInput.Key oKey, bool bPressed)
        {
            base.KeyProcess(oSession, oKey, bPressed);

            // Only key down toggles; key up is ignored. Cloaking or Cloaked switches to
            // UnCloaking, and Uncloaked or UnCloaking switches to Cloaking.
            if (oKey == Microsoft.DirectX.DirectInput.Key.C)
            {
                if (bPressed == true)
                {
                    if (m_nStatus == enumCloakingStatus.Cloaked || m_nStatus == enumCloakingStatus.Cloaking)
                        m_nStatus = enumCloakingStatus.UnCloaking;
                    else
                        m_nStatus = enumCloakingStatus.Cloaking;
                }
            }
        }

        public override bool MGridIsInUse(int nXOffset, int nYOffset)
        {
            // A 2 by 2 block at x 0 to 1 and y 0 to -1.
            if ((nXOffset == 0 && nYOffset == 0) || (nXOffset == 0 && nYOffset == -1) ||
                (nXOffset == 1 && nYOffset == 0) || (nXOffset == 1 && nYOffset == -1))
                return true;
            else
                return false;
        }

        public override enumModuleType MGridTypeNeeded(int nXOffset, int nYOffset)
        {
            // All four cells need slots of type Other.
            if (MGridIsInUse(nXOffset, nYOffset) == true)
                return enumModuleType.Other;
            else
                return enumModuleType.CantBeUsed;
        }

        public override DSSerialize Serialize(Session oSession)
        {
            DSSerialize oData = new DSSerialize();

            oData.Set(0, base.Serialize(oSession));

            // The status is stored as an int and read back by a cast, so the enum values must stay
            // fixed. The sound flags are not saved.
            oData.Set(1, (int)m_nStatus);
            oData.Set(2, m_nPercentCloaking);

            return oData;
        }

        public override void DeSerialize(Session oSession, DSSerialize oSerialize)
        {
            base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));

            m_nStatus = (enumCloakingStatus)oSerialize.GetInt(1);
            m_nPercentCloaking = oSerialize.GetDouble(2);
        }

        public override enumModuleType ModuleType
        {
            get { return enumModuleType.Other; }
        }
    }
}
