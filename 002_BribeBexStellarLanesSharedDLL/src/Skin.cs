/*
 * An Item that carries a database skin id, which is -1 until it is set. Each constructor takes a
 * fresh key from Globals.Inst().PrimaryKey, so that generator must exist first. Serialize puts the
 * base item's data in slot 0 and the id in slot 1, and DeSerialize reads the same slots back.
 */
using IxtaLia;
using Microsoft.DirectX;

namespace BribeBex.StellarLanes.SharedDLL
{
	public class Skin : Item
	{
		private int			m_nDBSkinID = -1;

		public Skin()
		{
			this.PKeyObject = Globals.Inst().PrimaryKey.GetNewPrimarykey();
		}

		public Skin(ComplexEntity oParentEntity)
		{
			this.PKeyObject = Globals.Inst().PrimaryKey.GetNewPrimarykey();
			ParentEntity = oParentEntity;
		}

		public override DSSerialize Serialize(Session oSession)
		{
			DSSerialize oSerial = new DSSerialize();

			oSerial.Set(0, base.Serialize(oSession));	
			oSerial.Set(1, this.m_nDBSkinID);
			
			return oSerial;
		}

		public override void DeSerialize(Session oSession, DSSerialize oSerialize)
		{
			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			this.m_nDBSkinID = oSerialize.GetInt(1);
		}

		public int DBSkinID
		{
			get{return this.m_nDBSkinID;}
			set{this.m_nDBSkinID = value;}
		}
	}
}
