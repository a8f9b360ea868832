/*
 * Unity component whose PlayChestOpenEffect starts the chest-open particles and stops the idle
 * ones.
 */
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using DarkTonic.MasterAudio;
using UnityEngine;
using DG.Tweening;
public class PVPChestAnimController : MonoBehaviour
{
    public ParticleSystem effectChestOpen;
    public ParticleSystem effectIdle;

    public void PlayChestOpenEffect()
    {
        this.effectChestOpen.Play();
        this.effectIdle.Stop();
    }
}
