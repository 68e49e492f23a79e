// Stand-in for the Photon PUN client: the hidden persistent object that runs the client each frame.
using UnityEngine;

internal class PhotonHandler : MonoBehaviour
{
    private void Update()
    {
        PhotonNetwork.Pump();
    }

    // A level load asked for this frame takes effect at the next one; messages wait until then.
    private void LateUpdate()
    {
        PhotonNetwork.loadingLevel = false;
    }
}
