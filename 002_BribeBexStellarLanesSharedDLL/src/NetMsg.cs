using System;
using System.Collections.Generic;
using System.Reflection;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// The game's message numbers, as both frmMain.DataReceived compare DSNetworkPacket.MsgType.
	/// </summary>
	public enum MsgType
	{
		RequestingSessionList = 0,
		RequestingPlayerList = 1,
		IsPatchAvailable = 2,
		PatchAvailabilityResponse = 3,
		AddSession = 4,
		DelSession = 5,
		LobbyChat = 6,
		JoinSession = 7,
		QuitSession = 8,
		StartWave = 9,
		RollingText = 10,
		EntityUpdate = 11,
		RemoveEntity = 12,
		EntityLiteUpdate = 13,
		EntityKeyPress = 14,
		SessionUpdate = 15,
		Respawn = 16,
		GameChat = 17,
		EntityReceivesLoot = 18,
		EntityRemoveChassis = 19,
		SetEntityInPlayStatus = 20,
		EntityMessage = 21,
		EntityReceivesEXP = 22,
		ZonesUpdate = 24
	}

	/// <summary>
	/// The game's message protocol. Send_X builds a packet and sends it through the network
	/// wrapper, Pckt_X only builds it, Rcv_X reads its values back in the order and types they
	/// were put in. Sessions, zones, entities and items travel as their DSSerialize text.
	/// </summary>
	public class NetMsg
	{
		#region Setup
		/// <summary>
		/// Lets the wrapper drop an older copy of a message once a newer one of its kind is in.
		/// </summary>
		public static void StopObsoletePackets(DSNetworkWrapper oNetwork)
		{
			oNetwork.StopObsoletePackets((long)MsgType.EntityLiteUpdate);
			oNetwork.StopObsoletePackets((long)MsgType.SessionUpdate);
		}

		private static DSNetworkPacket Guarenteed(DSNetworkPacket oPacket)
		{
			oPacket.GuarenteedDelivery = true;
			return oPacket;
		}
		#endregion

		#region Lobby
		public static void Send_RequestingSessionList(DSNetworkWrapper oNetwork, DSNetworkPlayer oTo)
		{
			oNetwork.SendMsg(oTo, Guarenteed(new DSNetworkPacket((long)MsgType.RequestingSessionList)));
		}

		public static void Send_RequestingPlayerList(DSNetworkWrapper oNetwork, DSNetworkPlayer oTo)
		{
			oNetwork.SendMsg(oTo, Guarenteed(new DSNetworkPacket((long)MsgType.RequestingPlayerList)));
		}

		public static void Send_IsPatchAvailable(DSNetworkWrapper oNetwork, string sClientVersion)
		{
			oNetwork.SendMsg(oNetwork.PlayerWhoIsHost, Guarenteed(new DSNetworkPacket((long)MsgType.IsPatchAvailable, sClientVersion)));
		}

		public static void Rcv_IsPatchAvailable(DSNetworkPacket oPacket, out string sClientVersion)
		{
			sClientVersion = (string)oPacket.GetParamater(0);
		}

		/// <summary>
		/// Sends the files the client must fetch; empty slots (files already current) are left out.
		/// </summary>
		public static void Send_PatchAvailabilityResponse(DSNetworkWrapper oNetwork, DSNetworkPlayer oTo, string[] saFiles)
		{
			oNetwork.SendMsg(oTo, Guarenteed(new DSNetworkPacket((long)MsgType.PatchAvailabilityResponse, string.Join("|", saFiles))));
		}

		public static void Rcv_PatchAvailabilityResponse(DSNetworkPacket oPacket, out string[] saFiles)
		{
			saFiles = ((string)oPacket.GetParamater(0)).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public static DSNetworkPacket Pckt_AddSession(Session oSession)
		{
			return Guarenteed(new DSNetworkPacket((long)MsgType.AddSession, oSession.SessionName, oSession.GUID));
		}

		public static void Send_AddSession(DSNetworkWrapper oNetwork, DSNetworkPlayer oTo, Session oSession)
		{
			oNetwork.SendMsg(oTo, Pckt_AddSession(oSession));
		}

		public static void Rcv_AddSession(DSNetworkPacket oPacket, out string sSessionName, out string sSessionGUID)
		{
			sSessionName = (string)oPacket.GetParamater(0);
			sSessionGUID = (string)oPacket.GetParamater(1);
		}

		public static DSNetworkPacket Pckt_DelSession(Session oSession)
		{
			return Guarenteed(new DSNetworkPacket((long)MsgType.DelSession, oSession.GUID));
		}

		public static void Rcv_DelSession(DSNetworkPacket oPacket, out string sSessionGUID)
		{
			sSessionGUID = (string)oPacket.GetParamater(0);
		}

		public static DSNetworkPacket Pckt_LobbyChat(DSNetworkPlayer oFrom, string sMessage)
		{
			return Guarenteed(new DSNetworkPacket((long)MsgType.LobbyChat, oFrom.SocketID, sMessage));
		}

		public static void Send_LobbyChat(DSNetworkWrapper oNetwork, DSNetworkPlayer oFrom, DSNetworkPlayer oTo, string sMessage)
		{
			oNetwork.SendMsg(oTo, Pckt_LobbyChat(oFrom, sMessage));
		}

		public static void Rcv_LobbyChat(DSNetworkPacket oPacket, out long nSocketID, out string sMessage)
		{
			nSocketID = (long)oPacket.GetParamater(0);
			sMessage = (string)oPacket.GetParamater(1);
		}

		/// <summary>
		/// Tells oTo that oPlayer is now in the session sSessionGUID.
		/// </summary>
		public static void Send_JoinSession(DSNetworkWrapper oNetwork, DSNetworkPlayer oTo, DSNetworkPlayer oPlayer, string sSessionGUID)
		{
			oNetwork.SendMsg(oTo, Guarenteed(new DSNetworkPacket((long)MsgType.JoinSession, sSessionGUID, oPlayer.SocketID)));
		}

		public static void Rcv_JoinSession(DSNetworkPacket oPacket, out string sSessionGUID, out int nSocketID)
		{
			sSessionGUID = (string)oPacket.GetParamater(0);
			nSocketID = (int)(long)oPacket.GetParamater(1);
		}

		/// <summary>
		/// Tells oTo that oPlayer has left the session sSessionGUID (is back in the lobby).
		/// </summary>
		public static void Send_QuitSession(DSNetworkWrapper oNetwork, DSNetworkPlayer oTo, DSNetworkPlayer oPlayer, string sSessionGUID)
		{
			oNetwork.SendMsg(oTo, Guarenteed(new DSNetworkPacket((long)MsgType.QuitSession, sSessionGUID, oPlayer.SocketID)));
		}

		public static void Rcv_QuitSession(DSNetworkPacket oPacket, out string sSessionGUID, out int nSocketID)
		{
			sSessionGUID = (string)oPacket.GetParamater(0);
			nSocketID = (int)(long)oPacket.GetParamater(1);
		}
		#endregion

		#region Session and zones
		public static void Send_SessionUpdate(DSNetworkWrapper oNetwork, DSNetworkPlayer oTo, Session oSession)
		{
			oNetwork.SendMsg(oTo, Guarenteed(new DSNetworkPacket((long)MsgType.SessionUpdate, oSession.GUID, oSession.Serialize())));
		}

		public static void Rcv_SessionUpdate(DSNetworkPacket oPacket, out string sSessionGUID, out string sSerializedSession)
		{
			sSessionGUID = (string)oPacket.GetParamater(0);
			sSerializedSession = (string)oPacket.GetParamater(1);
		}

		/// <summary>
		/// Queues one packet per zone for oTo (index, count, zone) on the caller's list of large
		/// packets, which it sends out one at a time.
		/// </summary>
		public static void Send_ZonesUpdate(DSNetworkWrapper oNetwork, DSNetworkPlayer oTo, Session oSession, List<DSNetworkPacket> oLargePackets)
		{
			DSNetworkPacket oPacket = null;
			int nIndex = 0;

			foreach (Zone oZone in oSession.Zones.Values)
			{
				oPacket = Guarenteed(new DSNetworkPacket((long)MsgType.ZonesUpdate, nIndex++, oSession.Zones.Count, oZone.Serialize(oSession)));
				oPacket.SocketIDToSendTo = oTo.SocketID;
				oLargePackets.Add(oPacket);
			}
		}

		public static void Rcv_ZonesUpdate(DSNetworkPacket oPacket, out int nZoneIndex, out int nZoneCount, out string sSerializedZone)
		{
			nZoneIndex = (int)oPacket.GetParamater(0);
			nZoneCount = (int)oPacket.GetParamater(1);
			sSerializedZone = (string)oPacket.GetParamater(2);
		}

		public static void Send_GameChat(DSNetworkWrapper oNetwork, DSNetworkPlayer oFrom, DSNetworkPlayer oTo, string sMessage)
		{
			oNetwork.SendMsg(oTo, Guarenteed(new DSNetworkPacket((long)MsgType.GameChat, oFrom.SocketID, sMessage)));
		}

		public static void Rcv_GameChat(DSNetworkPacket oPacket, out long nSocketID, out string sMessage)
		{
			nSocketID = (long)oPacket.GetParamater(0);
			sMessage = (string)oPacket.GetParamater(1);
		}

		public static void Send_StartWave(DSNetworkWrapper oNetwork, long nWave)
		{
			oNetwork.SendMsg(Guarenteed(new DSNetworkPacket((long)MsgType.StartWave, nWave)));
		}

		public static void Rcv_StartWave(DSNetworkPacket oPacket, out long nWave)
		{
			nWave = (long)oPacket.GetParamater(0);
		}

		public static void Send_Respawn(DSNetworkWrapper oNetwork, long nSocketID)
		{
			oNetwork.SendMsg(Guarenteed(new DSNetworkPacket((long)MsgType.Respawn, nSocketID)));
		}

		public static void Rcv_Respawn(DSNetworkPacket oPacket, out long nSocketID)
		{
			nSocketID = (long)oPacket.GetParamater(0);
		}

		/// <summary>
		/// Damage text for the clients: position and velocity (as DSSerialize text), colour, text.
		/// </summary>
		public static void Send_RollingText(DSNetworkWrapper oNetwork, Vector2 vPos, Vector2 vVel, int nColor, string sText)
		{
			DSSerialize oMotion = new DSSerialize();

			oMotion.Set(0, vPos.X);
			oMotion.Set(1, vPos.Y);
			oMotion.Set(2, vVel.X);
			oMotion.Set(3, vVel.Y);
			oNetwork.SendMsg(new DSNetworkPacket((long)MsgType.RollingText, oMotion.Serialize(), nColor, sText));
		}
		#endregion

		#region Entities
		/// <summary>
		/// The entity's key, its class name and its DSSerialize text.
		/// </summary>
		public static DSNetworkPacket Pckt_EntityUpdate(Session oSession, Entity oEntity)
		{
			return Guarenteed(new DSNetworkPacket((long)MsgType.EntityUpdate, oEntity.PKey, oEntity.GetType().Name, oEntity.Serialize(oSession).Serialize()));
		}

		public static void Send_EntityUpdate(DSNetworkWrapper oNetwork, DSNetworkPlayer oTo, Session oSession, Entity oEntity)
		{
			oNetwork.SendMsg(oTo, Pckt_EntityUpdate(oSession, oEntity));
		}

		/// <summary>
		/// Gives back a new, empty entity of the sent class; the caller fills it (or the entity it
		/// already has) from sSerializedEntity.
		/// </summary>
		public static void Rcv_EntityUpdate(DSNetworkPacket oPacket, out string sEntityGUID, out Entity oEntity, out string sSerializedEntity)
		{
			Type oType = null;

			sEntityGUID = (string)oPacket.GetParamater(0);
			oType = Assembly.Load("StellarLanes").GetType("BribeBex.StellarLanes.SharedDLL." + (string)oPacket.GetParamater(1));
			// As in Zone.DeSerialize, only types deriving from Entity may be created from the name.
			if (oType == null || !typeof(Entity).IsAssignableFrom(oType))
			{
				throw new InvalidCastException("Entity update names a type that is not an entity.");
			}
			oEntity = (Entity)Activator.CreateInstance(oType);
			sSerializedEntity = (string)oPacket.GetParamater(2);
		}

		public static DSNetworkPacket Pckt_EntityLiteUpdate(Entity oEntity)
		{
			return new DSNetworkPacket((long)MsgType.EntityLiteUpdate, oEntity.PKey, oEntity.Location.Serialize().Serialize());
		}

		public static void Send_EntityLiteUpdate(DSNetworkWrapper oNetwork, DSNetworkPlayer oTo, Entity oEntity)
		{
			oNetwork.SendMsg(oTo, Pckt_EntityLiteUpdate(oEntity));
		}

		public static void Rcv_EntityLiteUpdate(DSNetworkPacket oPacket, out string sEntityPKey, out Location oLocation)
		{
			sEntityPKey = (string)oPacket.GetParamater(0);
			oLocation = new Location();
			oLocation.DeSerialize(new DSSerialize((string)oPacket.GetParamater(1)));
		}

		public static void Send_EntityKeyPress(DSNetworkWrapper oNetwork, DSNetworkPlayer oTo, Entity oEntity, Key oKey, bool bDown)
		{
			oNetwork.SendMsg(oTo, Guarenteed(new DSNetworkPacket((long)MsgType.EntityKeyPress, oEntity.PKey, (int)oKey, bDown)));
		}

		public static void Rcv_EntityKeyPress(DSNetworkPacket oPacket, out string sEntityGUID, out Key oKey, out bool bDown)
		{
			sEntityGUID = (string)oPacket.GetParamater(0);
			oKey = (Key)(int)oPacket.GetParamater(1);
			bDown = (bool)oPacket.GetParamater(2);
		}

		public static DSNetworkPacket Pckt_RemoveEntity(Entity oEntity)
		{
			return Guarenteed(new DSNetworkPacket((long)MsgType.RemoveEntity, oEntity.PKey));
		}

		public static void Send_RemoveEntity(DSNetworkWrapper oNetwork, DSNetworkPlayer oTo, Entity oEntity)
		{
			oNetwork.SendMsg(oTo, Pckt_RemoveEntity(oEntity));
		}

		public static void Rcv_RemoveEntity(DSNetworkPacket oPacket, out string sEntityGUID)
		{
			sEntityGUID = (string)oPacket.GetParamater(0);
		}

		public static void Send_SetEntityInPlayStatus(DSNetworkWrapper oNetwork, Entity oEntity)
		{
			oNetwork.SendMsg(oNetwork.PlayerWhoIsHost, Guarenteed(new DSNetworkPacket((long)MsgType.SetEntityInPlayStatus, oEntity.PKey, oEntity.IsInPlay)));
		}

		public static void Rcv_SetEntityInPlayStatus(DSNetworkPacket oPacket, out string sEntityPKey, out bool bInPlay)
		{
			sEntityPKey = (string)oPacket.GetParamater(0);
			bInPlay = (bool)oPacket.GetParamater(1);
		}

		/// <summary>
		/// A message from oFrom's copy of oEntity to every other copy of it (Entity.NetworkMessageReceived):
		/// the server sends it to all; a client sends it to the server, which passes it on in the session.
		/// </summary>
		public static void Send_EntityMessage(DSNetworkWrapper oNetwork, DSNetworkPlayer oFrom, Entity oEntity, long nMessageID, string sMessage)
		{
			oNetwork.SendMsg(oNetwork.IAmTheHost ? null : oNetwork.PlayerWhoIsHost,
				Guarenteed(new DSNetworkPacket((long)MsgType.EntityMessage, oEntity.PKey, nMessageID, sMessage)));
		}

		public static void Rcv_EntityMessage(DSNetworkPacket oPacket, out string sEntityPKey, out long nMessageID, out string sMessage)
		{
			sEntityPKey = (string)oPacket.GetParamater(0);
			nMessageID = (long)oPacket.GetParamater(1);
			sMessage = (string)oPacket.GetParamater(2);
		}

		public static void Send_EntityReceivesEXP(DSNetworkWrapper oNetwork, Entity oEntity, long nAmount)
		{
			oNetwork.SendMsg(Guarenteed(new DSNetworkPacket((long)MsgType.EntityReceivesEXP, oEntity.PKey, nAmount)));
		}

		public static void Rcv_EntityReceivesEXP(DSNetworkPacket oPacket, out string sEntityPKey, out long nAmount)
		{
			sEntityPKey = (string)oPacket.GetParamater(0);
			nAmount = (long)oPacket.GetParamater(1);
		}

		/// <summary>
		/// The item a player's entity picked up: the receiver's socket, the item's class and its
		/// DSSerialize text.
		/// </summary>
		public static void Send_EntityReceivesLoot(DSNetworkWrapper oNetwork, long nReceiverSocketID, Session oSession, Item oItem)
		{
			oNetwork.SendMsg(Guarenteed(new DSNetworkPacket((long)MsgType.EntityReceivesLoot, nReceiverSocketID, oItem.GetType().Name, oItem.Serialize(oSession).Serialize())));
		}

		public static void Rcv_EntityReceivesLoot(DSNetworkPacket oPacket, Session oSession, out long nReceiverSocketID, out Item oItem)
		{
			Type oType = null;

			nReceiverSocketID = (long)oPacket.GetParamater(0);
			oType = Assembly.Load("StellarLanes").GetType("BribeBex.StellarLanes.SharedDLL." + (string)oPacket.GetParamater(1));
			if (oType == null || !typeof(Item).IsAssignableFrom(oType))
			{
				throw new InvalidCastException("Loot names a type that is not an item.");
			}
			// Like FloatingLoot's item, it is made without a parent entity.
			oItem = (Item)Activator.CreateInstance(oType, new object[] { null });
			oItem.DeSerialize(oSession, new DSSerialize((string)oPacket.GetParamater(2)));
		}

		public static DSNetworkPacket Pckt_EntityRemoveChassis(Entity oEntity, Chassis oChassis)
		{
			return Guarenteed(new DSNetworkPacket((long)MsgType.EntityRemoveChassis, oEntity.PKey, oChassis.PKey));
		}

		public static void Rcv_EntityRemoveChassis(DSNetworkPacket oPacket, out string sEntityPKey, out string sChassisPKey)
		{
			sEntityPKey = (string)oPacket.GetParamater(0);
			sChassisPKey = (string)oPacket.GetParamater(1);
		}
		#endregion
	}
}
