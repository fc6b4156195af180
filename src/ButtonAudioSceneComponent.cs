/*
 * Scene hooks registered through AddListenerEvent that play the assigned press and unpress clips
 * on the framework's effect audio channel.
 */
using DltFramework;
using UnityEngine;

public class ButtonAudioSceneComponent : SceneComponent
{
    public AudioClip MRTK_ButtonPress;
    public AudioClip MRTK_ButtonUnpress;
    
    public override void StartComponent()
    {
    }
    
    public override void EndComponent()
    {
    }
    
    [AddListenerEvent]
    public void PlayButtonPressAudio()
    {
        AudioFrameComponent.Instance.PlayEffectAudio(MRTK_ButtonPress);
    }

    [AddListenerEvent]
    public void PlayButtonUnpressAudio()
    {
        AudioFrameComponent.Instance.PlayEffectAudio(MRTK_ButtonUnpress);
    }
}
