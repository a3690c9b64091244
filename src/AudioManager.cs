/*
 * Central sound player: one instance survives scene loads, plays and loops background music
 * through musicSource, plays one-shot effects through sfxSource or a given source, and passes
 * volume levels to the mixer. Effect calls by name read a table built in Start, so they fail
 * before Start has run, while PlayMusic does nothing until then. Update counts down the current
 * track and replays it with a fade shortly before it ends, and turns mouse releases on a selected
 * button or toggle into click sounds. Fades run as coroutines on this component and share
 * mAudioLevel as their full volume.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine.UI;
using SmartLocalization;

public class AudioManager : MonoBehaviour
{ 
    public AudioMixer audioMixer;
    public AudioSource musicSource;
    public AudioSource sfxSource;

    public AudioMixerGroup sfxGroup;
    public AudioMixerGroup musicGroup;

    public AudioClip[] musicClips;
    public AudioClip[] sfxClips;
    public AudioClip[] attackClips;
    public AudioClip[] zoomClips;
    public AudioClip[] turnClips;

    /// <summary>
    /// Maps each effect name to its index in sfxClips, so sfxClips must be ordered to match, with
    /// card_select at 0 through open_egg at 21.
    /// </summary>
    private Dictionary<SfxSingle, int> sfxLookup;
    private Dictionary<MusicFile, AudioClip> musicLookup;

    /// <summary>
    /// Last music requested; MusicFile.none means nothing is playing, which makes PlayMusic fade in
    /// rather than crossfade.
    /// </summary>
    private MusicFile currentMusic;

    static AudioManager mAudiomanager;
    /// <summary>
    /// Source volume that fade-ins reach and fade-outs start from.
    /// </summary>
    float mAudioLevel = 0.3f;

    /// <summary>
    /// Seconds left of the current music clip, counted down in Update only while music plays.
    /// </summary>
    private float timeRemaining = 10;


    public static AudioManager Instance
    {
        get 
        { 
            return mAudiomanager; 
        }
    }

    /// <summary>
    /// Keeps the first instance as the shared Instance and destroys any later copy, such as one
    /// placed in a scene that is loaded again.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad( gameObject );

        if(mAudiomanager == null)
        {
            mAudiomanager = this;
            if( !mAudiomanager )
                Debug.LogError("There's no audioManager!");
        }
        else
        {

            Destroy(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        
        sfxLookup = new Dictionary<SfxSingle, int>();
        sfxLookup.Add(SfxSingle.card_select, 0);
        sfxLookup.Add(SfxSingle.card_deselect, 1);
        sfxLookup.Add(SfxSingle.card_landing, 2);
        sfxLookup.Add(SfxSingle.card_attack, 3);
        sfxLookup.Add(SfxSingle.card_defend, 4);
        sfxLookup.Add(SfxSingle.card_plus, 5);
        sfxLookup.Add(SfxSingle.card_minus, 6);
        sfxLookup.Add(SfxSingle.match_win, 7);
        sfxLookup.Add(SfxSingle.match_lose, 8);
        sfxLookup.Add(SfxSingle.terrain_focus, 9);
        sfxLookup.Add(SfxSingle.turn_change, 10);
        sfxLookup.Add(SfxSingle.card_turn, 11);
        sfxLookup.Add(SfxSingle.card_deal, 12);
        sfxLookup.Add(SfxSingle.UI_click, 13);
        sfxLookup.Add(SfxSingle.UI_dialog_forfeit, 14);
        sfxLookup.Add(SfxSingle.button_click_head, 15);
        sfxLookup.Add(SfxSingle.button_click, 16);
        sfxLookup.Add(SfxSingle.claim_currency,17);
        sfxLookup.Add(SfxSingle.claim_keys,18);
        sfxLookup.Add(SfxSingle.transition_sacrifise, 19);
        sfxLookup.Add(SfxSingle.open_chest, 20);
        sfxLookup.Add(SfxSingle.open_egg, 21);
       
        musicLookup = new Dictionary<MusicFile, AudioClip>();
        // musicClips needs at least two entries: index 0 for the main track and index 1 for the
        // match track.
        musicLookup.Add(MusicFile.main, musicClips[0]);
        musicLookup.Add(MusicFile.match, musicClips[1]);



        currentMusic = MusicFile.none;
    }

    public void SetMusicLevel(float musicLvl)
    {
        // Sends the value unchanged to the exposed mixer parameter named "Music", so callers pass
        // it in that parameter's own units.
        audioMixer.SetFloat("Music", musicLvl);
    }

    public void SetSfxLevel(float sfxLevel)
    {
        audioMixer.SetFloat("SFX", sfxLevel);
    }

    void Update()
    {
        if (musicSource.isPlaying)
        {
            timeRemaining -= Time.deltaTime;
        }

        // Two seconds before the clip ends, resets the countdown to the full length and fades out
        // and back in on the same clip, so the track loops with a fade; a 120 s clip triggers at
        // about 118 s.
        if (timeRemaining <= 2 && musicSource.isPlaying && musicSource.clip != null)
        {
            timeRemaining = musicSource.clip.length;
            StartCoroutine(CrossFadeAudio(musicSource,musicSource.clip));
        }

       // On a left mouse release with a selected object, buttons get a sound chosen by their name
       // and toggles get the plain click.
       if(validateTouch())
        {
            GameObject selectedObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            
           if(selectedObject.GetComponent<Button>() != null){
               playButtonSound(selectedObject.name);
           }
           else if (selectedObject.GetComponent<Toggle>() != null) { 

                PlaySound(SfxSingle.button_click, 1f, 0);
            }
            

        }
     

    }

    private bool validateTouch()
    {

        if(Input.GetMouseButtonUp(0) && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
        {
           
            return true;
        }
          

        return false;
    }

    public void PlayMusic(MusicFile selectedMusic = MusicFile.main)
    {

        AudioClip clip;
        // Asking for the track already playing does nothing, so repeated calls don't restart it.
        if (musicSource != null && musicLookup != null && currentMusic != selectedMusic)
        {
            if (musicLookup.TryGetValue(selectedMusic, out clip))
            {
                
                // From silence the clip is set and faded in; otherwise the old track fades out
                // before the new one fades in.
                if (currentMusic == MusicFile.none)
                {
                    musicSource.clip = clip;
                    StartCoroutine(FadeAudio(musicSource, true));
                }
                else
                    StartCoroutine(CrossFadeAudio(musicSource, clip));

                currentMusic = selectedMusic;
                // Restarts the loop countdown that Update uses for the new clip.
                timeRemaining = clip.length;
            }
        }
    }
    public void StopMusic()
    {
        if (musicSource != null)
        {
            StartCoroutine(FadeAudio(musicSource, false));
            currentMusic = MusicFile.none;
        }
    }
    public void PlaySound(SfxSingle name, float pitch = 1f, float pan = 0f)
    {
        PlaySoundFromSource(sfxSource, name, pitch, pan);
    }

    public void PlaySoundFromSource(AudioSource source, SfxSingle name, float pitch = 1f, float pan = 0f)
    {
        // The indexer throws for a name with no entry, and sfxLookup is null before Start has run.
        int clipIndex = sfxLookup[name];

        PlaySoundFromSource(source, sfxClips[clipIndex], pitch, pan);
    }

    public void PlaySoundFromSource(AudioSource source, AudioClip clip, float pitch = 1f, float pan = 0f)
    {
        if (source != null && clip != null)
        {
            // Pitch and pan stay on the source after the call, so later plays that pass the
            // defaults reset them to 1 and 0.
            source.pitch = pitch;
            source.panStereo = pan;

            source.PlayOneShot(clip);
        }

    }

    
    /// <summary>
    /// Picks a clip uniformly at random from the group's array; the integer Random.Range excludes
    /// its upper bound, so every index from 0 to Length-1 can come up, and an empty array throws.
    /// </summary>
    public void PlayRandomSoundFromSource(AudioSource source, SfxGroup groupName, float pitch = 1f, float pan = 0f)
    {
        switch(groupName)
        {
            case SfxGroup.card_attack:
                PlaySoundFromSource(source, attackClips[Random.Range(0, attackClips.Length)], pitch, pan);
                break;
            case SfxGroup.card_zoom:
                PlaySoundFromSource(source, zoomClips[Random.Range(0, zoomClips.Length)], pitch, pan);
                break;
            case SfxGroup.terrain_turn:
                PlaySoundFromSource(source, turnClips[Random.Range(0, turnClips.Length)], pitch, pan);
                break;
            // Groups without a case play nothing.
            default:
                break;


        }

    }

    public void PlayRandomSound(SfxGroup groupName, float pitch = 1f, float pan = 0f)
    {
        PlayRandomSoundFromSource(sfxSource, groupName, pitch, pan);
    }

    IEnumerator FadeAudio(AudioSource source, bool fadeIn)
    {
        
        float from, to;

        if (fadeIn)
        {
            from = 0;

            to = mAudioLevel;
        }
        else
        {
            from = mAudioLevel;
            to = 0;
        }


        source.volume = from;

        if (!source.isPlaying)
            source.Play();

        // t grows by frame time, so a fade lasts about one second at any frame rate, roughly 60
        // frames at 60 fps.
        float t = 0;
        while (t < 1)
        {
            source.volume = Mathf.Lerp(from, to, t);
            t += Time.deltaTime;

            yield return null;
        }

        // Only a fade-out stops the source, which lets CrossFadeAudio swap the clip while it is
        // silent.
        if (!fadeIn)
            source.Stop();

    }

   
    void playButtonSound(string objName)
    {
        

        // These names play no sound here.
        if(objName == "ButtonClaimTask" || objName == "ButtonClaimAchi"
            || objName == "ContextualButton" || objName == "KeyClaimRare"
            || objName== "KeyClaimExotic")
        {

        }
        else if(objName == "hexBase")
        {
            PlaySound(SfxSingle.transition_sacrifise, 1f, 0);
        }

        else if(objName == "ButtonClaimTask")
        {
            PlaySound(SfxSingle.claim_keys, 1f, 0);
        }
        else if(objName == "openButtonChest")
        {
            PlaySound(SfxSingle.open_chest, 1f, 0);
        }
        else if (objName == "Egg" || objName == "Egg(Clone)")
        {
            PlaySound(SfxSingle.open_egg, 1f, 0);
        }
        else if (objName == "bg" || objName == "BuyButton" || objName == "UpgButton" || objName == "ClaimButton")
        {
             PlaySound(SfxSingle.claim_currency, 1f, 0);
        }
        else PlaySound(SfxSingle.button_click, 1f, 0);
    }

    IEnumerator CrossFadeAudio(AudioSource source, AudioClip newClip)
    {
        // Waits for the whole fade-out, including its Stop, before changing the clip; the fade-in
        // that follows is not awaited.
        yield return StartCoroutine(FadeAudio(source, false));

        source.clip = newClip;

        StartCoroutine(FadeAudio(source, true));

    }
}
