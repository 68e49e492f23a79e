/*
 * In LateUpdate, after other objects have moved, eases the camera toward the followed transform's
 * exact position using SmoothDamp over m_DampTime. It uses unscaled time, so it keeps following
 * even when the time scale is zero. With no transform assigned, it does nothing.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{

    public Transform playerToFollowTransform;
    private Transform aimTarget;

    [SerializeField] protected float m_ForwardThreshold = 5f; 
    [SerializeField] protected float m_DampTime = 0.2f; 

    private Vector3 followPoint;                  
    private Vector3 moveVelocity = Vector3.zero;  

    private void LateUpdate()
    {
        if (playerToFollowTransform == null)
        {
            return;
        }

        followPoint = playerToFollowTransform.position;

        transform.position = Vector3.SmoothDamp(transform.position, followPoint, ref moveVelocity, m_DampTime, Mathf.Infinity, Time.unscaledDeltaTime);
    }
    
}
