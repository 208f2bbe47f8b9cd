/*
 * A two-by-two launcher that fires BUTTProjectile shots out the back of the ship at 200 pixels per
 * second on the M key. Damage, recharge time and energy cost are rolled per item level when the
 * item is created. MGridIsInUse and MGridTypeNeeded report its grid footprint and the cell types
 * it needs, and its display name depends on item level.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.Direct3DX;
using BribeBex.StellarLanes.SharedDLL;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
    public class SpathiBUTTLauncher : ProjectileLauncher
    {
		#region Construction Functions
        public SpathiBUTTLauncher(ComplexEntity oParentEntity)
        {
            this.ParentEntity = oParentEntity;
            MGridWidth = 2;
            MGridHeight = 2;
            StructurePoints = 10;
            MaxStructurePoints = 10;
            PercentDamageRedux = 0;
            FixedDamageRedux = 0;

			Texture_Editor = "Spathi_BUTT_Launcher";
			ProjectileType = typeof(BUTTProjectile);
            LaunchVel = 200;
            LaunchAngle = Math.PI; //launched out the back
            LaunchKey = Key.M;
        }

        public override void CreatedAsNewItem()
        {
            base.CreatedAsNewItem();

            if (this.ItemLevel == enumItemLevel.Normal)
            {
                // MaxDamage is built on the rolled MinDamage, so MinDamage has to be set first.
                MinDamage = DSMisc.GetRnd(30, 38);
                MaxDamage = MinDamage + DSMisc.GetRnd(14, 18);
				// Centred on 0.8 seconds: a random factor of 0.5 gives 0.5 * 0.4 - 0.2 + 0.8 =
				// 0.8, and the base class then adds the damage penalty.
				RechargeTime = (DSMisc.GetRnd() * .4) - .2 + .8; //4/5 second 
                ECostPerShot = (DSMisc.GetRnd() * 4) - 2 + 4;
            }
            else if (this.ItemLevel == enumItemLevel.Advanced)
            {
                MinDamage = DSMisc.GetRnd(38, 40);
                MaxDamage = MinDamage + DSMisc.GetRnd(22, 30);
				RechargeTime = (DSMisc.GetRnd() * .4) - .2 + .6; //3/5 second 
                ECostPerShot = (DSMisc.GetRnd() * 6) - 3 + 12;
            }
            else if (this.ItemLevel == enumItemLevel.Expert)
            {
                MinDamage = DSMisc.GetRnd(90, 100);
                MaxDamage = MinDamage + DSMisc.GetRnd(35, 40);
				RechargeTime = (DSMisc.GetRnd() * .4) - .2 + .4; //2/5 second 
                ECostPerShot = (DSMisc.GetRnd() * 8) - 4 + 20;
            }
        }
        #endregion

        #region Overridden Functions
        /// <summary>
        /// Occupies x offsets 0 and 1 on rows 0 and -1, a four-cell square extending toward
        /// negative y.
        /// </summary>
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
			// Row 0 accepts any cell type and row -1 must be open space; every other offset
			// reports CantBeUsed.
			if (nXOffset == 0 || nXOffset == 1)
			{
				if(nYOffset == 0 )
				{
					return enumModuleType.All;
				}
			}
            if (nXOffset == 0 || nXOffset == 1)
            {
                if(nYOffset == -1)
                {
                    return enumModuleType.OpenSpace;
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
					sName = "B.U.T.T. Platform";
				}
				else if (this.ItemLevel == enumItemLevel.Advanced)
				{
					sName = "B.U.T.T. Emitter";
				}
				else if (this.ItemLevel == enumItemLevel.Expert)
				{
					sName = "B.U.T.T. Launcher";
				}
				return sName;
			}
		} 
    }
}
