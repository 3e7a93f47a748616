/*
 * Switches between game cameras by keeping one current camera and disabling it before another
 * takes over. A camera is chosen either by direct reference (strategy or knockout) or by the name
 * of a child object. Each activation also resets the new camera's position.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class CameraManager : MonoBehaviour
{
    private List<GameObject> tvSet;
    private GameCamera current;
	
    //Camara computada
    public KnockoutCamera koCamera;
    public StrategyCamera strategyCamera;
	
    void Start()
    {
        current = null;
    }
	
	
    public string activeCamera
    {
        get
        {
            if (current != null)
                return current.name;
            else
                return "None";
        }
    }	
	
    public GameCamera GetCurrentCamera()
    {
        if (current != null)
            return current;
        else
            return null;
    }
	
    public Camera GetCamera()
    {
        return GetComponentInChildren<Camera>();
    }
	
    private void ActivateTVCamera(GameCamera cam)
    {
        // Reactivating the current camera skips the disable step but still runs activation and the
        // position reset again.
        if (current != cam && current != null)
        {
            current.DisableCamera();
        }
		
        current = cam;
        current.ActivateCamera();
		
        current.ResetPosition();		
    }
	
    public void ActivateStrategyCamera()
    {
        ActivateTVCamera(strategyCamera);
    }
	
	
    public void ActivateCamera(string name)
    {
        // Asking for the camera that is already active by name does nothing, not even a reset.
        if (current != null)
        {
            if (current.name == name)
                return;
            current.DisableCamera();
        }
        // Only direct children are searched, and the first child whose name matches wins. If no
        // child matches, no camera is activated.
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).name == name)
            {
                current = transform.GetChild(i).GetComponent<GameCamera>();
                current.ActivateCamera();
                current.ResetPosition();
                break;
            }
        }
    }
	
    public void ActivateKnockoutCamera(FighterController target)
    {
        if (current != null)
        {
            current.DisableCamera();
        }
        current = koCamera;
        // The targets are assigned before activation because the knockout camera's ResetPosition
        // places and aims the camera from them.
        koCamera.lookTarget = target.koCameraTarget;
        koCamera.target = target.transform;
        koCamera.ActivateCamera();
        koCamera.ResetPosition();
    }
	
	
	
}
