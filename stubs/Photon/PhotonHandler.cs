// Stand-in for the Photon PUN client: the hidden DontDestroyOnLoad object whose Update runs the client on
// the main thread (incoming messages, callbacks, OnPhotonSerializeView).
using UnityEngine;

internal class PhotonHandler : MonoBehaviour
{
    private void Update()
    {
        PhotonNetwork.Pump();
    }

    private void LateUpdate()
    {
        // A level load asked for this frame takes effect at the next one; messages wait until then.
        PhotonNetwork.loadingLevel = false;
    }
}
