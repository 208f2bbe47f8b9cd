/*
 * Asteroids are passive entities whose size, toughness and loot are rolled in the constructor,
 * with larger ones rarer. Small ones fade out after a while, and contact with a super-mass entity
 * removes them. On the server, an asteroid killed by damage and large enough breaks into one to
 * three smaller Asteroids that take the leftover damage. Size drives rendering, the hit circle and
 * experience, and Serialize sends it along with texture and tint. RedAsteroid is a tougher, tinted
 * variant built on the same roll.
 */
using System;
using System.Drawing;
using IxtaLia;
using Microsoft.DirectX;

namespace BribeBex.StellarLanes.SharedDLL
{
	public class Asteroid : Entity
	{
		/// <summary>
		/// Seconds of total elapsed time before small asteroids start fading, and how long the fade
		/// lasts.
		/// </summary>
		private const double		m_cTIMETOSTARTFADINGOUT = 20.0;
		private const double		m_cTIMETOFADEOUT = 8.0;
		
		private Vector2				m_vSize = Vector2.Empty;
		private string				m_sTextureKey = "";
		/// <summary>
		/// White means the asteroid has no tint of its own, so Render uses the settings' base
		/// colour instead.
		/// </summary>
		private Color				m_nColorToAddIn = Color.White;

		public Asteroid() : base()
		{ 
			double					nVelSquared = 0.0f;
			double					nRnd = DSMisc.GetRnd();
			
			this.EntityType = enumEntityType.Astrological;
			
			this.m_sTextureKey = "Asteroid_" + DSMisc.GetRnd(1, 6).ToString();

			// One roll picks the tier: under 0.02 large, under 0.1 medium, under 0.25 small,
			// otherwise the smallest. For a roll spread evenly between 0 and 1, that is 2%, 8%,
			// 15% and 75%.
			if(nRnd < 0.02)
			{
				this.LootID = LootConstants.m_cASTEROID_LARGE;
				this.StructurePoints = 150;
				this.MaxStructurePoints = this.StructurePoints;
				this.PercentDamageRedux = 0.05;
				this.FixedDamageRedux = 3.0;

				// Each side gets its own random term around 300, so asteroids are rarely square.
				this.m_vSize = new Vector2((float)(300.0 + DSMisc.GetRnd() * 100.0 - 50.0), (float)(300.0 + DSMisc.GetRnd() * 100.0 - 50.0));
			}
			else if(nRnd < 0.1)
			{
				this.LootID = LootConstants.m_cASTEROID_MEDIUM;
				this.StructurePoints = 100;
				this.MaxStructurePoints = this.StructurePoints;
				this.PercentDamageRedux = 0.03;
				this.FixedDamageRedux = 2.0;

				this.m_vSize = new Vector2((float)(200.0 + DSMisc.GetRnd() * 100.0 - 50.0), (float)(200.0 + DSMisc.GetRnd() * 100.0 - 50.0));
			}
			else if(nRnd < 0.25)
			{
				this.LootID = LootConstants.m_cASTEROID_SMALL;
				this.StructurePoints = 50;
				this.MaxStructurePoints = this.StructurePoints;
				this.PercentDamageRedux = 0.01;
				this.FixedDamageRedux = 1.0;

				this.m_vSize = new Vector2((float)(100.0 + DSMisc.GetRnd() * 100.0 - 50.0), (float)(100.0 + DSMisc.GetRnd() * 100.0 - 50.0));
			}
			else
			{
				this.LootID = LootConstants.m_cASTEROID_SMALL;
				// This tier's structure points take the value of the fade-start constant, 20.
				this.StructurePoints = m_cTIMETOSTARTFADINGOUT;
				this.MaxStructurePoints = this.StructurePoints;
				this.PercentDamageRedux = 0.0;
				this.FixedDamageRedux = 0.0;

				this.m_vSize = new Vector2((float)(50.0 + DSMisc.GetRnd() * 80.0 - 40.0), (float)(50.0 + DSMisc.GetRnd() * 80.0 - 40.0));
			}

			// The variable holds the square root of the speed, which sets the spread of the random
			// spin.
			nVelSquared = Math.Sqrt(this.Vel.Length());
			this.AngularMomentum = DSMisc.GetRnd() * nVelSquared * 2.0 - nVelSquared;

			// Speed, Mass, and # of points of Damage Redux are taken into the EXP.
			// Player doesn't need to worry about that.
			this.EXPValue = (long)(this.Size.X * this.Size.Y / 5000.0);
			// Experience is area over 5000, clamped to 1..50: a 300 by 300 asteroid gives 18, and
			// a 50 by 50 one gives 0, which the clamp raises to 1.
			this.EXPValue = DSMisc.Max(1, this.EXPValue);
			this.EXPValue = DSMisc.Min(50, this.EXPValue);
		}

