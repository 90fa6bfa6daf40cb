/*
 * Player camera with two modes, picked in each LateUpdate. The chase mode swings its stored
 * direction toward the target's forward, with a capped turn rate and acceleration. The finish mode
 * eases toward an offset beside the target. Start sets distances by gameplay type. The show type
 * starts straight in finish mode and trades between two offsets every 15 seconds through
 * SwitchShowCam. FinishCamera switches modes, and for calf gameplay it retargets onto the calf. In
 * show gameplay, LateUpdate calls the arrows manager's LateUpdateParticles after the camera has
 * been placed.
 */
using UnityEngine;
using DALTETEC.Math;

public class ThirdPersonCameraNew : MonoBehaviour
{
    public Transform target;
    float minDistance;
    float baseDistance;    
    DALTETECVector3 finishOffset = new DALTETECVector3(-3.6f, 1.3f, 4);
    DALTETECVector3 finishOffsetTarget;
    float finishSpeed = 3;
    float finishHeight = 1.75f;
    DALTETECVector3 newOffset = new DALTETECVector3(0, 0, 0);
    int showCamType = 1;
    /// <summary>
    /// -1 means no timed switch is pending; only show gameplay sets it.
    /// </summary>
    float nextCamSwitchTime = -1;
    float switchTime = -1;
    /// <summary>
    /// Set only for barrel gameplay, so the first chase update snaps into place through
    /// PlaceForBarrel instead of easing.
    /// </summary>
    bool firstFrame;
    public Transform fixedTarget;
    public DALTETECVector3 camDir;

    ThirdPersonController thirdPersonController;
    bool finishCamActive;
    /// <summary>
    /// Signed yaw rate of camDir in degrees per second; it persists between frames and is ramped
    /// toward the goal rate.
    /// </summary>
    float rotationSpeed;
    Game gGame;

    void Awake()
    {
        GameObject go = GameObject.Find("Game");
        gGame = go.GetComponent<Game>();
        camDir = new DALTETECVector3(0, 0, 0);
    }

    // Use this for initialization
    void Start()
    {
        target = gGame.GetPlayer().transform;
        thirdPersonController = target.GetComponent<ThirdPersonController>();
        firstFrame = false;

        switch (gGame.GetGameplayType())
        {
            case Game.GameplayTypes.barrel:
                minDistance = 4.7f;
                firstFrame = true;
                break;                
            case Game.GameplayTypes.calf:
                minDistance = 5;
                break;
            case Game.GameplayTypes.show:                                
                minDistance = 5;
                finishHeight = 2;
                finishCamActive = true;
                nextCamSwitchTime = TimeManager.Instance.MasterSource.TotalTime + 15;

                finishOffsetTarget = finishOffset;
                newOffset = finishOffset;
                break;
        }
        
        // The chase distance starts at the minimum and then ramps toward the speed-based goal.
        baseDistance = minDistance;
    }

    public void PlaceForShow()
    {
        DALTETECVector3 newFinishOffset = target.TransformDirection(finishOffset);
        transform.position = target.position + newFinishOffset;

        DALTETECVector3 lookPos = target.position + target.forward * 0.5f;
        lookPos.y = finishHeight;

        transform.LookAt(lookPos);
    }

    public void SwitchShowCam()
    {
        // Each call swaps the from and to offsets, so the camera slides from one side position to
        // the other and back, and the next swap is due 15 seconds later.
        if (showCamType == 1)
        {
            showCamType = 2;
            finishOffsetTarget = new DALTETECVector3(-4.7f, 1.3f, 2.2f);
            finishOffset = new DALTETECVector3(-3.6f, 1.3f, 4);
        }
        else 
        {
            showCamType = 1;
            finishOffset = new DALTETECVector3(-4.7f, 1.3f, 2.2f);
            finishOffsetTarget = new DALTETECVector3(-3.6f, 1.3f, 4);
        }

        nextCamSwitchTime = TimeManager.Instance.MasterSource.TotalTime + 15;
        switchTime = TimeManager.Instance.MasterSource.TotalTime;
    }

    public void FinishCamera()
    {
        finishCamActive = true;     
        
        // For calf gameplay the camera jumps straight to the calf offset. It then follows at
        // finishSpeed 10, much tighter than the default of 3.
        if (gGame.GetGameplayType() == Game.GameplayTypes.calf)
        {
            target = gGame.GetCalf().transform;
            finishSpeed = 10.0f;
            finishHeight = 1.2f;
            finishOffset = new DALTETECVector3(-0.5f, 1, 4.08f);

            transform.position = target.position + target.TransformDirection(finishOffset);
        }
    }

    void UpdateFinishCam(float dt)
    {
        DALTETECVector3 position = new DALTETECVector3(0, 0, 0);
        DALTETECVector3 newFinishOffset;

        if (gGame.GetGameplayType() == Game.GameplayTypes.show)
        {
            if (nextCamSwitchTime > -1 &&
                TimeManager.Instance.MasterSource.TotalTime > nextCamSwitchTime)
            {
                SwitchShowCam();
            }

            // The blend parameter reaches 1 four seconds after switchTime; two seconds after a
            // switch it is 0.5, halfway between the offsets.
            newOffset = DALTETECVector3.Lerp(finishOffset, finishOffsetTarget, (TimeManager.Instance.MasterSource.TotalTime - switchTime) * 0.25f);
            newFinishOffset = target.TransformDirection(newOffset);
        }
        else
        {
            newFinishOffset = target.TransformDirection(finishOffset);
        }

        // Eases position by a fraction finishSpeed*dt of the gap, after the offset has been turned
        // into the target's local frame.
        position = DALTETECVector3.Lerp(transform.position, target.position + newFinishOffset, finishSpeed * dt);
        transform.position = position;

        position = target.position + target.forward * 0.5f;        
        position.y=finishHeight;
        transform.LookAt(position);
    }

