// Stand-in for Photon PUN's room and player types: RoomOptions, RoomInfo, Room, PhotonPlayer,
// TypedLobby, PhotonLogLevel and ExitGames.Client.Photon.Hashtable.
// Real: the rooms and players are kept in memory by PhotonNetwork (PhotonNetwork.cs) in this process;
// Hashtable answers null for a missing key as Photon's does. No network at all.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	// Room properties: a dictionary whose indexer answers null for a key it does not hold.
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get
			{
				object value;
				TryGetValue(key, out value);
				return value;
			}
			set { base[key] = value; }
		}
	}
}

public enum PhotonLogLevel
{
	ErrorsOnly,
	Informational,
	Full
}

// Only passed as null by the game (CreateRoom's lobby).
public class TypedLobby
{
}

public class RoomOptions
{
	public bool isVisible = true;
	public bool isOpen = true;
	public int maxPlayers;
	public ExitGames.Client.Photon.Hashtable customRoomProperties;
	public string[] customRoomPropertiesForLobby;
}

public class PhotonPlayer
{
	public int ID { get; internal set; }
	public string name { get; set; }
	public bool isLocal { get; private set; }

	public bool isMasterClient
	{
		get
		{
			Room room = PhotonNetwork.room;
			return room != null && room.masterClientId == ID && room.players.Contains(this);
		}
	}

	public PhotonPlayer(bool isLocal, int id, string name)
	{
		this.isLocal = isLocal;
		ID = id;
		this.name = name;
	}

	public override string ToString()
	{
		return "#" + ID + " '" + name + "'" + (isLocal ? " (local)" : string.Empty);
	}
}

// A room as listed in the lobby: read only.
public class RoomInfo
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal int masterClientId;
	internal int nextActorId = 1;
	protected bool openField = true;
	protected bool visibleField = true;

	public string name { get; protected set; }
	public int maxPlayers { get; protected set; }
	public ExitGames.Client.Photon.Hashtable customProperties { get; protected set; }

	public int playerCount
	{
		get { return players.Count; }
	}

	public bool open
	{
		get { return openField; }
	}

	public bool visible
	{
		get { return visibleField; }
	}

	internal bool IsFull
	{
		get { return maxPlayers > 0 && players.Count >= maxPlayers; }
	}

	public override string ToString()
	{
		return "Room '" + name + "' " + playerCount + "/" + maxPlayers + (open ? " open" : " closed") + (visible ? " visible" : " hidden");
	}
}

// The room the local player is in: open, visible and the properties can be changed.
public class Room : RoomInfo
{
	internal Room(string roomName, RoomOptions options)
	{
		name = roomName;
		customProperties = new ExitGames.Client.Photon.Hashtable();
		if (options != null)
		{
			openField = options.isOpen;
			visibleField = options.isVisible;
			maxPlayers = options.maxPlayers;
			if (options.customRoomProperties != null)
			{
				foreach (KeyValuePair<object, object> pair in options.customRoomProperties)
				{
					customProperties[pair.Key] = pair.Value;
				}
			}
		}
	}

	public new bool open
	{
		get { return openField; }
		set { openField = value; }
	}

	public new bool visible
	{
		get { return visibleField; }
		set { visibleField = value; }
	}

	// Merges the given properties into the room's (a null value removes the key).
	public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet)
	{
		if (propertiesToSet == null)
		{
			return;
		}
		foreach (KeyValuePair<object, object> pair in propertiesToSet)
		{
			if (pair.Value == null)
			{
				customProperties.Remove(pair.Key);
			}
			else
			{
				customProperties[pair.Key] = pair.Value;
			}
		}
	}

	internal PhotonPlayer AddPlayer(PhotonPlayer player)
	{
		player.ID = nextActorId++;
		if (players.Count == 0)
		{
			masterClientId = player.ID;
		}
		players.Add(player);
		return player;
	}
}
