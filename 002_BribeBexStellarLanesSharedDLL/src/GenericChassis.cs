/*
 * Describes a ship chassis whose grid size, stats and per-cell module types come from one row of
 * the chassis table. The row is picked by the chassis ID and a column suffix for the item level.
 * That import runs in CreatedAsNewItem, and only when an ID was given. After that, Serialize and
 * DeSerialize carry the texture, grid size, name and every non-empty cell between machines.
 * MGridModuleTypeAllowed then answers which module type each grid cell accepts.
 */
using System;

using IxtaLia;

using DirectX = Microsoft.DirectX;
using Direct3D = Microsoft.DirectX.Direct3D;
using TypeUtils = IxtaLia.DSMisc.TypeUtils;


namespace BribeBex.StellarLanes.SharedDLL {
	public class GenericChassis : Chassis {
		/// <summary>
		/// Module type per cell, indexed [x, y] with y counting rows down from zero.
		/// </summary>
		private int[,] m_naModuleTypes;
		/// <summary>
		/// -1 means no table row, so CreatedAsNewItem imports nothing.
		/// </summary>
		private int m_nChassisID = -1;
		private string m_sName = "";



		public GenericChassis() {
			// A chassis always needs a parent entity, so this constructor refuses to build one.
			throw new Exception("Initializing chassis with wrong constructor.");
		}
		public GenericChassis(ComplexEntity oParentEntity) {
			ParentEntity = oParentEntity;
		}
		public GenericChassis(ComplexEntity oParentEntity, int nChassisID) {
			m_nChassisID = nChassisID;
			ParentEntity = oParentEntity;
		}



