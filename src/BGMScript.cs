/*
 * Plays one named background music clip on the attached AudioSource and fades its volume each
 * frame. initialize loads the clip and leaves it stopped, on starts or resumes it, off fades it to
 * zero and pauses it, and setSoft briefly dips it toward 60% before it fades back up. The output
 * volume is a captured base volume times a fade factor between 0 and 1.
 */
using UnityEngine;


public class BGMScript : MonoBehaviour
{
    AudioSource _audioSource;

    logic.Stage _stage;
    float _fadeFactor;
    float _volume;
    bool _muted;
    string _name;
    bool _stop = true;
    float _softTime;
    float _softFadeOutTarget;
    float _fadeOutSpeed = 1f;

    // Use this for initialization
    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _audioSource.mute = _muted;
    }

    // Update is called once per frame
    void Update()
    {
        if (_audioSource.clip == null) return;

        var deltaTime = Time.deltaTime;

        if (_stop) // fade out
        {
            if (_fadeFactor >= 0f)
            {
                // The base volume is captured only when a fade begins from full, so a fade already
                // under way keeps scaling the same captured value.
                if (_fadeFactor == 1f)
                {
                    _volume = _audioSource.volume;
                }

                // At the default speed of 1 the fade-out lasts about one second; off(2) halves
                // that.
                _fadeFactor -= deltaTime * _fadeOutSpeed;
                _audioSource.volume = _volume * System.Math.Max(0f, _fadeFactor);

                if (_fadeFactor < 0f)
                {
                    _fadeFactor = 0f;
					_audioSource.Pause();
                }
            }
        }
        else
        {
            // After setSoft, at speed 4 the factor drops from 1 to 0.6 in 0.1 seconds and holds
            // there until the 1.5 seconds have run out.
            if (_softTime > 0f)
            {
                _softTime -= deltaTime;
                if (_softTime < 0f)
                {
                    _softTime = 0f;
                }

                if (_fadeFactor >= _softFadeOutTarget)
                {
                    if (_fadeFactor == 1f)
                    {
                        _volume = _audioSource.volume;
                    }

                    _fadeFactor -= deltaTime * _fadeOutSpeed;

                    if (_fadeFactor < _softFadeOutTarget)
                    {
                        _fadeFactor = _softFadeOutTarget;
                    }
                    _audioSource.volume = _volume * System.Math.Max(0f, _fadeFactor);
                }
            }
            else if (_fadeFactor < 1f)
            {
                // Fade-in runs at one unit per second whatever the fade-out speed, so climbing
                // back from 0.6 takes 0.4 seconds.
                _fadeFactor += deltaTime;
                if (_fadeFactor > 1f)
                {
                    _fadeFactor = 1f;
                }
                _audioSource.volume = _volume * _fadeFactor;
            }
        }
    }

    public void initialize(logic.Stage stage, string name, bool needLoop)
    {
        _stage = stage;

        // This uses the AudioSource fetched in Start, so it must be called after Start. An empty
        // name leaves no clip, and Update then returns at once.
        if (name == string.Empty)
        {
            _name = name;
            _audioSource.clip = null;
        }
        else
        {
            _name = name;
            _audioSource.clip = AudioClips.get(name);
            _audioSource.loop = needLoop;
        }

        _stop = true;
        _volume = 1f;
    }

    public void release()
    {
        _audioSource.clip = null;
    }

    public void reposition()
    {

    }

    public void on()
    {
        if (!_stop) return;
        _stop = false;

        if (_audioSource.isPlaying)
        {
            _audioSource.UnPause();
        }
        else
        {
            _audioSource.Play();
        }
    }

    public void off(float fadeOutSpeed = 1f)
    {
        _stop = true;
        _fadeOutSpeed = fadeOutSpeed;
    }

    public void setSoft()
    {
        _softTime = 1.5f;
        _softFadeOutTarget = 0.6f;
        _fadeOutSpeed = 4f;
    }

    public void setMute(bool mute)
    {
        _muted = mute;
        // setMute may be called before Start has found the AudioSource; Start then applies the
        // stored flag.
        if (_audioSource != null)
        {
            _audioSource.mute = mute;
        }
    }

    public string getName()
    {
        return _name;
    }
}
