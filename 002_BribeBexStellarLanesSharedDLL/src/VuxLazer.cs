/*
 * A beam weapon that, while Space is held, switches on a straight beam for a short fixed time and
 * drains energy per second while firing or lit. On each tick it is lit, the beam damages the
 * nearest enemy entity it crosses. Advance drives everything: it turns the beam off when firing
 * stops or the on-time has passed, takes energy, and calls ActivateLazer to relight it once the
 * recharge interval has passed. It then calls CheckForLazerDamage and AdvanceSound.
 * CheckForLazerDamage stores the hit distance that LazerLen and Render use to cut the drawn beam
 * at the target.
 */
using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.Direct3DX;

using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
    public class VuxLazer : Module
    {
		/// <summary>
		/// Starts large so the first activation is not held back by the recharge interval.
		/// </summary>
		private double m_nTimeSinceLastShot = 30; //should start out ready to charge
        /// <summary>
        /// Starting above 0.25 makes the first lit tick run a full target scan.
        /// </summary>
        private double m_nTimeSinceLastDamageCheck = 30;
        /// <summary>
        /// Also used as the editor texture name in the constructor.
        /// </summary>
        private const string m_cLAZER_FIRING_SOUNDKEY = "Vux_Lazer";
        private const string m_cLAZER_HITTING_SOUNDKEY = "Vux_LazerHit";
        /// <summary>
        /// Checked against the engine's AppTime, not against summed elapsed time.
        /// </summary>
        private const double m_cLAZERONTIME = 0.339;  //how long after it fires it stays on
        /// <summary>
        /// Full beam length in world units, used when nothing is hit and as the length of the
        /// hit-test segment.
        /// </summary>
        private const double m_cLAZERLEN = 384;
        /// <summary>
        /// AppTime at which the beam last lit; Advance compares against it to enforce the on-time.
        /// </summary>
        private double m_nTimeLazerTurnedOn;
        /// <summary>
        /// True while the beam is lit; drawing, damage and the looping sound all depend on it,
        /// while m_bFiring only tracks the key.
        /// </summary>
        private bool m_bLazerOn;
        private bool m_bFiring;
        private double m_nMinDamage;
        private double m_nMaxDamage;
        /// <summary>
        /// Spent per second of firing, since Advance multiplies it by the elapsed time.
        /// </summary>
        private double m_nECostPerShot = 5;
        /// <summary>
        /// Handle of the looping firing sound, -1 until one has been started.
        /// </summary>
        private int m_nLazerFiringSoundIndex = -1;
        /// <summary>
        /// Target kept between full scans so the ticks in between re-test only this one entity.
        /// </summary>
        private Entity m_oLazerCurrentTarget;
        /// <summary>
        /// Distance from the beam start to the last hit plus 0.1, or 0 when nothing is hit;
        /// LazerLen turns 0 into the full length.
        /// </summary>
        private double m_nLazerDistance;
       
        #region Construction Functions

        public VuxLazer()
        {
            // Only the constructor taking the parent entity sets the module up; this one throws.
            throw new Exception("Initializing module with wrong constructor.");
        }
        public VuxLazer (ComplexEntity oParentEntity)
        {
            this.ParentEntity = oParentEntity;
            // Three grid cells wide and five tall, matching MGridIsInUse.
            MGridWidth = 3;
            MGridHeight = 5;
            StructurePoints = 10;
            MaxStructurePoints = 10;
            PercentDamageRedux = 0;
            FixedDamageRedux = 0;
			Texture_Editor = m_cLAZER_FIRING_SOUNDKEY;
        }
        public override void CreatedAsNewItem()
        {
            base.CreatedAsNewItem();
            if (ItemLevel == enumItemLevel.Normal)
            {
                // Centre values with a random spread: a factor of 0.5 gives a min of 1, a max of 5
                // and a cost of 45; min and max come from separate rolls.
                m_nMinDamage = 1 + (DSMisc.GetRnd() * 10) - 5;
                m_nMaxDamage = 5 + (DSMisc.GetRnd() * 10) - 5;
                m_nECostPerShot = (DSMisc.GetRnd() * 10) - 5 + 45;
            }
            else if (ItemLevel == enumItemLevel.Advanced)
            {
                m_nMinDamage = 15 + (DSMisc.GetRnd() * 30) - 15;
                m_nMaxDamage = 20 + (DSMisc.GetRnd() * 30) - 15;
                m_nECostPerShot = (DSMisc.GetRnd() * 30) - 15 + 100;
                // Only Advanced and Expert items roll a minimum level here.
                MinLevel = DSMisc.GetRnd(4,6);
            }
            else if (ItemLevel == enumItemLevel.Expert)
            {
                m_nMinDamage = 35 + (DSMisc.GetRnd() * 50) - 25;
                m_nMaxDamage = 60 + (DSMisc.GetRnd() * 50) - 25;
                m_nECostPerShot = (DSMisc.GetRnd() * 50) - 25 + 210;
                MinLevel = DSMisc.GetRnd(8, 10);
            }
        }
        #endregion

        #region Public interface

        public override ArrayList GetHoverRenderText()
        {
            ArrayList oResultList;

            oResultList = base.GetHoverRenderText();
            // Shows the damage range and energy cost but no fire interval.
            oResultList.Add("Damage: " + m_nMinDamage.ToString("0") + " - " + m_nMaxDamage.ToString("0"));
            oResultList.Add("Costs " + m_nECostPerShot.ToString("0.0") + " per shot");
            return oResultList;
        }


        public override void Render(RenderSettings oRenderSettings, Chassis oParentChassis)
        {
            LoadedTexture oLoadedTexture = null;
            Vector2 nModuleCorner = Vector2.Empty;
            Rectangle oRectangle = Rectangle.Empty;
            Rectangle oDestRect = Rectangle.Empty;
            string sLazerTexture = "Vux_Beam";

            // Draws only in the above-ship pass, outside the editor, while the module is available
            // and the beam is lit.
            if (oRenderSettings.RenderType == enumRenderType.AboveShip &&
                oRenderSettings.InGameScreen != enumGameScreen.Editor && ModuleIsAvailable() && m_bLazerOn)
            {
                oLoadedTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sLazerTexture);
                nModuleCorner = GetUpperLeftCornerWorldPt();
                // Centres the texture on the middle of the three columns (1.5 grid widths from the
                // left edge) and raises the top by the beam length, so the rectangle runs from the
                // tip down to the module's top edge.
                nModuleCorner.X += (float)((GraphicConstants.m_cGRID_WIDTH * 1.5) - (oLoadedTexture.Size.X / 2));
                nModuleCorner.Y -= (float)this.LazerLen();
                Vector2 nRenderPt = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, nModuleCorner);

                Vector2 nChassisCenterScreenPt = this.ParentEntity.BaseChassis.GetCenterWorldPt();
                nChassisCenterScreenPt = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, nChassisCenterScreenPt);

                // The chassis centre relative to the beam's top-left in screen space, passed with
                // the ship angle to the draw call so the beam turns with the ship.
                Vector2 nOffset = nChassisCenterScreenPt - nRenderPt;

                // Width and length are both scaled by zoom; the length follows LazerLen, so a beam
                // that hits something stops at the target.
                oDestRect = new Rectangle((int)nRenderPt.X, (int)nRenderPt.Y, (int)(oLoadedTexture.Size.X * oRenderSettings.ZoomLevel), (int)(LazerLen() * oRenderSettings.ZoomLevel));

                Globals.Inst().GameEngine.RenderTexture2D(sLazerTexture, Rectangle.Empty, oDestRect, nOffset,
						this.ParentEntity.Angle, oRenderSettings.PercentTransparent, false, oRenderSettings.BaseDrawColor.ToArgb());
            }
        }


        public override void Advance(Session oSession, double nElapsedTime)
        {
            base.Advance(oSession, nElapsedTime);

            //Make sure object is still alive or if it's been on too long
            if (ModuleIsAvailable())
            {
                // The beam goes off when the key is released or once more than m_cLAZERONTIME
                // seconds of AppTime have passed since it lit; if the key stays held,
                // ActivateLazer can relight it only after the recharge interval, counted from that
                // lighting.
                if ((!m_bFiring ||
				   (Globals.Inst().GameEngine.AppTime - m_nTimeLazerTurnedOn) > m_cLAZERONTIME))
                {
                    m_bLazerOn = false;
                }

                // Both timers run only while the module is available.
                this.m_nTimeSinceLastShot += nElapsedTime;
                m_nTimeSinceLastDamageCheck += nElapsedTime;
                if (m_bFiring || m_bLazerOn)
                {
                    // The cost scales with the tick: at 45 per second, a 0.02 second tick needs
                    // more than 0.9 energy and takes 0.9.
                    if (base.ParentEntity.GetEnergyAvailable() > (m_nECostPerShot * nElapsedTime))
                    {
                        base.ParentEntity.TakeEnergy(m_nECostPerShot * nElapsedTime);
                        //only process the firing, the above code needs to still be reached
                        //so the lazer turns off by itself
                        if (m_bFiring && !m_bLazerOn)
                            ActivateLazer(nElapsedTime);
                    }
                    else //insufficient energy
                    {
						// In this branch only client-side owned ships play the warning and cut the
						// beam.
						if (!Globals.Inst().IAmTheServer && (this.ParentEntity.OwnerSocketID != -1))
                        {
							Globals.PlaySound("NoEnergy", ParentEntity.Location);
                            m_bLazerOn = false;
                        }
                    }
                }
                // Runs on every available tick but does nothing unless the beam is lit.
                CheckForLazerDamage(oSession, nElapsedTime);
            }
            else  //module unavailable, the lazer goes off
            {
                // Turning the beam off here also lets AdvanceSound stop the loop.
                m_bLazerOn = false;
            }
            // Runs whether or not the module is available, so the loop stops when it becomes
            // unavailable.
            AdvanceSound();
        }

        public void StartFiring(double nElapsedTime)
        {
            m_bFiring = true;
        }
        public void StopFiring(double nElapsedTime)
        {
            m_bFiring = false;
        }
        #endregion

        #region Private interface
        private void ActivateLazer(double nElapsedTime)
        {
            // Lights only after strictly more time than TimeBetweenShots since the last lighting;
            // a failed check leaves the beam off, so holding the key retries every tick.
            if (!m_bLazerOn && ModuleIsAvailable() && m_nTimeSinceLastShot > this.TimeBetweenShots())
            {
                m_bLazerOn = true;
                // Uses AppTime, the same clock Advance checks for the on-time.
                m_nTimeLazerTurnedOn = Globals.Inst().GameEngine.AppTime;
                m_nTimeSinceLastShot = 0;
            }
            else
            {
                m_bLazerOn = false;
            }
        }

        private void CheckForLazerDamage(Session oSession, double nElapsedTime)
        {
            Entity oHitEntity = null;
            RegionLine oLazerLine = null;
            RegionPoint oMinHitPointPoint = null;
            RegionPoint oHitPoint = null;
            Zone oUpdateZone = null;
            double nDamageAmount = 0;
            double nMinDamage = -1;
            double nAngle = 0;
            double nDistance = 0;
            if (m_bLazerOn)
            {
                oUpdateZone = oSession.Zones[ParentEntity.MostUpToDateLoc.ZoneID.ToString()];

                // The beam starts 1.5 grid widths right of the module's upper-left corner, the
                // middle of its three columns, and is rotated into world space with the ship.
                Vector2 nUpperLeft = GetUpperLeftCornerWorldPt();
                nUpperLeft.X += (float)(GraphicConstants.m_cGRID_WIDTH * 1.5);
                
                nAngle = Globals.ShipAngleToMathAngle(ParentEntity.Angle);
                Vector2 nStartPt = ParentEntity.GetRotatedWorldPt(nUpperLeft);
                Vector2 nEndPt = new Vector2((float)(nStartPt.X + (Math.Cos(nAngle) * m_cLAZERLEN)), (float)(nStartPt.Y - (Math.Sin(nAngle) * m_cLAZERLEN)));
                // The segment tested is always the full m_cLAZERLEN long, whatever length was
                // drawn on the last tick.
                oLazerLine = new RegionLine(nStartPt, nEndPt);
                //only look through every entity every so often, otherwise keep to the last target
                if (m_nTimeSinceLastDamageCheck > .25d)
                {
                m_nTimeSinceLastDamageCheck = 0;

                foreach (Entity oEntity in oUpdateZone.Entitys.Values)
                {
                        // Skips the parent, loot and anything with the same owner socket, then any
                        // entity more than 1000 units from the parent, before running the costlier
                        // region hit test.
                        if (oEntity != ParentEntity && oEntity.EntityType != enumEntityType.Loot && oEntity.OwnerSocketID != ParentEntity.OwnerSocketID)
                        {
                            nDistance = DSMath.Distance(oEntity.Pos, ParentEntity.Pos);
                            if (nDistance < 1000)
                            {
                                nDistance = CalculateLazLengthTarget(oLazerLine, oEntity, ref oHitPoint);
                                if (nDistance >= 0)                          
                                {
                                    // nMinDamage holds the smallest hit distance so far, so the
                                    // entity whose nearest hit region lies closest to the beam
                                    // start wins.
                                    if (oMinHitPointPoint == null || nDistance < nMinDamage)
                                    {
                                        oMinHitPointPoint = oHitPoint;
                                        nMinDamage = nDistance;
                                        oHitEntity = oEntity;
                                    }
                                }
                            }
                        }
                    }
                }
                else //not checking
                {
                    if (m_oLazerCurrentTarget != null)
                    {
                        // A miss returns -1 and leaves oHitEntity null, which clears the kept
                        // target below.
                        nMinDamage = CalculateLazLengthTarget(oLazerLine, m_oLazerCurrentTarget, ref oMinHitPointPoint);
                        if (nMinDamage != -1) 
                            oHitEntity = m_oLazerCurrentTarget;
                    }
                }

                //if there was a hit, deal damage
                if (oHitEntity != null)
                {
                    m_oLazerCurrentTarget = oHitEntity;
                    m_nLazerDistance = nMinDamage + .1; //LazLen() uses this, going as far as possible into the target
                    
                    //Deal a random amount of damage
                    nDamageAmount = (DSMisc.GetRnd() * (m_nMaxDamage - m_nMinDamage)) + m_nMinDamage;
                    // nDamageAmount is min damage plus a random factor times the spread; it is
                    // applied at the nearest hit point once per lit tick, not scaled by elapsed
                    // time.
                    oHitEntity.DealDamage(oSession, ParentEntity, nDamageAmount, oMinHitPointPoint);
                    Globals.PlaySound(m_cLAZER_HITTING_SOUNDKEY, ParentEntity.Location);
                }
                else
                {
                    m_oLazerCurrentTarget = null;
                    m_nLazerDistance = 0; //LazLen() uses this
                }
            }
        }

        /// <summary>
        /// Returns the distance from the beam start to the centre of the nearest hit among the
        /// target's regions, or -1 if none is hit; the ref argument receives that hit point and is
        /// left unchanged on a miss.
        /// </summary>
        private double CalculateLazLengthTarget(RegionLine oLazer, Entity oTarget, ref RegionPoint oMinHitPointPoint)
        {
            double nMinDamage = -1;
            double nDamage = 0;
            RegionPoint oHitPoint = null;
            RegionPoint oMinHitPoint = null;
            ArrayList oTargetRegions = null;
            oTargetRegions = oTarget.GetRegions();

            for (int i = 0; i < oTargetRegions.Count; i++)
            {
                oHitPoint = oLazer.HitTest((Region)oTargetRegions[i]);
                if (oHitPoint != null)
                {
                    nDamage = DSMath.Distance(oHitPoint.Center, oLazer.StartPt);
                    if (oMinHitPoint == null || nDamage < nMinDamage)
                    {
                        oMinHitPoint = oHitPoint;
                        oMinHitPointPoint = oHitPoint;
                        nMinDamage = nDamage;
                    }
                }
            }

            return nMinDamage;
        }

        private void AdvanceSound()
        {
            // Sound runs only off the server; while the beam is lit, the firing sound is restarted
            // whenever the last playback has ended, so it loops as long as the beam stays on.
            if (!Globals.Inst().IAmTheServer)
            {
                if (m_bLazerOn)
                {
                    if (m_nLazerFiringSoundIndex == -1 || !Globals.Inst().GameEngine.DirectSound.SoundIsStillPlaying(m_cLAZER_FIRING_SOUNDKEY, m_nLazerFiringSoundIndex))
                    {
                        m_nLazerFiringSoundIndex = Globals.PlaySound(m_cLAZER_FIRING_SOUNDKEY, ParentEntity.Location);
                    }
                }
                else
                {
                    // When the beam is off, stops the last playback that was started.
                    if (m_nLazerFiringSoundIndex != -1)
                    {
                        Globals.Inst().GameEngine.DirectSound.StopPlayingSound(m_cLAZER_FIRING_SOUNDKEY, m_nLazerFiringSoundIndex);
                    }
                }
            }
        }

        private double TimeBetweenShots()
        {
            double nTimeBetweenShots = 0;
            double nRate = 0;

            // Get generic property time between shots from chassis (turret trait)
            nTimeBetweenShots = Chassis.GetPropertyTotal(enumEntProperties.Weapon_SecondsToRecharge, false);
                        
            // The interval is (chassis + module seconds) * (1 + chassis rate + module rate); with
            // zero base totals and full structure it comes to 0, so only the strict comparison in
            // ActivateLazer separates lightings.
            nRate = 1 + Chassis.GetPropertyTotal(enumEntProperties.SpecialTraits_Wpn_RechargeRate_Prcnt, false);

            // Get time between shots from module
            nTimeBetweenShots += GetPropertyTotal(enumEntProperties.Weapon_SecondsToRecharge, false);
            nRate += GetPropertyTotal(enumEntProperties.SpecialTraits_Wpn_RechargeRate_Prcnt, false);
            
            nTimeBetweenShots *= nRate;
            
            return nTimeBetweenShots;
        }

        /// <summary>
        /// Gets the length of the lazer.  Using a fixed 384 if it's not hitting a target.
        /// </summary>
        /// <returns></returns>
        private double LazerLen()
        {
            // A stored distance of 0 means there is no target, so the full 384 is drawn.
            if (m_nLazerDistance == 0)
                return m_cLAZERLEN;
            else
                return m_nLazerDistance;
        }

        #endregion

        #region Overridden Base Functions

        public override void KeyProcess(Session oSession, Key oKey, bool bPressed)
        {
            base.KeyProcess(oSession, oKey, bPressed);
            // Space sets or clears firing; no check is made here that the parent is the local
            // player's ship.
            if (oKey == Key.Space)
            {
                m_bFiring = bPressed;
            }
        }
        public override bool MGridIsInUse(int nXOffset, int nYOffset)
        {
            // The footprint is x 0 to 2 by y 0 to -4, fifteen cells.
            if (nXOffset >= 0 && nXOffset <= 2 && nYOffset <= 0 && nYOffset >= -4)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public override enumModuleType MGridTypeNeeded(int nXOffset, int nYOffset)
        {
            // Row 0 is tested before the footprint, so every offset on that row reports OpenSpace;
            // rows -1 to -4 inside the footprint need weapon cells.
            if (nYOffset == 0)
            {
                return enumModuleType.OpenSpace;
            }
            else if (MGridIsInUse(nXOffset, nYOffset))
            {
                return enumModuleType.Weapon;
            }
            else
            {
                return enumModuleType.CantBeUsed;
            }
        }
        public override double GetPropertyTotal(enumEntProperties nPropertyToGet, bool bIncludeChildren)
        {
            double nResult = base.GetPropertyTotal(nPropertyToGet, bIncludeChildren);
            double nPenalty = 0;

            // Adds 5 * (1 - StructurePoints / MaxStructurePoints) to the recharge total; a ratio
            // of 0.5 adds 2.5 seconds before the rate multiplier is applied.
            if (nPropertyToGet == enumEntProperties.Weapon_SecondsToRecharge)
            {
                // This module is slow when it's damaged.
                nPenalty = 5 * (1 - (StructurePoints / MaxStructurePoints));
            }

            return nResult + nPenalty;

        }

        #endregion

        #region Serialization
        /// <summary>
        /// Slots must match DeSerialize: 1 is energy cost, 2 max damage, 3 min damage; firing
        /// state, timers and beam state are not written.
        /// </summary>
        public override DSSerialize Serialize(Session oSession)
        {
            DSSerialize oSerialize = new DSSerialize();

            oSerialize.Set(0, base.Serialize(oSession));
            oSerialize.Set(1, m_nECostPerShot);
            oSerialize.Set(2, m_nMaxDamage);;
            oSerialize.Set(3, m_nMinDamage);
            return oSerialize;
        }


        public override void DeSerialize(Session oSession, DSSerialize oSerialize)
        {
            base.DeSerialize(oSession, (DSSerialize) oSerialize.Get(0));
            m_nECostPerShot = oSerialize.GetDouble(1);
            m_nMaxDamage = oSerialize.GetDouble(2);
            m_nMinDamage = oSerialize.GetDouble(3);
        }

        #endregion
        #region Public Properties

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
		public override string Name
		{
			get
			{
				// Item levels other than the three handled give an empty name.
				string sName = "";

				if (this.ItemLevel == enumItemLevel.Normal)
				{
					sName = "Lazer";
				}
				else if (this.ItemLevel == enumItemLevel.Advanced)
				{
					sName = "Particle Lazer";
				}
				else if (this.ItemLevel == enumItemLevel.Expert)
				{
					sName = "Mason Lazer";
				}
				return sName;
			}
		} 

        #endregion
        
    }

}
