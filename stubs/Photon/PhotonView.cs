// Stand-in for the Photon PUN client: PhotonView, Photon.MonoBehaviour, PunRPC and PhotonTargets.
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
    // Scene objects: 1..999, set by the scene's builder. PhotonNetwork.Instantiate: owner * 1000 + n. 0: not networked.
    public int viewID;

    // Actor that instantiated it; 0 for scene objects.
    internal int ownerId;

    // A view whose owner is not in the room (a scene object) is the master client's.
    public bool isMine => ownerId == PhotonNetwork.player.ID || (PhotonNetwork.isMasterClient && PhotonNetwork.FindPlayer(ownerId) == null);

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, parameters ?? new object[0]);
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }
}
