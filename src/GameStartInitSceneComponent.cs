/*
 * Shows the Login window when the scene component starts; ending does nothing.
 */
using DltFramework;
using UnityEngine;

public class GameStartInitSceneComponent : SceneComponent
{
    public override void StartComponent()
    {
        ShowView(typeof(Login));
    }

    public override void EndComponent()
    {
        
    }
}
