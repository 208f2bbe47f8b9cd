/*
 * A two-by-two launcher that fires PlasmaPellitProjectile shots straight ahead, since its launch
 * angle stays at the default 0. Shots leave at 400 pixels per second, with a 0.09 second base
 * recharge and at most six of them alive at once. Item level sets damage and energy cost when the
 * item is created, while the recharge time is the same at every level. It also reports its
 * footprint, the cell types it needs and a level-dependent name.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.Direct3DX;
using BribeBex.StellarLanes.SharedDLL;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
    public class SpathiPlasmaPelletLauncher : ProjectileLauncher
    {
		#region Construction Functions
        public SpathiPlasmaPelletLauncher(ComplexEntity oParentEntity)
        {
            this.ParentEntity = oParentEntity;
            MGridWidth = 2;
            MGridHeight = 2;
            StructurePoints = 10;
            MaxStructurePoints = 10;
            PercentDamageRedux = 0;
            FixedDamageRedux = 0;

			Texture_Editor = "Spathi_Pellet_Gun";
			ProjectileType = typeof(PlasmaPellitProjectile);
            LaunchVel = 400;
            RechargeTime = .09;
            // With the cap set, the base class tracks each shot and refuses a seventh while six
            // are still alive in the zone.
            MaximumShotsOnScreen = 6; //ensure game doesn't slow to a crawl
        }

        public override void CreatedAsNewItem()
        {
            base.CreatedAsNewItem();

            if (this.ItemLevel == enumItemLevel.Normal)
            {
                // Each level rolls MinDamage first and then builds MaxDamage on top of it.
                MinDamage = (DSMisc.GetRnd(1, 2)) + 2;
                MaxDamage = MinDamage + DSMisc.GetRnd(4, 5);
                // Centred on 1: a random factor of 0.5 gives 0.5 - 0.5 + 1 = 1 energy per shot.
                ECostPerShot = (DSMisc.GetRnd() * 1) - .5 + 1;
            }
            else if (this.ItemLevel == enumItemLevel.Advanced)
            {
                MinDamage = (DSMisc.GetRnd(4, 5)) + 8;
                MaxDamage = MinDamage + DSMisc.GetRnd(8, 12);
                ECostPerShot = (DSMisc.GetRnd() * 2) - 1 + 3;
            }
            else if (this.ItemLevel == enumItemLevel.Expert)
            {
                MinDamage = (DSMisc.GetRnd(20, 30)) + 10;
                MaxDamage = MinDamage + DSMisc.GetRnd(35, 40);
                ECostPerShot = (DSMisc.GetRnd() * 6) - 3 + 8;
            }
        }
        #endregion

        #region Overridden Functions
        public override bool MGridIsInUse(int nXOffset, int nYOffset)
        {
            if (nXOffset == 0 || nXOffset == 1)
            {
                if(nYOffset == 0 || nYOffset == -1)
                {
                    return true;
                }
            }
            return false;
        }
        public override enumModuleType MGridTypeNeeded(int nXOffset, int nYOffset)
        {

            // The reverse of the B.U.T.T. layout: row 0 must be open space, row -1 needs a weapon
            // cell, and offsets outside the two-by-two footprint report CantBeUsed.
            if (nXOffset == 0 || nXOffset == 1)
            {
                if(nYOffset == 0 )
                {
                    return enumModuleType.OpenSpace;
                }
            }
            if (nXOffset == 0 || nXOffset == 1)
            {
                if(nYOffset == -1)
                {
                    return enumModuleType.Weapon;
                }
            }
            return enumModuleType.CantBeUsed;
        }
        
        #endregion
		public override string Name
		{
			get
			{
				// Item levels other than the three handled give an empty name.
				string sName = "";

				if (this.ItemLevel == enumItemLevel.Normal)
				{
					sName = "Plasma Shard Launcher";
				}
				else if (this.ItemLevel == enumItemLevel.Advanced)
				{
					sName = "Plasma Pellet Launcher";
				}
				else if (this.ItemLevel == enumItemLevel.Expert)
				{
					sName = "Plasma Ball Launcher";
				}
				return sName;
			}
		} 
    }

}
