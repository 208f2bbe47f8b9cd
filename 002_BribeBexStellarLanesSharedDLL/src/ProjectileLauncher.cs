/*
 * Fires projectile entities of a configurable type into the parent ship's zone. Key presses from
 * the local player's ship set a firing flag. Advance adds up the time since the last shot and,
 * while the flag is set, calls Fire every tick. Fire lets a shot out only when the module has
 * structure, the recharge interval has passed, an optional cap on live shots allows it and the
 * parent has the energy. The interval comes from TimeBetweenShots, which combines chassis and
 * module property totals. This class's GetPropertyTotal override adds the base recharge time and a
 * damage penalty to those totals.
 */
using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.Direct3DX;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
    public class ProjectileLauncher : Module
    {
        /// <summary>
        /// Set while the launch key is held; Advance keeps calling Fire while it is true, and
        /// DeSerialize always clears it.
        /// </summary>
        bool m_bFiring;
        /// <summary>
        /// Instantiated with Activator.CreateInstance and cast to Projectile, so it needs a public
        /// parameterless constructor and must derive from Projectile.
        /// </summary>
        Type m_oProjectileType;
        //come out from it's current direction, 0 means straight out, PI == 180 out the back
        double m_nLaunchAngle; //measured in radians
        double m_nLaunchVel;  //measured in pixels per second
        double m_nExplodingDamage;
        double m_nMinDamage;
        double m_nMaxDamage;
        double m_nTimeSinceLastShot = 30.0;  //so it's instantly ready
        /// <summary>
        /// Base seconds between shots; GetPropertyTotal adds it to the Weapon_SecondsToRecharge
        /// total, so it is the interval at full structure when every other total is zero.
        /// </summary>
        double m_nRechargeTime = .5;
        /// <summary>
        /// Extra seconds added in proportion to lost structure: this value times (1 -
        /// StructurePoints / MaxStructurePoints).
        /// </summary>
        double m_nRechargeTimeDamagePenalty = 15;
        /// <summary>
        /// Energy taken from the parent per shot; the parent must have strictly more than this for
        /// a shot to go out.
        /// </summary>
        double m_nECostPerShot = 20;
        /// <summary>
        /// Cap on this launcher's live projectiles; 0 means no cap, and the tracking list then
        /// stays empty.
        /// </summary>
        int m_nMaximumShotsOnScreen;
        /// <summary>
        /// Projectiles fired by this launcher; Fire prunes the dead ones and the ones no longer in
        /// the zone before counting.
        /// </summary>
        ArrayList m_oShotsOnScreen = new ArrayList();

        /// <summary>
        /// Key that KeyProcess listens for; subclasses may replace it.
        /// </summary>
        Key m_oLaunchKey= Key.Space;
       
        public ProjectileLauncher()
		{

		}

        #region Overridden Functions

        /// <summary>
        /// Appends damage range, effective fire interval and energy cost to the base hover text;
        /// when the interval differs from the base recharge time, the base appears in brackets,
        /// e.g. an effective 8.0 with a base of 0.5 reads "Fires every 8.0 (0.5) seconds".
        /// </summary>
        public override ArrayList GetHoverRenderText()
        {
            ArrayList oResultList;

            oResultList = base.GetHoverRenderText();
            oResultList.Add("Damage: " + m_nMinDamage.ToString("0") + " - " + m_nMaxDamage.ToString("0"));
            if (TimeBetweenShots() != m_nRechargeTime) oResultList.Add("Fires every " + TimeBetweenShots().ToString("0.0") + " (" + m_nRechargeTime.ToString("0.0") + ") seconds");
            else oResultList.Add("Fires every " + TimeBetweenShots().ToString("0.0") + " seconds");
            oResultList.Add("Costs " + m_nECostPerShot.ToString("0.0") + " per shot");
            return oResultList;
        }


        /// <summary>
        /// Recharge time only builds up while the module has structure left; a held key makes Fire
        /// run every tick, and Fire itself decides whether a shot goes out.
        /// </summary>
        public override void Advance(Session oSession, double nElapsedTime)
        {
            base.Advance(oSession, nElapsedTime);
            if (StructurePoints > 0)
            {
                m_nTimeSinceLastShot += nElapsedTime;

                if (m_bFiring)
                {
                    Fire(oSession);
                }
            }
        }

        public void Fire(Session oSession)
        {
            Vector2 nModuleCorner, nOffset, nStart;
            Projectile oProjectile =null ;
            Zone oUpdateZone = null;
            int nTotalTimeLeft=0;

            // The zone is looked up from the parent's most up-to-date location, and the same zone
            // later receives the new projectile.
            oUpdateZone = oSession.Zones[ParentEntity.MostUpToDateLoc.ZoneID.ToString()];
            //go through list, remove any dead/inactive projectiles and count the ones shot/active
            for (int i = 0; i < m_oShotsOnScreen.Count; i++)
            {
                if (i >= m_oShotsOnScreen.Count) break;
                oProjectile = (Projectile)m_oShotsOnScreen[i];
                // A projectile counts as gone once it is dead or its key is no longer in the
                // zone's entity table; removing it and stepping i back keeps the next element from
                // being skipped, and every survivor adds one to nTotalTimeLeft.
                if (oProjectile.IsDead || !oUpdateZone.Entitys.ContainsKey(oProjectile.PKey))
                {
                    m_oShotsOnScreen.RemoveAt(i);
                    i--;
                }
                else nTotalTimeLeft++;
            }

            // Firing needs the parent alive, structure left and strictly more time since the last
            // shot than TimeBetweenShots; the shot cap and energy are checked next.
            if (!ParentEntity.IsDead && StructurePoints > 0 &&
                m_nTimeSinceLastShot > TimeBetweenShots())
            {
                // nTotalTimeLeft holds the live-shot count from the loop above; with a cap of 6
                // and 6 live shots nothing fires.
                if (m_nMaximumShotsOnScreen == 0 || nTotalTimeLeft < m_nMaximumShotsOnScreen)
                {
                    if (base.ParentEntity.GetEnergyAvailable() > m_nECostPerShot)
                    {
                        // From here the shot is committed: energy is taken first, then the
                        // projectile is built, aimed at the ship angle minus PI/2 plus
                        // LaunchAngle, and given LaunchVel along that angle plus the ship's own
                        // velocity.
                        base.ParentEntity.TakeEnergy(m_nECostPerShot);
                        //create objects
                        oProjectile = (Projectile)Activator.CreateInstance(m_oProjectileType);

                        //position it
                        //upper left corner of launcher grid square, including x,y offsets
                        //from all previous grid squares
                        nModuleCorner = GetUpperLeftCornerWorldPt();

                        //now offset the vector to the middle of the launcher next to the actual ship
                        nOffset = new Vector2((float)(nModuleCorner.X + ((MGridWidth / 2.0) * GraphicConstants.m_cGRID_WIDTH)), (float)nModuleCorner.Y);
                        //now rotate that offset. since the offset isn't relative to the 'center',
                        //all rotations are a datum of that offset (instead of around a relative center.)
                        nStart = ParentEntity.GetRotatedWorldPt(nOffset);
                         //finalize settings
                        oProjectile.Angle = ParentEntity.Angle - (Math.PI / 2.0) + LaunchAngle;
                        
                        //projectile velocity = the direction it's launched(our current direction+desired offset from there) * velocity + ship's current velocity
                        oProjectile.Vel = new Vector2((float)((Math.Cos(oProjectile.Angle) * LaunchVel) + ParentEntity.Vel.X),
                                                     (float)((Math.Sin(oProjectile.Angle) * LaunchVel) + ParentEntity.Vel.Y));
                        // The start point is the middle of the launcher's top edge, rotated with
                        // the ship by GetRotatedWorldPt.
                        oProjectile.Pos = nStart;
                        // Zone, owner socket and damage values are copied from the parent and this
                        // launcher so the projectile shares the ship's zone and owner.
                        oProjectile.Location.ZoneID = ParentEntity.Location.ZoneID;
                        oProjectile.OwnerSocketID = ParentEntity.OwnerSocketID;
                        oProjectile.ImpactDamageMin = MinDamage;
                        oProjectile.ImpactDamageMax = MaxDamage;
                        oProjectile.ExplodingDamage = ExplodingDamage;
                        // Resetting the timer starts the next recharge; a failed energy check
                        // leaves it alone, so a later tick can retry at once.
                        m_nTimeSinceLastShot = 0;
                        //Add to zonelist
                        oUpdateZone.AddEntity(oSession, oProjectile, true);
                        // Shots are tracked only when a cap is set, so an uncapped launcher keeps
                        // no references to its shots.
                        if (m_nMaximumShotsOnScreen != 0)
                            m_oShotsOnScreen.Add(oProjectile);
                    }
                   
                    else //insufficient energy
                    {
                        //the server doesn't make the noise, and only owned ships make it
                        if (!Globals.Inst().IAmTheServer && (this.ParentEntity.OwnerSocketID != -1))
                        {
                            // Plays on every blocked attempt that reaches the energy check, which
                            // while the key is held can be every tick.
                            Globals.PlaySound("NoEnergy", ParentEntity.Location);
                        }
                    } 
                }
            }
        }

        /// <summary>
        /// value in seconds
        /// </summary>
        /// <returns></returns>
        private double TimeBetweenShots()
        {
            // Adds the chassis and module Weapon_SecondsToRecharge totals and multiplies them by 1
            // plus the chassis and module recharge-rate totals; with a module total of 0.5, a
            // module rate of 0.2 and no chassis the interval is 0.5 * 1.2 = 0.6 seconds.
            double nTimeBetweenShots = 0;
            double nRate = 0;
            // Without a chassis only the module's own totals count.
            if (Chassis != null)
            {
                // Get generic property time between shots from chassis (turret trait)
                nTimeBetweenShots = Chassis.GetPropertyTotal(enumEntProperties.Weapon_SecondsToRecharge, false);

                nRate = Chassis.GetPropertyTotal(enumEntProperties.SpecialTraits_Wpn_RechargeRate_Prcnt, false);
            }

            // Get time between shots from module
            nTimeBetweenShots += GetPropertyTotal(enumEntProperties.Weapon_SecondsToRecharge, false);
            nRate += 1 + GetPropertyTotal(enumEntProperties.SpecialTraits_Wpn_RechargeRate_Prcnt, false);

            nTimeBetweenShots *= nRate;

            return nTimeBetweenShots;
        }

        public override void KeyProcess(Session oSession, Key oKey, bool bPressed)
        {
            base.KeyProcess(oSession, oKey, bPressed);
            // Reacts only when the parent is the local player's ship; a press fires at once, then
            // the flag keeps Advance firing until the key is released.
            if (oKey == m_oLaunchKey && Globals.Inst().OurShip!=null && Globals.Inst().OurShip.PKey == this.ParentEntity.PKey)
            {
                if (bPressed) Fire(oSession);
                m_bFiring = bPressed;
            }
        }

        public override double GetPropertyTotal(enumEntProperties nPropertyToGet, bool bIncludeChildren)
        {
            double nResult = base.GetPropertyTotal(nPropertyToGet, bIncludeChildren);
            double nPenalty = 0;

            // The penalty is added only for the recharge property, so that total includes
            // m_nRechargeTime; with the defaults a structure ratio of 0.5 gives 0.5 + 15 * 0.5 =
            // 8.0 seconds.
            if (nPropertyToGet == enumEntProperties.Weapon_SecondsToRecharge)
            {
                // This module is slow when it's damaged.
                nPenalty = m_nRechargeTime+(m_nRechargeTimeDamagePenalty * (1 - (StructurePoints / MaxStructurePoints)));
            }

            return nResult + nPenalty;

        }

        #endregion


        /// <summary>
        /// Slot numbers must match DeSerialize, and slot 0 holds the base module's data; launch
        /// angle, velocity, projectile type, shot cap and key are not written, so after DeSerialize
        /// they keep whatever values the instance already had.
        /// </summary>
        public override DSSerialize Serialize(Session oSession)
        {
            DSSerialize oSerialize = new DSSerialize();

            oSerialize.Set(0, base.Serialize(oSession));
            oSerialize.Set(1, m_bFiring);
            oSerialize.Set(2, m_nMinDamage);
            oSerialize.Set(3, m_nMaxDamage);
            oSerialize.Set(4, m_nExplodingDamage);
            oSerialize.Set(5, m_nRechargeTime);
            oSerialize.Set(6, m_nRechargeTimeDamagePenalty);
            oSerialize.Set(7, m_nECostPerShot);
            return oSerialize;
        }

        public override void DeSerialize(Session oSession, DSSerialize oSerialize)
        {
            base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
            // Slot 1 is written by Serialize but never read back, so firing always restarts as
            // off.
            m_bFiring = false;//just to be safe
            m_nMinDamage = oSerialize.GetDouble(2);
            m_nMaxDamage = oSerialize.GetDouble(3);
            m_nExplodingDamage = oSerialize.GetDouble(4);
            m_nRechargeTime = oSerialize.GetDouble(5);
            m_nRechargeTimeDamagePenalty = oSerialize.GetDouble(6);
            m_nECostPerShot = oSerialize.GetDouble(7);
        }
       
        #region Properties

        //Action Properties
        public bool Firing
        {
            get { return m_bFiring; }
            set { m_bFiring = value; }
        }
		public override enumModuleType ModuleType
		{
			get
			{
				return enumModuleType.Weapon;
			}
		}

        //Weapon Properties
        public double MinDamage
        {
            get { return m_nMinDamage; }
            set { m_nMinDamage = value; }
        }
        public double MaxDamage
        {
            get { return m_nMaxDamage; }
            set { m_nMaxDamage = value; }
        }
        public double ExplodingDamage
        {
            get { return m_nExplodingDamage; }
            set { m_nExplodingDamage = value; }
        }
        public double RechargeTime
        {
            get { return m_nRechargeTime; }
            set { m_nRechargeTime = value; }
        }

        public double RechargeTimeDamagePenalty
        {
            get { return m_nRechargeTimeDamagePenalty; }
            set { m_nRechargeTimeDamagePenalty = value; }
        }


        public double ECostPerShot
        {
            get { return m_nECostPerShot; }
            set { m_nECostPerShot = value; }
        }

        //ProjectileType
        public Type ProjectileType
        {
            get { return m_oProjectileType; }
            set { m_oProjectileType = value; }
        }

        public double LaunchAngle
        {
            get { return m_nLaunchAngle; }
            set { m_nLaunchAngle = value; }
        }

        public double LaunchVel
        {
            get { return m_nLaunchVel; }
            set { m_nLaunchVel = value; }
        }

        public int MaximumShotsOnScreen
        {
            get { return m_nMaximumShotsOnScreen; }
            set { m_nMaximumShotsOnScreen = value; }
        }

        public Key LaunchKey
        {
            get { return m_oLaunchKey; }
            set { m_oLaunchKey = value; }
        }

        #endregion



    }
}