		public override void Advance(Session oSession, double nElapsedTime)
		{
			base.Advance (oSession, nElapsedTime);

			// Uses the length of the size vector: 30 by 40 gives 50, below 55, so the asteroid
			// starts fading once 20 seconds have passed in total; StartFadeout is called again on
			// every later tick.
			if((this.m_vSize.Length() < 55.0f)
				&& (this.TotalElapsedTime > Asteroid.m_cTIMETOSTARTFADINGOUT))
			{
				this.StartFadeout(Asteroid.m_cTIMETOFADEOUT);
			}
		}

		public override bool Collision(Session oSession, Entity oCollidedWith, double nElapsedTime, RegionPoint oCollisionRegion)
		{
			// Contact with a super-mass entity removes the asteroid, but base collision handling
			// still runs.
			if(oCollidedWith.SuperMass) 
			{
				oSession.RemoveEntity(this);
			}

			return base.Collision(oSession, oCollidedWith, nElapsedTime, oCollisionRegion);
		}

		public override double DealDamage(Session oSession, Entity oEntityDealingDamage, double nAmount, Region oDamageWhere)
		{
			long			lNumToSpawn = 0;
			double			nChance = 0.0;
			float			nAsteroidSize = 0.0f;
			double			nDmgLeftOver = 0.0f ;
			bool			bWasDead = false;
			Asteroid		oAsteroid = null;
			Zone			oZone = null;

			bWasDead = this.IsDead;

			nDmgLeftOver = base.DealDamage(oSession, oEntityDealingDamage, nAmount, oDamageWhere);
			
			// Splitting and removal happen only on the server.
			if(Globals.Inst().IAmTheServer)
			{
				oZone = oSession.Zones[this.MostUpToDateLoc.ZoneID.ToString()];
				
				// Splits only on the hit that kills it, and only if the size vector is longer than
				// 70.
				if((!bWasDead)
					&& (this.IsDead) 
					&& (this.m_vSize.Length() > 70f)
					&& Globals.Inst().IAmTheServer)
				{
					// Spawn count: under 0.02 three pieces, under 0.25 two, otherwise one.
					nChance = DSMisc.GetRnd();
					if(nChance < .02)
					{
						lNumToSpawn = 3;
					}
					else if(nChance < 0.1)
					{
						lNumToSpawn = 2;
					}
					else if(nChance < .25)
					{
						lNumToSpawn = 2;
					}
					else
					{
						lNumToSpawn = 1;
					}
					
					// add asteroids
					for(int nAsteroidCounter = 0; nAsteroidCounter < lNumToSpawn; nAsteroidCounter++)
					{
						// Each piece runs the full constructor, so its structure points, loot and
						// damage reduction come from its own random tier. Only texture, size,
						// motion, position and zone come from the parent.
						oAsteroid = new Asteroid();
						oAsteroid.TextureKey = this.TextureKey;
						// Side length is drawn between a quarter and a half of the parent's size
						// vector length: a 200 by 200 parent (length about 283) gives squares of
						// about 71 to 141.
						nAsteroidSize = (float)(DSMisc.GetRnd(this.m_vSize.Length() / 4.0, this.m_vSize.Length() / 2.0));
						oAsteroid.Size = new Vector2(nAsteroidSize, nAsteroidSize);
						oAsteroid.Vel = new Vector2(
							(float)(this.Vel.X + DSMisc.GetRnd() * 50.0 - 25.0), (float)(this.Vel.Y + DSMisc.GetRnd() * 50.0 - 25.0));
						oAsteroid.AngularMomentum = this.AngularMomentum * DSMisc.GetRnd() - 2.0;
						oAsteroid.Pos = this.Pos;
						oAsteroid.Location.ZoneID = this.Location.ZoneID;
						// Pieces use area over 200 rather than 5000, still clamped to 1..50, so a
						// 100 by 100 piece gives 50.
						oAsteroid.EXPValue = (long)(oAsteroid.Size.X * oAsteroid.Size.Y / 200.0);
						oAsteroid.EXPValue = DSMisc.Max(1, oAsteroid.EXPValue);
						oAsteroid.EXPValue = DSMisc.Min(50, oAsteroid.EXPValue);

						// Leftover damage flows into the pieces in turn; a piece killed by it is
						// never added to the zone, and whatever remains after the last piece is
						// returned.
						if(nDmgLeftOver > 0.0f)
						{
							nDmgLeftOver = oAsteroid.DealDamage(oSession, oEntityDealingDamage, nDmgLeftOver, oDamageWhere);
						}
						if(!oAsteroid.IsDead)
						{
							oZone.AddEntity(oSession, oAsteroid, true);
						}
					}
				}
				
				// Any dead asteroid that takes damage is removed, not only one that just died.
				if(this.IsDead)
				{
					oSession.RemoveEntity(this);
				}
			}
			return nDmgLeftOver;
		}

		public override double DelayBetweenLiteSends()
		{
			return 5.0f;
		}

