/*
 * Chase camera for the player object found through the Game component. Each LateUpdate runs either
 * the chase path or, once FinishCamera has been called, the finish path. The chase path keeps a
 * flattened, smoothed direction from the player toward the current obstacle. It backs off along
 * that direction by a distance that grows with speed, and it rises the farther the player is from
 * the world origin. Awake must find the Game object before Start reads the player and obstacle
 * from it.
 */
using UnityEngine;
using DALTETEC.Math;

public class ThirdPersonCamera : MonoBehaviour
{
    public Transform target;
    float baseDistance = 6.0f;
    float distance;
    float baseHeigth = 3.0f;
    float heigth;
    public Transform fixedTarget;
    DALTETECVector3 camDir;
    DALTETECVector3 worldCenter = new DALTETECVector3(0.0f, 0, 0);

    ThirdPersonController thirdPersonController;
    bool finishCamActive;
    DALTETECVector3 finishOffset = new DALTETECVector3(-3.6f, 1.3f, 4);
    Game gGame;

    void Awake()
    {
        GameObject go = GameObject.Find("Game");
        gGame = go.GetComponent<Game>();
        camDir = new DALTETECVector3(0, 0, 0);
        distance = baseDistance;
        heigth = baseHeigth;        
    }

    // Use this for initialization
    void Start() 
    {
        target = gGame.GetPlayer().transform;            
        thirdPersonController = target.GetComponent<ThirdPersonController>();
        fixedTarget = gGame.GetObstaclesManager().GetCurrentObstacle().transform;

        // Flattened so the camera turns only in the horizontal plane; each chase frame blends
        // toward this same measure.
        camDir = fixedTarget.position - target.position;
        camDir.y = 0;
        camDir.Normalize();        
    }

    public void FinishCamera()
    {
        finishCamActive = true;            
    }

    void UpdateFinishCam(float dt)
    {
        DALTETECVector3 position = new DALTETECVector3(0, 0, 0);
        DALTETECVector3 newFinishOffset = target.TransformDirection(finishOffset);
        // Each frame moves a fraction 3*dt of the remaining gap, so at dt 0.02 it covers 6% per
        // frame and eases in rather than snapping.
        position = DALTETECVector3.Lerp(transform.position, target.position + newFinishOffset, 3.0f * dt);
        transform.position = position;

        position = target.position + target.forward * 0.5f;
        // The look point sits half a unit ahead of the target at a fixed world height of 1.75.
        position.y = 1.75f;
        
        transform.LookAt(position);
    }

    void UpdateThirdPersonCam(float dt)
    {
        DALTETECVector3 newCamDir = fixedTarget.position - target.position;
        newCamDir.y = 0;
        newCamDir.Normalize();

        camDir = DALTETECVector3.Lerp(camDir, newCamDir, dt * 2.7f);

        // At speed 20 the goal is 6 + 2 = 8 units.
        float targetDistance = baseDistance + thirdPersonController.GetSpeed() * 0.1f;

        float angleBetween = DALTETECVector3.Angle(thirdPersonController.moveDirection, transform.forward);
        // When the movement direction is more than 150 degrees from the camera's forward, so the
        // player heads toward the camera, the distance goal grows by half.
        if (angleBetween > 150.0f)
        {
            targetDistance *= 1.5f;
        }

        float factor;
        // Growing distance eases at 0.25*dt and shrinking distance at 0.4*dt, so the camera closes
        // in faster than it pulls back.
        if (distance < targetDistance)
        {
            factor = 0.25f;//high
        }
        else//adjusting the distance when car goes behind the camera
        {
            factor = 0.4f;//this is when car goes forward
        }
        distance = Mathf.Lerp(distance, targetDistance, factor * dt);

        DALTETECVector3 position = target.position - camDir * distance;

        DALTETECVector3 dst = target.position - worldCenter;
        float dstMag = dst.magnitude;
        float targetHeigth = baseHeigth;
        float minMag = 50.0f;

        // Beyond 50 units from the origin the height goal rises 0.1 per unit: at 70 units it is 3
        // + 2 = 5.
        if (dstMag > minMag)
        {
            targetHeigth = baseHeigth + ((dstMag - minMag) * 0.1f);
        }

        heigth = Mathf.Lerp(heigth, targetHeigth, 1.25f * dt);
        position.y = heigth;

        DALTETECVector3 lookPosition = target.position + camDir * 10.0f;
        // The look point drops as the height goal rises: targetHeigth 5 gives 1 + (3-5)*0.8 =
        // -0.6, which tilts the view further down.
        lookPosition.y = 1.0f + (baseHeigth - targetHeigth) * 0.8f;

        transform.position = position;        
        transform.LookAt(lookPosition);    
    }

    void LateUpdate()
    {
        if (finishCamActive)
        {
            UpdateFinishCam(TimeManager.Instance.MasterSource.DeltaTime);
        }
        else
        {
            UpdateThirdPersonCam(TimeManager.Instance.MasterSource.DeltaTime);
        }
    }
}
