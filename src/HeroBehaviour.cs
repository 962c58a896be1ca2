/*
 * Makes the hero sprite blink with a coroutine that switches its SpriteRenderer between a tinted
 * opaque colour and the same tint at 60% alpha, then restores plain white. Only one blink runs at
 * a time. StopBlink ends it at the next check after a wait.
 */
using System.Collections;
using UnityEngine;

public class HeroBehaviour : MonoBehaviour
{
    bool _isBlinking;
    bool _needToStopBlink;

    // Use this for initialization
    void Start()
    {
    }
    
    // Update is called once per frame
    void Update()
    {

    }

    public bool Blink(int nTimes, float timeOn, float timeOff)
    {
        // Returns false without starting anything when a blink is already running.
        if (_isBlinking) return false;

        StartCoroutine(RunBlink(nTimes, timeOn, timeOff));

        return true;
    }

    public void StopBlink()
    {
        _needToStopBlink = true;
    }

    private IEnumerator RunBlink(int nTimes, float timeOn, float timeOff)
    {
        _isBlinking = true;
        _needToStopBlink = false;

        var renderer = GetComponent<SpriteRenderer>();

        while (nTimes > 0)
        {
            renderer.color = new Color(0.75f, 1.0f, 1.0f, 1f);
            yield return new WaitForSeconds(timeOn);
            if (_needToStopBlink) break;

            renderer.color = new Color(0.75f, 1.0f, 1.0f, 0.6f);
            yield return new WaitForSeconds(timeOff);
            nTimes--;
            if (_needToStopBlink) break;
        }
        renderer.color = new Color(1f, 1f, 1f, 1f);

        _isBlinking = false;
    }
}