		public override void Render(RenderSettings oRenderSettings)
		{
			Vector2				vStart = Vector2.Empty, vEnd = Vector2.Empty;
			Rectangle			rrDrawLoc = Rectangle.Empty;
			Color				clrColor = Color.White;
			double				nFadeoutTransparency = 0.0;

			if((oRenderSettings.RenderType == enumRenderType.Topside) && 
				(oRenderSettings.InGameScreen != enumGameScreen.Editor))
			{
				// Only the top-left corner is converted; width and height are the world size times
				// ZoomLevel.
				vStart = new Vector2((float)((this.Pos.X - (this.m_vSize.X / 2.0f))), (float)((this.Pos.Y - (this.m_vSize.Y / 2.0f))));
				vEnd = Globals.Inst().Session.ConvertWorldPtToScreenPt(
					oRenderSettings, vStart);
				rrDrawLoc = new Rectangle((int)(vEnd.X), (int)(vEnd.Y), (int)(this.m_vSize.X * oRenderSettings.ZoomLevel), (int)(this.m_vSize.Y * oRenderSettings.ZoomLevel));

				if(this.m_nColorToAddIn == Color.White) 
				{
					clrColor = oRenderSettings.BaseDrawColor;
				}
				else
				{
					clrColor = this.m_nColorToAddIn;
				}
				
				nFadeoutTransparency = DSMisc.Max(
					oRenderSettings.PercentTransparent, this.FadeoutTransparency());

				Globals.Inst().GameEngine.RenderTexture2D(this.m_sTextureKey, Rectangle.Empty, rrDrawLoc, 
					new Vector2(rrDrawLoc.Width / 2.0f, rrDrawLoc.Height / 2.0f),
					this.Angle, nFadeoutTransparency, false, clrColor.ToArgb());
			}
		}

		public override System.Collections.ArrayList GetRegions()
		{
			System.Collections.ArrayList		alRegions = new System.Collections.ArrayList();
			RegionCircle						oRegion = new RegionCircle(new Vector2(this.MostUpToDateLoc.Pos.X, this.MostUpToDateLoc.Pos.Y), this.m_vSize.X / 2.0f);

			alRegions.Add(oRegion);
			return alRegions;
		}

		public override DSSerialize Serialize(Session oSession)
		{
			DSSerialize			oSerialize = new DSSerialize();

			// Slots 0 to 4 must match DeSerialize; the tint is sent as a packed ARGB integer.
			oSerialize.Set(0, base.Serialize(oSession));
			oSerialize.Set(1, this.m_vSize.X);
			oSerialize.Set(2, this.m_vSize.Y);
			oSerialize.Set(3, this.m_sTextureKey);
			oSerialize.Set(4, this.m_nColorToAddIn.ToArgb());
			return oSerialize;
		}

		public override void DeSerialize(Session oSession, DSSerialize oSerialize)
		{
			float x = 0.0f, y = 0.0f;

			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			x = oSerialize.GetFloat(1);
			y = oSerialize.GetFloat(2);
			this.m_vSize = new Vector2(x, y);
			this.m_sTextureKey = oSerialize.GetString(3);
			this.ColorToAddIn = Color.FromArgb(oSerialize.GetInt(4));
		}

		#region PublicProperties
		public Vector2 Size
		{
			get {return this.m_vSize;}
			set {this.m_vSize = value;}
		}

		public string TextureKey
		{
			get{return this.m_sTextureKey;}
			set{this.m_sTextureKey = value;}
		}

		public Color ColorToAddIn
		{
			get{return this.m_nColorToAddIn;}
			set{this.m_nColorToAddIn = value;}
		}

		public override string Name
		{
			get
			{
				return "Asteroid";
			}
		}
		#endregion
	}

	public class RedAsteroid : Asteroid
	{
		/// <summary>
		/// Strengthens whatever tier the base constructor rolled: five times the structure and
		/// double both reductions.
		/// </summary>
		public RedAsteroid() : base()
		{
			this.StructurePoints = this.StructurePoints * 5;
			this.MaxStructurePoints = this.MaxStructurePoints * 5;
			this.PercentDamageRedux = this.PercentDamageRedux * 2;
			this.FixedDamageRedux = this.FixedDamageRedux * 2;

			// Each side is raised to at least 55, so the size length is at least about 77.8. It
			// therefore never meets the small-asteroid fade test, and it always splits when
			// killed; the pieces are plain Asteroids that share its texture.
			this.Size = new Vector2(DSMisc.Max(55.0f, this.Size.X), DSMisc.Max(55.0f, this.Size.Y));
			this.LootID = LootConstants.m_cREDASTEROID;

			this.ColorToAddIn = Color.FromArgb(255, 100, 100);
			this.EntityType = enumEntityType.Ship;

			// Experience is area over 1000 with a floor of 1 and no upper cap: a 100 by 100 red
			// asteroid gives 10.
			this.EXPValue = DSMisc.Max(1, (long)(this.Size.X * this.Size.Y / 1000.0));
		}

		public override string Name
		{
			get
			{
				return "Red Asteroid";
			}
		}
	}
}
