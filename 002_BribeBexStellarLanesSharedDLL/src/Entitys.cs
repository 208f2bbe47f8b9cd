using System.Collections.Generic;

using IxtaLia;


namespace BribeBex.StellarLanes.SharedDLL {
	public class Entitys : SortedList<string, Entity> {
		public void Add(Session oSession, Entity oEntity, bool bNewEntityNeedsToBeResent) {
			// SortedList.Add throws on a duplicate PKey, so a second add of the same entity fails
			// before anything is transmitted.
			this.Add(oEntity.PKey, oEntity);

			if (bNewEntityNeedsToBeResent) {
				// if this is a newly instantiated entity, then we must tell the other players to create it as well:
				oSession.TransmitEntity(oEntity, true);
			}
		}
		public void Remove(Session oSession, Entity oDelEntity) {
			DSNetworkPacket oPacketToSend = null;

			// A key that is not present is tolerated, and the remove message is still sent.
			if (this.ContainsKey(oDelEntity.PKey)) {
				this.Remove(oDelEntity.PKey);
			}

			if (Globals.Inst().IAmTheServer) {
				oPacketToSend = NetMsg.Pckt_RemoveEntity(oDelEntity);
				oSession.SendMsgOnToAllPlayersInSession(oPacketToSend);
			}
			else {
				// Client's message it:
				NetMsg.Send_RemoveEntity(Globals.Inst().Network, Globals.Inst().Network.PlayerWhoIsHost, oDelEntity);
			}
		}
	}
}
