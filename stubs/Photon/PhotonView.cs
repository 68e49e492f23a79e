// Stand-in for the Photon PUN client: PhotonView (a networked object's identity: viewID, owner, isMine,
// RPC), Photon.MonoBehaviour (photonView), the PunRPC attribute and PhotonTargets.
using System;
using UnityEngine;

public enum PhotonTargets
{
    All,
    Others
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public class PhotonView : MonoBehaviour
{
    /// <summary>
    /// Scene objects: set by whoever builds the scene, 1..999 and the same in every game. Objects made by
    /// PhotonNetwork.Instantiate get owner * 1000 + n. 0: not networked (a copy made with plain Instantiate).
    /// </summary>
    public int viewID;

    /// <summary>Actor that instantiated it; 0 for scene objects.</summary>
    internal int ownerId;

    public PhotonPlayer owner { get { return PhotonNetwork.FindPlayer(ownerId); } }

    /// <summary>Owned by the local player; a view whose owner is not in the room (a scene object) is the master client's.</summary>
    public bool isMine
    {
        get
        {
            return ownerId == PhotonNetwork.player.ID || (PhotonNetwork.isMasterClient && PhotonNetwork.FindPlayer(ownerId) == null);
        }
    }

    /// <summary>Calls the [PunRPC] method of that name on this object on the targeted clients.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, parameters ?? new object[0]);
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}