    public void PlaceForBarrel()
    {
        print("PLACE FOR BARREL");
        // Builds a rotation whose forward is camDir, so the fixed local offset (up 3, back 5.5) is
        // turned to sit behind the current direction.
        DALTETECMatrix4x4 camDirMat = DALTETECMatrix4x4.LookAt(DALTETECVector3.zero, this.camDir, DALTETECVector3.up);

        DALTETECVector3 offset = new DALTETECVector3(0, 3, -5.5f);

        transform.position = target.position + camDirMat * offset;
        transform.LookAt(thirdPersonController.transform.position + target.forward * 10.0f);    
    }

    void UpdateThirdPersonCam(float dt)
    {
        if (firstFrame)
        {           
            firstFrame = false;            
            PlaceForBarrel();
            return;
        }
        DALTETECVector3 newCamDir;
        DALTETECVector3 offset;
        // The chase goal direction is the target's forward, not a fixed point.
        newCamDir = target.forward;        
        offset = new DALTETECVector3(0,3,-5.5f);
        
        const float FRICTION = 4.0f;
        const float cSpeed = 50.0f;
        const float cAcceleration = 110.0f;
        // The goal rate is 4 degrees per second per degree of misalignment, signed by the cross
        // product's y so it turns the short way. For example, 10 degrees off gives 40, and
        // anything over 12.5 degrees hits the clamp of 50.
        float targetCamRotationSpeed = FRICTION * DALTETECVector3.Angle(camDir, newCamDir) * DALTETECMath.Sign(DALTETECVector3.Cross(camDir, newCamDir).y);
        targetCamRotationSpeed = Mathf.Clamp(targetCamRotationSpeed, -cSpeed, cSpeed);

        // Rates under 1 degree per second are zeroed, so the camera rests when it is nearly
        // aligned.
        if (DALTETECMath.Abs(targetCamRotationSpeed) < 1.0f)
        {
            targetCamRotationSpeed = 0;
        }

        // Within 2 of the goal the rate snaps to it. Otherwise it ramps at 110 per second, first
        // dropping to zero if the goal turns the other way, so a reversal does not have to unwind
        // the old rate.
        if (DALTETECMath.Abs(targetCamRotationSpeed - rotationSpeed) < 2.0f)
        {
            rotationSpeed = targetCamRotationSpeed;
        }                                                      
        else if (targetCamRotationSpeed > rotationSpeed)
        {
            if (targetCamRotationSpeed * rotationSpeed < 0)
            {
                rotationSpeed = 0;
            }

            //increase speed fast
            rotationSpeed = rotationSpeed + TimeManager.Instance.MasterSource.DeltaTime * cAcceleration;
        }
        else
        {
            if (targetCamRotationSpeed * rotationSpeed < 0)
            {
                rotationSpeed = 0;
            }
            //decrease speed fast
            rotationSpeed = rotationSpeed - TimeManager.Instance.MasterSource.DeltaTime * cAcceleration;
        }

        // Turns camDir about world up by this frame's angle; camDir is the persistent state from
        // which the whole chase view is derived.
        camDir = DALTETECQuaternion.AngleAxis(rotationSpeed * TimeManager.Instance.MasterSource.DeltaTime, DALTETECVector3.up) * camDir;

        DALTETECMatrix4x4 camDirMat = DALTETECMatrix4x4.LookAt(DALTETECVector3.zero, this.camDir,DALTETECVector3.up);

        float targetDistance;

        switch (gGame.GetGameplayType())
        {
            case Game.GameplayTypes.barrel:
                // Barrel gameplay adds 0.085 per speed unit and the others add 0.1: at speed 30
                // that is 4.7 + 2.55 = 7.25 versus 5 + 3 = 8.
                targetDistance = minDistance + DALTETECMath.Abs(thirdPersonController.GetSpeed()) * 0.085f;
                break;
            default:
                targetDistance = minDistance + DALTETECMath.Abs(thirdPersonController.GetSpeed()) * 0.1f;
                break;
        }

        // baseDistance snaps to the goal when within 1 unit; otherwise it moves 25 units per
        // second toward it.
        if (DALTETECMath.Abs(baseDistance - targetDistance) < 1.0f)
        {
            baseDistance = targetDistance;
        }                                            
        else if (targetDistance > baseDistance)
        {            
            baseDistance = baseDistance + TimeManager.Instance.MasterSource.DeltaTime * 25.0f;
        }
        else if (targetDistance < baseDistance)
        {            
            baseDistance = baseDistance - TimeManager.Instance.MasterSource.DeltaTime * 25.0f;
        }    

        // Negated so the camera sits behind the target along camDir's forward.
        offset.z = -baseDistance;

        transform.position = target.position + camDirMat * offset;
        // Looks 10 units ahead of the controller's position along the z axis of the camDir
        // rotation.
        transform.LookAt(thirdPersonController.transform.position + camDirMat.zAxis * 10.0f);    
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

        if (gGame.GetGameplayType() == Game.GameplayTypes.show)
        {
            gGame.GetArrowsManager().LateUpdateParticles();
        }
    }
}
