/*
 * Trails a target with a fixed overhead offset. Start, which SetTarget also reruns, picks the
 * offset and tilt for the normal or inverted view and snaps the camera into place. LateUpdate
 * clamps the wanted position to the level bounds plus a 5-unit margin and eases toward it.
 * Inverted mode mirrors x when placing the camera.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour 
{
    public GameObject  target;
    public float bLeft;
    public float bRight;
    public float bTop;
    public float bBottom;

    Vector3 offsetPosition;
    bool invertedcam;

    Vector3 needCamera;
    Vector3 currentCamera;

    void Start()
    {
        if (target)
        {
            offsetPosition = transform.position - target.transform.position;

            if(invertedcam)
            {
                offsetPosition = new Vector3(-22.8f, 50.8f, 0);

                transform.eulerAngles = new Vector3(66, 90, 0);
            }
            else
            {
                offsetPosition = new Vector3(22.8f, 50.8f, 0);

                transform.eulerAngles = new Vector3(66, -90, 0);
            }

            needCamera = target.transform.position + offsetPosition;

            currentCamera = needCamera;

            // Narrows the vertical field of view on wider screens: 46.22/(16/9) ≈ 26 degrees for
            // 16:9, and 46.22/(4/3) ≈ 34.7 degrees for 4:3.
            Camera.main.fieldOfView = 46.22222f / (Camera.main.pixelWidth / (float)Camera.main.pixelHeight);
        }
    }

    void LateUpdate()
    {
        if (target)
        {
            int gap = 5;

            // World x is clamped between bBottom and bTop, and z between bLeft and bRight, each
            // range widened by gap.
            Vector3 copyOffset = new Vector3(
                Mathf.Clamp(target.transform.position.x + offsetPosition.x, bBottom-gap, bTop+gap),
                target.transform.position.y + offsetPosition.y,
                Mathf.Clamp(target.transform.position.z + offsetPosition.z, bLeft-gap, bRight+gap));

            needCamera = copyOffset;

            // Covers 5·deltaTime of the remaining distance each frame, about 8.3% at 60 fps.
            currentCamera = currentCamera + (needCamera - currentCamera) * 0.1f * Time.deltaTime * 50.0f;

            if (invertedcam)
            {
                transform.position = new Vector3(-currentCamera.x, currentCamera.y, currentCamera.z);
            }
            else
            {
                transform.position = currentCamera;
            }
        }
    }
    
    /// <summary>
    /// Rerunning Start recomputes the offset and snaps straight to the new target without easing.
    /// </summary>
    public void SetTarget(GameObject newTarget, bool inverted)
    {
        invertedcam = inverted;
        target = newTarget;
        Start();
    }
}