		public override void CreatedAsNewItem() {
			string sSuffix = "";
			string sChassisModuleTypes = "";
			string[] sChassisModuleTypesScrubbed = null;
			string[] sCurModuleType = null;
			int nRow = 0;
			int nX = 0;
			int nY = 0;
			int nModuleType = 0;
			DSGobTable oTableToImportFrom = null;

			base.CreatedAsNewItem();

			if (m_nChassisID != -1) {
				oTableToImportFrom = DSResourceManager.GetGlobalInstance().GetGobTable(GobConstants.m_cTABLE_CHASSIS);
				nRow = oTableToImportFrom.FindRow("GenericChassisID", m_nChassisID);

				// The level picks the column variant; Advanced reads "Name_Adv", "Mass_Adv" and so
				// on. Texture, size and module layout are shared by all levels.
				if (ItemLevel == enumItemLevel.Normal) {
					sSuffix = "_Nrm";
				}
				else if (ItemLevel == enumItemLevel.Advanced) {
					sSuffix = "_Adv";
				}
				else if (ItemLevel == enumItemLevel.Expert) {
					sSuffix = "_Exp";
				}

				Texture = TypeUtils.GetSafeStr(oTableToImportFrom.GetData("Texture", nRow));
				CGridWidth = TypeUtils.GetSafeInt(oTableToImportFrom.GetData("Width", nRow));
				// The module grid is given the same size as the chassis grid.
				MGridWidth = CGridWidth;
				CGridHeight = TypeUtils.GetSafeInt(oTableToImportFrom.GetData("Height", nRow));
				MGridHeight = CGridHeight;

				m_sName = TypeUtils.GetSafeStr(oTableToImportFrom.GetData("Name" + sSuffix, nRow));
				MinLevel = TypeUtils.GetSafeLng(oTableToImportFrom.GetData("MinLevel" + sSuffix, nRow));
				StructurePoints	= TypeUtils.GetSafeLng(oTableToImportFrom.GetData("StructurePoints" + sSuffix, nRow));
				// A new chassis starts at full structure.
				MaxStructurePoints = StructurePoints;
				PercentDamageRedux = TypeUtils.GetSafeLng(oTableToImportFrom.GetData("PercentDamageRedux" + sSuffix, nRow));
				FixedDamageRedux = TypeUtils.GetSafeLng(oTableToImportFrom.GetData("FixedDamageRedux" + sSuffix, nRow));
				Mass = TypeUtils.GetSafeDbl(oTableToImportFrom.GetData("Mass" + sSuffix, nRow));

				sChassisModuleTypes = TypeUtils.GetSafeStr(oTableToImportFrom.GetData("ModuleType", nRow));
				m_naModuleTypes = new int[CGridWidth, CGridHeight];
				// Entries are "x,y,type" separated by ';'; "0,1,3;" sets cell [0,1] to type 3.
				sChassisModuleTypesScrubbed = DSMisc.Split(sChassisModuleTypes, ";");

				// The last piece of the split is not parsed, as happens with the empty piece after
				// a final ';'.
				for (int nLoop = 0; nLoop < sChassisModuleTypesScrubbed.Length - 1; nLoop++) {
					try {
						sCurModuleType = DSMisc.Split(sChassisModuleTypesScrubbed[nLoop], ",");
						nX = TypeUtils.GetSafeInt(sCurModuleType[0]);
						nY = TypeUtils.GetSafeInt(sCurModuleType[1]);
						nModuleType = TypeUtils.GetSafeInt(sCurModuleType[2]);

						// Cells outside the grid are ignored.
						if (nX >= 0 && nX < CGridWidth && nY >= 0 && nY < CGridHeight) {
							m_naModuleTypes[nX, nY] = nModuleType;
						}
					}
					catch (Exception e) {
						// A malformed entry is reported, and the loop goes on with the next one.
						DSMisc.ShowErrors(e);
					}
				}
			}
		}
		public override enumModuleType MGridModuleTypeAllowed(int nXOffset, int nYOffset) {
			enumModuleType eRetval = enumModuleType.OpenSpace;

			// Callers pass y as zero or negative, rows going down, so the array row is -nYOffset.
			// With height 3, y = -2 reads row 2, and y = -3 falls outside and gives OpenSpace.
			if (nXOffset >= 0 && nXOffset < CGridWidth && nYOffset <= 0 && nYOffset > -CGridHeight) {
				eRetval = (enumModuleType)m_naModuleTypes[nXOffset, -nYOffset];
			}

			return eRetval;
		}
		public override System.Collections.ArrayList GetRegions() {
			DirectX.Vector2 vCenter = GetCenterWorldPt();
			// The chassis centre is rotated by the parent into world space, with a fixed body
			// radius of 20.
			DirectX.Vector2 vWorldPt = ParentEntity.GetRotatedWorldPt(vCenter);
			RegionCircle oShipBody = new RegionCircle(vWorldPt, 20);
			System.Collections.ArrayList oRetval = new System.Collections.ArrayList();

			oRetval.Add(oShipBody);

			return oRetval;
		}
		public override DSSerialize Serialize(Session oSession) {
			DSSerialize oRetval = new DSSerialize();

			oRetval.Set(0, base.Serialize(oSession));
			oRetval.Set(1, Texture);
			oRetval.Set(2, CGridWidth);
			oRetval.Set(3, CGridHeight);
			oRetval.Set(4, m_sName);

			// Slot 5 is a flat list of (x, y, type) triples for cells that are not OpenSpace only.
			oRetval.SetList(5);

			for (int nXLoop = 0; nXLoop < CGridWidth; nXLoop++) {
				for (int nYLoop = 0; nYLoop < CGridHeight; nYLoop++) {
					if (m_naModuleTypes[nXLoop, nYLoop] != (int)enumModuleType.OpenSpace) {
						// Module types table: (nGridX, nGridY, nModuleType)...
						oRetval.SetListItem(5, nXLoop);
						oRetval.SetListItem(5, nYLoop);
						oRetval.SetListItem(5, m_naModuleTypes[nXLoop, nYLoop]);
					}
				}
			}


			return oRetval;
		}
		public override void DeSerialize(Session oSession, DSSerialize oSerialize) {
			int nX = 0;
			int nY = 0;
			int nType = 0;
			System.Collections.ArrayList oList = null;


			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			Texture = oSerialize.GetString(1);
			CGridWidth = oSerialize.GetInt(2);
			// A zero width is rejected.
			if (CGridWidth == 0) {
				throw new Exception("Can't be zero!");
			}
			CGridHeight = oSerialize.GetInt(3);
			// Negative sizes are rejected.
			if (CGridWidth < 0 || CGridHeight < 0) {
				throw new Exception("Can't be negative!");
			}
			m_sName	= oSerialize.GetString(4);

			oList = oSerialize.GetList(5);
			m_naModuleTypes	= new int[CGridWidth, CGridHeight];
			// Only complete triples are read; one or two leftover values are ignored, and
			// out-of-range cells are skipped.
			for (int nLoop = 0; nLoop + 2 < oList.Count; nLoop += 3) {
				// Module types table: (nGridX, nGridY, nModuleType)...
				nX = Convert.ToInt32(oList[nLoop]);
				nY = Convert.ToInt32(oList[nLoop + 1]);
				nType = Convert.ToInt32(oList[nLoop + 2]);

				if (nX >= 0 && nX < CGridWidth && nY >= 0 && nY < CGridHeight) {
					m_naModuleTypes[nX, nY] = nType;
				}
			}

		}

		public override string Name {
			get { return (m_sName); }
		}
	}
}
