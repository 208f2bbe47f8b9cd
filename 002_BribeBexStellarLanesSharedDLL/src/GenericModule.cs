/*
 * Defines a ship module whose stats and footprint come from one row of the module table, scaled to
 * the item's level. Creation rolls each stat once between table minimum and maximum, and
 * Serialize/DeSerialize carry those rolled values. Each Advance pays the module's energy upkeep
 * first. Only when that upkeep was paid do the battery charge, the forward-thrust ramp and the
 * property values reported through GetPropertyTotal take effect. Arrow keys set the shared on/off
 * flags that Advance, GetPropertyTotal and the client-side thruster sound and particle effect all
 * read.
 */
using System;
using System.Text;
using IxtaLia;
using BribeBex.StellarLanes.SharedDLL;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace BribeBex.StellarLanes.SharedDLL
{
	public class GenericModule : Module
	{
		private int m_nModuleID = -1;
		/// <summary>
		/// Footprint cell types indexed [x, y] over MGridWidth by MGridHeight; a cell left at 0 is
		/// skipped by Serialize.
		/// </summary>
		private int[,] m_naModuleTypes;
		private string m_sName = "";
		
		private double m_nEnergyStored;
		/// <summary>
		/// Amount moved into the battery during the latest charge step; TakeEnergy lowers it as
		/// energy is drawn, never below 0.
		/// </summary>
		private double m_nEnergyStoredThisFrame;
		private double m_nEnergyStoreMax;
		private double m_nEnergyStoreAbsorb;
		private double m_nEnergyStoreRelease;
		private double m_nEnergyGen;
		
		private double m_nTurningThrust;
		
		private double m_nConsumeEnergyAmount;

		// Linear thrust:
		private bool[] m_baOn = new bool[4];
		/// <summary>
		/// Forward thrust actually in use, ramped up by Advance while forward is held and reset to
		/// 0 on release.
		/// </summary>
		private double m_nCurLinearThrust;
		private double m_nLinearThrust;
		private double m_nLinearDragOnBreak;
		private const string m_cTHRUST_SOUND = "Urquan_Thruster";
		/// <summary>
		/// Handle of the playing thruster sound, or -1 when none has been started.
		/// </summary>
		private int m_nThruster_Sound_Index = -1;
		/// <summary>
		/// Picks the thrust particle effect: 1 and 2 start different effects, any other value
		/// starts none.
		/// </summary>
		private long m_nLinearThrust_PSystem;
		/// <summary>
		/// GUID of the live thrust particle manager; empty means no effect is running.
		/// </summary>
		private string m_sThrustPMGUID = string.Empty;

		/// <summary>
		/// Set by Advance when this frame's upkeep was paid; while false, charging, thrust ramp,
		/// effects and reported properties are all withheld.
		/// </summary>
		private bool m_nEnergyDebtPaid;
		private int m_nHUDLevel;


		public GenericModule()
		{
			// Construction needs a parent entity, so the parameterless form refuses to build an
			// instance.
			throw new Exception("Initializing chassis with wrong constructor.");
		}
        public GenericModule(ComplexEntity oParentEntity)
		{
            ParentEntity = oParentEntity;
		}
        /// <summary>
        /// Passing a module ID lets CreatedAsNewItem load stats from the matching table row; the
        /// other constructors leave it at -1, and then nothing is loaded.
        /// </summary>
        public GenericModule(ComplexEntity oParentEntity, int nModuleID)
		{
			m_nModuleID = nModuleID;
            ParentEntity = oParentEntity;
		}

		/// <summary>
		/// Reads the row for m_nModuleID and rolls every stat with DSMisc.GetRnd between the
		/// level's _Min and _Max columns, so two new items of one type can differ.
		/// </summary>
		public override void CreatedAsNewItem()
		{
			string sLevelFilter = "";
			string sModuleString = "";
			string[] saRows = null;
			string[] saParts = null;
			double dMin = 0.0D;
			double dMax = 0.0D;
			int nRow = 0;
			int nLevelRow = 0;
			int nX = 0;
			int nY = 0;
			int nType = 0;
			DSGobTable oModuleTable = null;

			base.CreatedAsNewItem();

			if (m_nModuleID != -1)
			{
				oModuleTable = DSResourceManager.GetGlobalInstance().GetGobTable(GobConstants.m_cTABLE_MODULE);
				nRow = oModuleTable.FindRow("GenericModuleID", m_nModuleID);

				// The suffix picks level-specific columns, e.g. Advanced reads "Name_Adv", and
				// nLevelRow picks the part of the semicolon-separated per-level columns. Any other
				// level keeps an empty suffix and part 0.
				if (ItemLevel == enumItemLevel.Normal)
				{
					sLevelFilter = "_Nrm";
					nLevelRow = 0;
				}
				else if (ItemLevel == enumItemLevel.Advanced)
				{
					sLevelFilter = "_Adv";
					nLevelRow = 1;
				}
				else if (ItemLevel == enumItemLevel.Expert)
				{
					sLevelFilter = "_Exp";
					nLevelRow = 2;
				}
				
				// All levels:
				Texture_Editor = DSMisc.TypeUtils.GetSafeStr(oModuleTable.GetData("Texture", nRow));
				if (DSMisc.TypeUtils.GetSafeBool(oModuleTable.GetData("ShowTextureInSpace", nRow)))
				{
					Texture_Space = Texture_Editor;
				}
				MGridWidth = DSMisc.TypeUtils.GetSafeInt(oModuleTable.GetData("Width", nRow));
				MGridHeight = DSMisc.TypeUtils.GetSafeInt(oModuleTable.GetData("Height", nRow));
				m_sName = DSMisc.TypeUtils.GetSafeStr(oModuleTable.GetData("Name" + sLevelFilter, nRow));
				MinLevel = DSMisc.TypeUtils.GetSafeLng(oModuleTable.GetData("MinLevel" + sLevelFilter, nRow));

				if (DSMisc.TypeUtils.GetSafeBool(oModuleTable.GetData("StoreEnergy" + sLevelFilter, nRow)))
				{
					dMin = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("StoreEnergy_Min" + sLevelFilter, nRow));
					dMax = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("StoreEnergy_Max" + sLevelFilter, nRow));
					m_nEnergyStoreMax = DSMisc.GetRnd(dMin, dMax);
					// A new battery starts full.
					m_nEnergyStored = m_nEnergyStoreMax;

					dMin = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("StoreEnergyAbsorb_Min" + sLevelFilter, nRow));
					dMax = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("StoreEnergyAbsorb_Max" + sLevelFilter, nRow));
					m_nEnergyStoreAbsorb = DSMisc.GetRnd(dMin, dMax);

					dMin = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("StoreEnergyRelease_Min" + sLevelFilter, nRow));
					dMax = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("StoreEnergyRelease_Max" + sLevelFilter, nRow));
					m_nEnergyStoreRelease = DSMisc.GetRnd(dMin, dMax);
				}
				if (DSMisc.TypeUtils.GetSafeBool(oModuleTable.GetData("GenerateEnergy" + sLevelFilter, nRow)))
				{
					dMin = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("GenerateEnergy_Min" + sLevelFilter, nRow));
					dMax = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("GenerateEnergy_Max" + sLevelFilter, nRow));
					m_nEnergyGen = DSMisc.GetRnd(dMin, dMax);
				}

				if (DSMisc.TypeUtils.GetSafeBool(oModuleTable.GetData("TurningThrust" + sLevelFilter, nRow)))
				{
					dMin = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("TurningThrust_Min" + sLevelFilter, nRow));
					dMax = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("TurningThrust_Max" + sLevelFilter, nRow));
					m_nTurningThrust = DSMisc.GetRnd(dMin, dMax);
				}

				if (DSMisc.TypeUtils.GetSafeBool(oModuleTable.GetData("LinearThruster" + sLevelFilter, nRow)))
				{
					dMin = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("LinearThrust_Min" + sLevelFilter, nRow));
					dMax = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("LinearThrust_Max" + sLevelFilter, nRow));
					m_nLinearThrust = DSMisc.GetRnd(dMin, dMax);

					dMin = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("LinearBreakThrust_Min" + sLevelFilter, nRow));
					dMax = DSMisc.TypeUtils.GetSafeDbl(oModuleTable.GetData("LinearBreakThrust_Max" + sLevelFilter, nRow));
					m_nLinearDragOnBreak = DSMisc.GetRnd(dMin, dMax);

					m_nLinearThrust_PSystem = DSMisc.TypeUtils.GetSafeLng(oModuleTable.GetData("LinearThrust_PSystem" + sLevelFilter, nRow));
				}
				
				m_nHUDLevel = DSMisc.TypeUtils.GetSafeInt(oModuleTable.GetData("HUDLevel" + sLevelFilter, nRow));

				// Per level:
				if (GetBoolPartFromModule(oModuleTable, "ConsumeEnergy", nRow, nLevelRow))
				{
					dMin = GetDblPartFromModule(oModuleTable, "ConsumeEnergy_Min", nRow, nLevelRow);
					dMax = GetDblPartFromModule(oModuleTable, "ConsumeEnergy_Max", nRow, nLevelRow);
					m_nConsumeEnergyAmount = DSMisc.GetRnd(dMin, dMax);
				}

				sModuleString = DSMisc.TypeUtils.GetSafeStr(oModuleTable.GetData("ModuleType", nRow));
				// The grid is sized from the width and height just read, so cells outside that
				// size are ignored below.
				m_naModuleTypes = new int[MGridWidth, MGridHeight];
				// Entries have the form "x,y,type;". The last piece after the final ';' is never
				// parsed, so each entry must end with ';'.
				saRows = DSMisc.Split(sModuleString, ";");
				for (int i = 0; i < saRows.Length - 1; i++)
				{
					try
					{
						saParts = DSMisc.Split(saRows[i], ",");
						nX = DSMisc.TypeUtils.GetSafeInt(saParts[0]);
						nY = DSMisc.TypeUtils.GetSafeInt(saParts[1]);
						nType = DSMisc.TypeUtils.GetSafeInt(saParts[2]);
						if (nX >= 0 && nX < MGridWidth &&
							nY >= 0 && nY < MGridHeight)
						{
							m_naModuleTypes[nX, nY] = nType;
						}
					}
					catch (Exception eX)
					{
						DSMisc.ShowErrors(eX);
					}
				}
			}
		}

		/// <summary>
		/// Runs every frame: pays upkeep, charges the battery, ramps thrust, then updates the
		/// client-side effect and sound.
		/// </summary>
		public override void Advance(Session oSession, double nElapsedTime)
		{
  			base.Advance(oSession, nElapsedTime);
			double nAvailableEnergy = 0.0D;
			double nAmtStorable = 0.0D;
			double nSaveStored;
			
			if (ModuleIsAvailable())
			{
                nAvailableEnergy = ParentEntity.GetEnergyAvailable();
                // Upkeep is rate times elapsed time, e.g. 2.0 per second over 0.5 s costs 1.0.
                // Without that much energy nothing is taken and the module stays inactive this
                // frame.
                if (nAvailableEnergy >= nElapsedTime * m_nConsumeEnergyAmount)
				{
                    ParentEntity.TakeEnergy(nElapsedTime * m_nConsumeEnergyAmount);
					m_nEnergyDebtPaid = true;
				}
				else
				{
					m_nEnergyDebtPaid = false;
				}

				if (m_nEnergyDebtPaid)
				{
					// Damage lowers GetMaxBatteryStore, so the stored energy is clamped down to
					// the new capacity first.
					if (m_nEnergyStored > GetMaxBatteryStore())
					{
						m_nEnergyStored = GetMaxBatteryStore();
					}
					// The charge is limited both by free room and by the absorb rate over this
					// frame, e.g. room 40 with absorb 20 per second over 0.5 s gives 10.
					nAmtStorable = Math.Max(GetMaxBatteryStore() - m_nEnergyStored, 0.0D);
					nAmtStorable = Math.Min(nAmtStorable, GetMaxBatteryAbsorb() * nElapsedTime);
                    if (nAmtStorable > 0.0D)
					{
						nSaveStored = m_nEnergyStored;
						// Stored energy is zeroed during the draw, so if the parent's draw reaches
						// this module's own TakeEnergy or energy reports, they see nothing. The
						// saved amount is then added back to what was obtained.
						m_nEnergyStored = 0.0D;
            			m_nEnergyStoredThisFrame = base.ParentEntity.TakeEnergy(nAmtStorable);
						m_nEnergyStored = m_nEnergyStoredThisFrame + nSaveStored;
					}

					if (m_baOn[(int)enumModulesPropertyArrayParts.Forward])
					{
						// Thrust climbs by 100 per second up to the damage-scaled maximum, e.g.
						// with a maximum of 250 it takes 2.5 s to reach full thrust.
						m_nCurLinearThrust = DSMisc.Min(m_nCurLinearThrust + nElapsedTime * 100, GetForwardThrust());
					}
					else
					{
						m_nCurLinearThrust = 0.0D;
					}
				}
			}
			// Effect and sound run even when the module is inactive, so that they can be shut off.
			AdvanceThrustPM(nElapsedTime);
			AdvanceThrustSound();
		}

		/// <summary>
		/// Client-only sound: starts the thruster sound, restarts it whenever it has finished while
		/// thrust continues, and stops it when thrust ends.
		/// </summary>
		private void AdvanceThrustSound()
		{
			if (ModuleIsAvailable() && !Globals.Inst().IAmTheServer && m_nEnergyDebtPaid)
			{
				if (m_baOn[(int)enumModulesPropertyArrayParts.Forward] && m_nCurLinearThrust > 0.0D)
				{
					if (m_nThruster_Sound_Index == -1)
					{
						m_nThruster_Sound_Index = Globals.PlaySound(m_cTHRUST_SOUND, ParentEntity.Location);
					}
					else if (!Globals.Inst().GameEngine.DirectSound.SoundIsStillPlaying(m_cTHRUST_SOUND, m_nThruster_Sound_Index))
					{
						m_nThruster_Sound_Index = Globals.PlaySound(m_cTHRUST_SOUND, ParentEntity.Location);
					}
				}
				else
				{
					if (m_nThruster_Sound_Index != -1)
					{
						Globals.Inst().GameEngine.DirectSound.StopPlayingSound(m_cTHRUST_SOUND, m_nThruster_Sound_Index);
						m_nThruster_Sound_Index = -1;
					}
				}
			}
			else
			{
				if (m_nThruster_Sound_Index != -1)
				{
					Globals.Inst().GameEngine.DirectSound.StopPlayingSound(m_cTHRUST_SOUND, m_nThruster_Sound_Index);
				}
			}
		}

		/// <summary>
		/// Keeps one thrust particle effect alive while forward is held on a client. It places the
		/// effect at the module's bottom edge and runs it down otherwise.
		/// </summary>
		private void AdvanceThrustPM(double nElapsedTime)
		{
			Vector2 vEmptyVector = Vector2.Empty;
			Vector2 vEmitterPos = Vector2.Empty;
			Vector2 vTmp;
			DSParticleManager oPM = null;
			double nAng;

			if (ModuleIsAvailable() && !Globals.Inst().IAmTheServer && m_nEnergyDebtPaid)
			{
				if (m_baOn[(int)enumModulesPropertyArrayParts.Forward])
				{
					if (m_sThrustPMGUID.Length == 0)
					{
						if (m_nLinearThrust_PSystem == 1)
						{
							// The effect is created at the origin in the parent's zone and
							// positioned below once it exists.
							oPM = SLEntityEffect.StartShipThrusterThrust(vEmptyVector, vEmptyVector, ParentEntity.Location.ZoneID.ToString());
							m_sThrustPMGUID = oPM.GUID;
						}
						else if (m_nLinearThrust_PSystem == 2)
						{
							oPM = SLEntityEffect.StartClassicShipThrusterThrust(vEmptyVector, vEmptyVector, ParentEntity.Location.ZoneID.ToString());
							m_sThrustPMGUID = oPM.GUID;
						}
					}
					else
					{
						// An existing effect is looked up by GUID each frame; if it is gone the
						// null result shuts things down below so a new one can start next frame.
						oPM = Globals.Inst().GameEngine.ParticleSystem.GetParticleManager(m_sThrustPMGUID);
					}

					if (oPM != null)
					{
						// Clearing RunDown keeps an effect that was winding down emitting again.
						oPM.RunDown = false;
						vTmp = GetUpperLeftCornerWorldPt();
						// Emitter sits at the horizontal centre of the module's bottom edge in
						// local grid units, then is rotated into world space by the parent.
						vEmitterPos = new Vector2((float)(vTmp.X + MGridWidth / 2.0D * GraphicConstants.m_cGRID_WIDTH), (float)(vTmp.Y + MGridHeight * GraphicConstants.m_cGRID_HEIGHT));
						vTmp = ParentEntity.GetRotatedWorldPt(vEmitterPos);
						// A quarter turn from the ship's angle aims the exhaust out of the
						// module's rear.
						nAng = ParentEntity.Angle + (Math.PI / 2.0D);
						oPM.EmitterPosition = new Vector2((float)vTmp.X, (float)vTmp.Y);
						oPM.EmitterDirection = new Vector2((float)Math.Cos(nAng), (float)Math.Sin(nAng));
						// Exhaust speed falls as the ship speeds up: 100 at rest, 0 at speed 250,
						// -100 at speed 500.
						oPM.EmitVelocity = 100 - 200f * (ParentEntity.Vel.Length() / 500f);
						oPM.EmittersVelocity = Vector2.Empty;
						// Particles live longer with more thrust, e.g. 0.5 s at no thrust and 2.0
						// s at thrust 250.
						oPM.ParticleLifeTimeInSeconds = 0.5 + 3 * (m_nCurLinearThrust / 500);
					}
					else
					{
						TurnOffThrustPM();
					}
				}
				else
				{
					if (m_sThrustPMGUID.Length > 0)
					{
						TurnOffThrustPM();
					}
				}
			}
			else
			{
				if (m_sThrustPMGUID.Length > 0)
				{
					TurnOffThrustPM();
				}
			}
		}

		/// <summary>
		/// RunDown lets existing particles fade out. The GUID is cleared even when the manager is
		/// already gone, so the next start creates a fresh effect.
		/// </summary>
		private void TurnOffThrustPM()
		{
			DSParticleManager oPM = null;

			if (m_sThrustPMGUID.Length > 0 && Globals.Inst().GameEngine != null)
			{
				oPM = Globals.Inst().GameEngine.ParticleSystem.GetParticleManager(m_sThrustPMGUID);
				if (oPM != null)
				{
					oPM.RunDown = true;
				}
				m_sThrustPMGUID = "";
			}
		}

		/// <summary>
		/// Appends one tooltip line per capability the rolled stats give, using the damage-scaled
		/// values.
		/// </summary>
		public override System.Collections.ArrayList GetHoverRenderText()
		{
			string sHUD = string.Empty;
			System.Collections.ArrayList oArray = base.GetHoverRenderText();

			if (m_nEnergyStoreMax > 0)
			{
				oArray.Add("Max Energy Capacity of " + GetMaxBatteryStore().ToString("0"));
				oArray.Add("Energy Store Rate of " + GetMaxBatteryAbsorb().ToString("0.0") + " / s");
				oArray.Add("Energy Draw Rate of " + GetMaxBatteryDrawPerSecond().ToString("0.0") + " / s");
			}
			if (m_nEnergyGen > 0)
			{
				oArray.Add(GetEnergyProduced().ToString("0") + " Energy Produced / s");
			}

			if (m_nTurningThrust > 0)
			{
				oArray.Add(GetAngularThrust().ToString("0") + " Angular thrust / s");
			}

			if (m_nLinearThrust > 0)
			{
				oArray.Add(GetForwardThrust().ToString("0") + " Linear thrust / s");
				oArray.Add(GetBackwardThrust().ToString("0") + " Breaking thrust / s");
			}

			if (m_nHUDLevel > 0)
			{
				if (m_nHUDLevel == 0) sHUD = "None";
				else if (m_nHUDLevel == 1) sHUD = "Name";
				else if (m_nHUDLevel == 2) sHUD = "3-Color HP";
				else if (m_nHUDLevel == 3) sHUD = "Hit Point Bar";
				else if (m_nHUDLevel == 4) sHUD = "HP/Shield Bar";
				else if (m_nHUDLevel == 5) sHUD = "HP/Shield/Energy Bar";
				oArray.Add("H.U.D. Level '" + sHUD + "'");
			}

			if (m_nConsumeEnergyAmount > 0)
			{
				oArray.Add("Costs " + m_nConsumeEnergyAmount.ToString("0.0") + " per s");
			}

			return oArray;
		}

		/// <summary>
		/// Each stat getter scales its rolled value by remaining structure, e.g. thrust 400 at 50
		/// of 100 structure points gives 200.
		/// </summary>
		private double GetForwardThrust()
		{
			return m_nLinearThrust * (StructurePoints / MaxStructurePoints);
		}

		private double GetBackwardThrust()
		{
			return m_nLinearDragOnBreak * (StructurePoints / MaxStructurePoints);
		}

		private double GetMaxBatteryStore()
		{
			return m_nEnergyStoreMax * (StructurePoints / MaxStructurePoints);
		}

		private double GetMaxBatteryAbsorb()
		{
			return m_nEnergyStoreAbsorb * (StructurePoints / MaxStructurePoints);
		}

		private double GetMaxBatteryDrawPerSecond()
		{
			return m_nEnergyStoreRelease * (StructurePoints / MaxStructurePoints);
		}

		private double GetAngularThrust()
		{
			return m_nTurningThrust * (StructurePoints / MaxStructurePoints);
		}

		private double GetEnergyProduced()
		{
			return m_nEnergyGen * (StructurePoints / MaxStructurePoints);
		}

		/// <summary>
		/// Returns part nPart of a semicolon-separated cell, or false when the cell has too few
		/// parts.
		/// </summary>
		private bool GetBoolPartFromModule(DSGobTable oModuleTable, string sColumnKey,
			int nRow, int nPart)
		{
			bool bGet = false;
			string sColumn = string.Empty;
			string[] saParts = null;

			sColumn = DSMisc.TypeUtils.GetSafeStr(oModuleTable.GetData(sColumnKey, nRow));
			saParts = DSMisc.Split(sColumn, ";");
			if (saParts.Length > nPart)
			{
				bGet = DSMisc.TypeUtils.GetSafeBool(saParts[nPart]);
			}

			return bGet;
		}

		/// <summary>
		/// Same as GetBoolPartFromModule for numbers; a missing part yields 0.
		/// </summary>
		private double GetDblPartFromModule(DSGobTable oModuleTable, string sColumnKey,
			int nRow, int nPart)
		{
			double dGet = 0.0D;
			string sColumn = string.Empty;
			string[] saParts = null;

			sColumn = DSMisc.TypeUtils.GetSafeStr(oModuleTable.GetData(sColumnKey, nRow));
			saParts = DSMisc.Split(sColumn, ";");
			if (saParts.Length > nPart)
			{
				dGet = DSMisc.TypeUtils.GetSafeDbl(saParts[nPart]);
			}

			return dGet;
		}

		/// <summary>
		/// Offsets run rightward in x and downward as zero or negative y; e.g. with height 3 only y
		/// = 0, -1 and -2 map into the grid. Anything outside counts as OpenSpace.
		/// </summary>
		public override enumModuleType MGridTypeNeeded(int nXOffset, int nYOffset)
		{
			enumModuleType nModType = enumModuleType.OpenSpace;

			if (nXOffset >= 0 && nXOffset < MGridWidth && nYOffset <= 0 && nYOffset > -MGridHeight)
			{
				nModType = (enumModuleType)m_naModuleTypes[nXOffset, -nYOffset];
			}

			return nModType;
		}

		/// <summary>
		/// Adds this module's contribution to the inherited total; nothing is added while the
		/// module is unavailable or its upkeep unpaid.
		/// </summary>
		public override double GetPropertyTotal(enumEntProperties nPropertyToGet, bool bIncludeChildren)
		{
			double nMyProp = 0.0D;
			double nVal = 0.0D;
			double nInheritedProp = base.GetPropertyTotal(nPropertyToGet, bIncludeChildren);

			if (ModuleIsAvailable() && m_nEnergyDebtPaid)
			{
				if (nPropertyToGet == enumEntProperties.Movement_AngularThrust)
				{
					// Left turns give negative thrust and right positive; if both keys are held,
					// left wins.
					if (m_baOn[(int)enumModulesPropertyArrayParts.RotationLeft])
					{
						nVal = -1;
					}
					else if (m_baOn[(int)enumModulesPropertyArrayParts.RotationRight])
					{
						nVal = 1;
					}

					if (m_baOn[(int)enumModulesPropertyArrayParts.RotationLeft] ||
						m_baOn[(int)enumModulesPropertyArrayParts.RotationRight])
					{
						nMyProp = GetAngularThrust() * nVal;
					}
				}
				else if (nPropertyToGet == enumEntProperties.Energy_Available || nPropertyToGet == enumEntProperties.Energy_CurrentStorage)
				{
					// Available and current storage both report the battery contents.
					nMyProp = m_nEnergyStored;
				}
				else if (nPropertyToGet == enumEntProperties.Energy_MaxStorage)
				{
					nMyProp = GetMaxBatteryStore();
				}
				else if (nPropertyToGet == enumEntProperties.Movement_EtherialLinearDrag
					&& m_baOn[(int)enumModulesPropertyArrayParts.Breaks])
				{
					nMyProp = GetBackwardThrust();
				}
				else if (nPropertyToGet == enumEntProperties.Movement_LinearThrust
					&& m_baOn[(int)enumModulesPropertyArrayParts.Forward])
				{
					// Current thrust is reported only while forward is held;
					// Movement_LinearThrust_Max reports the ceiling regardless.
					nMyProp = m_nCurLinearThrust;
				}
				else if (nPropertyToGet == enumEntProperties.Movement_LinearThrust_Max)
				{
					nMyProp = GetForwardThrust();
				}
				else if (nPropertyToGet == enumEntProperties.Energy_Produced)
				{
					nMyProp = GetEnergyProduced();
				}
				else if (nPropertyToGet == enumEntProperties.HUD_HPDetail)
				{
					// HUD detail is the highest level present rather than a sum, so the inherited
					// value is folded into the maximum and then zeroed.
					nMyProp = DSMisc.Max(m_nHUDLevel, nInheritedProp);
					nInheritedProp = 0.0D;
				}
			}
			return nInheritedProp + nMyProp;
		}

		/// <summary>
		/// Gives up to the requested amount, capped by this battery's contents and by the parent's
		/// reported available energy, and returns what was actually taken.
		/// </summary>
		public override double TakeEnergy(double nAmountToTake)
		{
			double nConsumed = 0;

			nConsumed = Math.Min(m_nEnergyStored, nAmountToTake);
            nConsumed = Math.Min(nConsumed, ParentEntity.GetEnergyAvailable());
			m_nEnergyStored -= nConsumed;
			m_nEnergyStoredThisFrame = Math.Max(0, m_nEnergyStoredThisFrame - nConsumed);

			return nConsumed;
		}

		/// <summary>
		/// Each arrow key maps to one flag that stays set while the key is held and clears on
		/// release.
		/// </summary>
		public override void KeyProcess(Session oSession, Key oKey, bool bPressed)
		{
			base.KeyProcess (oSession, oKey, bPressed);
			if (oKey == Key.LeftArrow)
			{
				m_baOn[(int)enumModulesPropertyArrayParts.RotationLeft] = bPressed;
			}
			if (oKey == Key.RightArrow)
			{
				m_baOn[(int)enumModulesPropertyArrayParts.RotationRight] = bPressed;
			}
			if (oKey == Key.UpArrow)
			{
				m_baOn[(int)enumModulesPropertyArrayParts.Forward] = bPressed;
			}
			if (oKey == Key.DownArrow)
			{
				m_baOn[(int)enumModulesPropertyArrayParts.Breaks] = bPressed;
			}
		}

		/// <summary>
		/// Slot numbers must match DeSerialize. Slot 6 is a flat list of x, y, type triples for
		/// non-zero cells only.
		/// </summary>
		public override DSSerialize Serialize(Session oSession)
		{
			DSSerialize oSerialize = new DSSerialize();

			oSerialize.Set(0, base.Serialize(oSession));
			oSerialize.Set(1, Texture_Editor);
			oSerialize.Set(3, MGridWidth);
			oSerialize.Set(4, MGridHeight);
			oSerialize.Set(5, m_sName);
			oSerialize.SetList(6);
			for (int x = 0; x < MGridWidth; x++)
			{
				for (int y = 0; y < MGridHeight; y++)
				{
                    if (m_naModuleTypes[x, y] != 0)
                    {
                        oSerialize.SetListItem(6, x);
                        oSerialize.SetListItem(6, y);
                        oSerialize.SetListItem(6, m_naModuleTypes[x, y]);
                    }
				}
			}
			// Only whether a space texture exists is stored; DeSerialize restores it by reusing
			// the editor texture.
			oSerialize.Set(7, (Texture_Space.Length > 0));
			oSerialize.Set(8, m_nEnergyStored);
			oSerialize.Set(9, m_nEnergyStoredThisFrame);
			oSerialize.Set(10, m_nEnergyStoreMax);
			oSerialize.Set(11, m_nEnergyStoreAbsorb);
			oSerialize.Set(12, m_nEnergyStoreRelease);
			oSerialize.Set(13, m_nEnergyGen);
			oSerialize.Set(14, m_nTurningThrust);
			oSerialize.Set(15, m_nLinearThrust);
			oSerialize.Set(16, m_nLinearDragOnBreak);
			oSerialize.Set(17, m_nLinearThrust_PSystem);
			oSerialize.Set(18, m_nConsumeEnergyAmount);
			oSerialize.Set(19, m_nHUDLevel);

			return oSerialize;
		}

		public override void DeSerialize(Session oSession, DSSerialize oSerialize)
		{
			System.Collections.ArrayList oList = null;
			base.DeSerialize (oSession, (DSSerialize)oSerialize.Get(0));
			Texture_Editor = oSerialize.GetString(1);
			// Negative sizes are clamped to 0 so the grid allocation cannot fail.
			MGridWidth = Math.Max(0, oSerialize.GetInt(3));
			MGridHeight = Math.Max(0, oSerialize.GetInt(4));
			m_sName = oSerialize.GetString(5);
			oList = oSerialize.GetList(6);
			m_naModuleTypes = new int[MGridWidth, MGridHeight];
			// Only complete triples are read, and cells outside the grid are dropped.
			for (int i = 0; i + 2 < oList.Count; i += 3)
			{
				int nX = Convert.ToInt32(oList[i]);
				int nY = Convert.ToInt32(oList[i + 1]);
				if (nX >= 0 && nX < MGridWidth &&
					nY >= 0 && nY < MGridHeight)
				{
					m_naModuleTypes[nX, nY] = Convert.ToInt32(oList[i + 2]);
				}
			}
			if (oSerialize.GetBool(7))
			{
				Texture_Space = Texture_Editor;
			}
			m_nEnergyStored = oSerialize.GetDouble(8);
			m_nEnergyStoredThisFrame = oSerialize.GetDouble(9);
			m_nEnergyStoreMax = oSerialize.GetDouble(10);
			m_nEnergyStoreAbsorb = oSerialize.GetDouble(11);
			m_nEnergyStoreRelease = oSerialize.GetDouble(12);
			m_nEnergyGen = oSerialize.GetDouble(13);
			m_nTurningThrust = oSerialize.GetDouble(14);
			m_nLinearThrust = oSerialize.GetDouble(15);
			m_nLinearDragOnBreak = oSerialize.GetDouble(16);
			m_nLinearThrust_PSystem = oSerialize.GetLong(17);
			m_nConsumeEnergyAmount = oSerialize.GetDouble(18);
			m_nHUDLevel = oSerialize.GetInt(19);
		}

		public override double DealDamage(double nAmount, Region oDamageWhere)
		{
			double nAmountRemaining = 0.0D;

			// The effect is refreshed right away with zero elapsed time, so it can be run down if
			// the damage leaves the module unavailable.
			nAmountRemaining = base.DealDamage (nAmount, oDamageWhere);
			AdvanceThrustPM(0.0D);

			return nAmountRemaining;
		}

		public override void UnAssign()
		{
			base.UnAssign();
			// Same immediate refresh as after damage, so a detached module can stop its thrust
			// effect.
			AdvanceThrustPM(0.0D);
		}

		public override String Name { get { return m_sName; } }
	}	
	
}
