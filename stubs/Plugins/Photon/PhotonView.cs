// Stand-in for Photon PUN's PhotonView, the PunRPC attribute, PhotonTargets, PhotonMessageInfo,
// GameObjectExtensions.GetActive and Photon.PunBehaviour.
// Real: PhotonView.RPC runs the [PunRPC] method (found by reflection on the MonoBehaviours of the
// view's GameObject) on this side when the targets include it, and hands what is meant for the other
// side to PhotonNetwork (see PhotonNetwork.cs: SentRPCs / RPCSentToRemote). No network at all.
// Photon.MonoBehaviour is left out: nothing derives from it, and next to `using Photon;` it would make
// `MonoBehaviour` ambiguous in src/Scripts/Squads/CYESquadController.cs.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public enum PhotonTargets
{
	All,
	Others,
	MasterClient,
	AllBuffered,
	OthersBuffered,
	AllViaServer,
	AllBufferedViaServer
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public struct PhotonMessageInfo
{
	public readonly PhotonPlayer sender;
	public readonly double timestamp;
	public readonly PhotonView photonView;

	public PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view)
	{
		this.sender = sender;
		this.timestamp = timestamp;
		photonView = view;
	}
}

public static class GameObjectExtensions
{
	// Active in the scene: itself and all its parents.
	public static bool GetActive(this GameObject target)
	{
		return target.activeInHierarchy;
	}
}

namespace Photon
{
	public class PunBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView
		{
			get { return GetComponent<PhotonView>(); }
		}
	}
}

public class PhotonView : MonoBehaviour
{
	// Set in the scene for scene views, or given by PhotonNetwork.Instantiate.
	public int viewID;
	// Actor number of the owner; 0 = the scene (owned by the master client).
	public int ownerId;

	public PhotonPlayer owner
	{
		get { return PhotonNetwork.FindPlayer(ownerId); }
	}

	public bool isMine
	{
		get
		{
			if (PhotonNetwork.offlineMode)
			{
				return true;
			}
			return ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID;
		}
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.SendRPC(this, methodName, target, parameters);
	}

	// Runs every [PunRPC] method of that name on the MonoBehaviours of this object.
	internal bool ExecuteRPC(string methodName, object[] parameters, PhotonPlayer sender)
	{
		if (parameters == null)
		{
			parameters = new object[0];
		}
		PhotonMessageInfo info = new PhotonMessageInfo(sender, PhotonNetwork.time, this);
		bool found = false;
		foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
		{
			if (behaviour == null)
			{
				continue;
			}
			for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true))
					{
						continue;
					}
					object[] args = MatchArguments(method.GetParameters(), parameters, info);
					if (args == null)
					{
						continue;
					}
					found = true;
					try
					{
						method.Invoke(behaviour, args);
					}
					catch (TargetInvocationException e)
					{
						ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					}
				}
			}
		}
		if (!found)
		{
			Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] attribute that takes " + parameters.Length + " argument(s).");
		}
		return found;
	}

	// The arguments for the method (with the PhotonMessageInfo last if it asks for one), or null if they do not fit.
	static object[] MatchArguments(ParameterInfo[] declared, object[] given, PhotonMessageInfo info)
	{
		bool wantsInfo = declared.Length > 0 && declared[declared.Length - 1].ParameterType == typeof(PhotonMessageInfo);
		int count = wantsInfo ? declared.Length - 1 : declared.Length;
		if (given.Length != count)
		{
			return null;
		}
		object[] args = new object[declared.Length];
		for (int i = 0; i < count; i++)
		{
			Type wanted = declared[i].ParameterType;
			object value = given[i];
			if (value == null)
			{
				if (wanted.IsValueType)
				{
					return null;
				}
			}
			else if (!wanted.IsInstanceOfType(value))
			{
				// What the wire would turn into the declared type: enums and numbers.
				try
				{
					if (wanted.IsEnum)
					{
						value = Enum.ToObject(wanted, Convert.ChangeType(value, Enum.GetUnderlyingType(wanted)));
					}
					else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(wanted))
					{
						value = Convert.ChangeType(value, wanted);
					}
					else
					{
						return null;
					}
				}
				catch (Exception)
				{
					return null;
				}
			}
			args[i] = value;
		}
		if (wantsInfo)
		{
			args[count] = info;
		}
		return args;
	}
}
