using UnityEngine;
using Titan.DialogStates;

public class PostmatchStarSoundActivator : MonoBehaviour
{
    [SerializeField]
    DialogState_LevelTree_Postmatch LT_Postmatch;

    public void PlayStarSound(int starId)
    {
        //The index of the position in the chord.
        starId--;

        //Determines the octave of the chord.
        starId *= 2;

        //The relative tonality of the sound.
        float pitchFactor = Mathf.Pow(2, starId / 12f);

        LT_Postmatch.StarSoundObject.Play(1f, pitchFactor);
    }

    public void PlayFlawlessCrownSound()
    {
        LT_Postmatch.PlayFlawlessCrownSound();
    }
}
